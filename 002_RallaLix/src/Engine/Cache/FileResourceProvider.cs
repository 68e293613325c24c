/*
 * Resolves file: URLs and plain paths to files on disk, either as given or relative to the
 * directory of the cache's base URL. CanLoad and GetResourceAsStream check in the same order:
 * percent-decode, take a file: URL by its path, otherwise try the path as is, then under the base
 * directory. GetResourceAsStream leaves the chosen file in localFile, which LocalFile returns
 * afterwards. Because of that shared field, LocalFile only has a result after GetResourceAsStream
 * has run on the same instance.
 */
using RallaLix.Engine.Cache.Util;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Net;

namespace RallaLix.Engine.Cache
{
	public class FileResourceProvider : ResourceProvider
	{
		/// <summary>
		/// Example: "file:/C:/data/a.html?x=1" loses "file:" and the query, giving
		/// "/C:/data/a.html". The drive check below then drops the leading slash to give
		/// "C:/data/a.html". Null input, relative paths and missing files all return false.
		/// </summary>
		public static bool IsLocalFile(string resource)
		{
			if (resource == null)
			{
				return false;
			}
			// trim off the query element (if any) and any # afterwards
			string decoded_resource = DecodePercents(DecodePot(JString.StartsWith(resource, "file:") ? JString.Substring(resource, 5) : resource));
			if (JString.Length(decoded_resource) > 3 && JString.CharAt(decoded_resource, 0) == '/' && JString.CharAt(decoded_resource, 2) == ':' && JCharacter.IsLetter(JString.CharAt(decoded_resource, 1)))
			{
				decoded_resource = JString.Substring(decoded_resource, 1);
			}
			File f = new File(decoded_resource);
			return f.IsAbsolute() && f.Exists();
		}

		/// <summary>
		/// Cuts at the later of the '?' and '#' positions. When neither is found, or the later one
		/// is at index 0, the string is returned unchanged.
		/// </summary>
		private static string DecodePot(string resource)
		{
			int iIndexQ = JMath.Max(JString.IndexOf(resource, '?'), JString.IndexOf(resource, '#'));
			if (iIndexQ <= 0)
			{
				return resource;
			}
			else
			{
				return JString.Substring(resource, 0, iIndexQ);
			}
		}

		/// <summary>
		/// Plus signs are escaped to %2B first so the decoder keeps them instead of turning them
		/// into spaces: "a+b%20c" becomes "a+b c". Strings without '%' skip decoding, and a
		/// decoding error returns the input unchanged.
		/// </summary>
		public static string DecodePercents(string resource)
		{
			if (JString.IndexOf(resource, '%') < 0)
			{
				return resource;
			}
			try
			{
				return URLDecoder.Decode(JString.Replace(resource, "+", "%2B"), "UTF-8");
			}
			catch (IllegalArgumentException)
			{
			}
			catch (UnsupportedEncodingException)
			{
			}
			return resource;
		}

		public override bool CanLoad(string resource, FileCache cache)
		{
			debugLevel = cache.GetLogLevel();
			if (resource == null)
			{
				return false;
			}
			string org_resource = resource;
			resource = DecodePercents(resource);
			// Network URL schemes are refused here even after percent-decoding.
			if (JString.StartsWith(resource, "http:") || JString.StartsWith(resource, "https:") || JString.StartsWith(resource, "jar:") || JString.StartsWith(resource, "ftp:"))
			{
				return false;
			}
			if (JString.StartsWith(resource, "file:"))
			{
				try
				{
					// The URL is parsed from the undecoded string with the query cut off, and only
					// its path is then percent-decoded.
					File toCheck = new File(DecodePercents(new URL(DecodePot(org_resource)).GetPath()));
					if (!toCheck.Exists())
					{
						Log(Constants.DebugOption.FILES, cache.errorPolicy, Constants.ErrorPolicy.NORMAL, resource + "doesn't exist");
					}
					return toCheck.Exists();
				}
				catch (MalformedURLException)
				{
					return false;
				}
			}
			else
			{
				File f = new File(resource);
				if (f.Exists())
				{
					return true;
				}
				File base_file = null;
				try
				{
					// cache.base_ is read as a URL; if it does not parse, base_file stays null. A
					// base that names a file is replaced by its parent directory, so the resource
					// is looked up beside that file.
					base_file = new File(new URL(cache.base_).GetFile());
				}
				catch (System.Exception)
				{
				}
				if (base_file != null && !base_file.IsDirectory())
				{
					base_file = base_file.GetParentFile();
				}
				File localF = new File(base_file, resource);
				return localF.Exists();
			}
		}

		/// <summary>
		/// Resolves the file in the same order as CanLoad and stores it in localFile for LocalFile.
		/// If the file: URL is malformed, localFile is left as it was.
		/// </summary>
		public override BufferedInputStream GetResourceAsStream(string resource, FileCache cache)
		{
			debugLevel = cache.GetLogLevel();
			string org_resource = resource;
			resource = DecodePercents(resource);
			if (JString.StartsWith(resource, "file:"))
			{
				try
				{
					localFile = new File(DecodePercents(new URL(DecodePot(org_resource)).GetPath()));
				}
				catch (MalformedURLException)
				{
				}
			}
			else
			{
				File f = new File(resource);
				if (f.Exists())
				{
					localFile = f;
				}
				else
				{
					File base_file = null;
					try
					{
						base_file = new File(new URL(cache.base_).GetFile());
					}
					catch (System.Exception)
					{
					}
					if (base_file != null && !base_file.IsDirectory())
					{
						base_file = base_file.GetParentFile();
					}
					localFile = new File(base_file, resource);
				}
			}
			// The MIME type comes from the decoded resource string, not from the resolved file.
			mime = Mime.GetMimeFromPath(resource);
			Log(Constants.DebugOption.FILES, cache.errorPolicy, null, ("TRIM CACHE fetching " + localFile.GetAbsolutePath()));
			// For a directory, localFile is cleared and dir is set, and null is returned so the
			// caller can treat the resource as non-local.
			if (localFile.IsDirectory())
			{
				Log(16, cache.errorPolicy, Constants.ErrorPolicy.NONE, localFile.GetAbsolutePath() + " is a directory, treating as non-local");
				localFile = null;
				this.dir = true;
				return null;
			}
			return new BufferedInputStream(new FileInputStream(localFile));
		}

		public override File LocalFile()
		{
			return localFile;
		}

		public override bool DontCache()
		{
			return true;
		}

		public override void CloseResourceStream()
		{
		}

		/// <summary>
		/// Set by GetResourceAsStream; it is null before the first call and after a directory was
		/// found.
		/// </summary>
		private File localFile = null;
	}
}
