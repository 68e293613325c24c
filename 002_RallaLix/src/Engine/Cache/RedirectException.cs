/*
 * IOException used to report a redirect, carrying the target URL.
 */
namespace RallaLix.Engine.Cache
{
	public class RedirectException : System.IO.IOException
	{
		public string url;

		public RedirectException(string url)
		{
			this.url = url;
		}
	}
}
