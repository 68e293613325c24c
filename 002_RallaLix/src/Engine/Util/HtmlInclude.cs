/*
 * Pairs an HTML code string with a flag for prepending it; the constructor only stores both.
 */
#nullable disable
#pragma warning disable CS0162
namespace RallaLix.Engine.Util
{
	public class HtmlInclude
	{
		public string htmlCode;

		public bool prependContent;

		public HtmlInclude(string htmlCode, bool prependContent)
		{
			this.htmlCode = htmlCode;
			this.prependContent = prependContent;
		}
	}
}
