/*
 * Serves resource reads from a file cache and resolves relative links through a default loader.
 * Prefetch looks up an item early and parks it under its normalized key. The next read of that key
 * takes it out of the map, so a prefetched item serves one read and later reads go to the cache
 * again. Missing items or bytes surface as IOException.
 */
using RallaLix.Engine.Cache;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Java.Util.Concurrent;

namespace RallaLix.Engine.Html.Engine
{
	/// <summary>
	/// Resource loader backed by a <see cref="RallaLix.Engine.Cache.FileCache">RallaLix.Engine.Cache.FileCache</see>.
	/// </summary>
	public class FileCacheResourceLoader : ResourceLoader
	{
		private readonly FileCache fileCache;

		private readonly DefaultResourceLoader defaultLoader;

		/// <summary>
		/// Items fetched early by Prefetch; FindItem removes each one on its first read.
		/// </summary>
		private readonly Map<string, CachedItem> prefetchedItems;

		/// <summary>
		/// Normalized keys already prefetched. Keys are only ever added, so each key is prefetched
		/// at most once per loader, even after its item has been consumed.
		/// </summary>
		private readonly Set<string> prefetchedUris;

		public FileCacheResourceLoader(FileCache cache)
		{
			defaultLoader = new DefaultResourceLoader();
			prefetchedItems = new ConcurrentHashMap<string, CachedItem>();
			prefetchedUris = RallaLix.Java.Util.Collections.NewSetFromMap(new ConcurrentHashMap<string, bool?>());
			if (cache == null)
			{
				throw new IllegalArgumentException(baa.bgq.Bkk());
			}
			fileCache = cache;
		}

		public virtual FileCache GetFileCache()
		{
			return fileCache;
		}

		public virtual InputStream Open(string uri)
		{
			return new ByteArrayInputStream(ReadBytes(uri));
		}

		public virtual string Resolve(string baseUri, string href)
		{
			return defaultLoader.Resolve(baseUri, href);
		}

		public virtual void Prefetch(string uri)
		{
			if (uri == null || JString.Length(uri) == 0 || !fileCache.SupportsAsync())
			{
				return;
			}
			string key = NormalizeUri(uri);
			// Add returns false for a key seen before, which stops duplicate prefetches.
			if (!prefetchedUris.Add(key))
			{
				return;
			}
			// Failures are swallowed here; a later read fetches the item itself and reports any
			// error.
			try
			{
				CachedItem item = fileCache.GetItem(key);
				if (item != null)
				{
					prefetchedItems.Put(key, item);
				}
			}
			catch (System.Exception)
			{
			}
		}

		public virtual bool CanPrefetch()
		{
			return fileCache.SupportsAsync();
		}

		public virtual string ReadText(string uri, string charset)
		{
			CachedItem item = FindItem(uri);
			sbyte[] bytes = GetBytes(item, uri);
			string encoding = charset;
			// Encoding is chosen in order: the charset argument, then the item's own encoding,
			// then a guess from the bytes. If decoding throws, a fixed fallback charset is used.
			if (encoding == null || JString.Length(encoding) == 0)
			{
				encoding = item.GetEncoding();
				if (encoding == null || JString.Length(encoding) == 0)
				{
					encoding = DefaultResourceLoader.SniffCharset(bytes);
				}
			}
			try
			{
				return JString.NewString(bytes, encoding);
			}
			catch (System.Exception)
			{
				return JString.NewString(bytes, baa.bgq.ax());
			}
		}

		private sbyte[] ReadBytes(string uri)
		{
			return GetBytes(FindItem(uri), uri);
		}

		private CachedItem FindItem(string uri)
		{
			if (uri == null || JString.Length(uri) == 0)
			{
				throw new System.IO.IOException(baa.bgq.BkC());
			}
			string key = NormalizeUri(uri);
			// The IsEmpty check skips the map lookup when nothing is prefetched.
			CachedItem item = prefetchedItems.IsEmpty() ? null : prefetchedItems.Remove(key);
			if (item == null)
			{
				item = fileCache.GetItem(key);
			}
			if (item == null)
			{
				// The cache's reason for rejecting the location is preferred over the generic
				// message.
				string rejection = fileCache.LocationRejection(key);
				throw new System.IO.IOException(rejection != null ? rejection : baa.bgq.BkL() + uri);
			}
			return item;
		}

		private sbyte[] GetBytes(CachedItem item, string uri)
		{
			sbyte[] bytes = item.GetBytes(fileCache, false);
			if (bytes == null)
			{
				throw new System.IO.IOException(baa.bgq.BkL() + uri);
			}
			return bytes;
		}

		private static string NormalizeUri(string uri)
		{
			string prefix = baa.bgq.Bkc();
			// A leading prefix is matched without regard to case and swapped for another string,
			// so both forms give the same key.
			if (JString.RegionMatches(uri, true, 0, prefix, 0, JString.Length(prefix)))
			{
				return baa.bgq.bs() + JString.Substring(uri, JString.Length(prefix));
			}
			return uri;
		}
	}
}
