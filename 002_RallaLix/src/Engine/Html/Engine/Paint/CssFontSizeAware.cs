/*
 * Accepts a CSS font size in pixels for a paint object.
 */
namespace RallaLix.Engine.Html.Engine.Paint;

public interface CssFontSizeAware
{
	void SetCssFontSizePx(float px);
}
