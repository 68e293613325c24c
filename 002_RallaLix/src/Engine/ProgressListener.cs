
/*
 * Stage ids for conversion progress, spaced by five from CONVERSION_BEGIN at 0 to CONVERSION_END
 * at 50. Two more ids, 55 and 56, mark RTF and DOCX pre-render completion.
 */
namespace RallaLix.Engine;

public interface ProgressListener
{
	public const int CONVERSION_BEGIN = 0;

	public const int MAIN_DOC_READ = 5;

	public const int HTML_PARSED = 10;

	public const int RENDERER_TREE_BUILT = 15;

	public const int HTML_LAYOUT_IN_PROGRESS = 20;

	public const int HTML_LAYOUT_DONE = 25;

	public const int PAGEBREAKS_ALIGNED = 30;

	public const int TOC_GENERATED = 35;

	public const int DOC_RENDER_IN_PROGRESS = 40;

	public const int DOC_WRITE_BEGIN = 45;

	public const int CONVERSION_END = 50;

	public const int RTF_PRE_RENDER_DONE = 55;

	public const int DOCX_PRE_RENDER_DONE = 56;

	/// <summary>
	/// messageID takes one of the ids above, and progress, message and msec accompany it.
	/// </summary>
	void ProgressUpdate(int messageID, int progress, string message, long msec);
}
