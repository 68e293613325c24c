using RallaLix.Engine.Util;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Cache
{
    /// <summary>
    /// One resource of the file cache: its address, MIME type and encoding, and its content, held in
    /// memory or in a local file. The content is loaded on first use, or ahead by the cache's
    /// thread pool (Run).
    /// </summary>
    public class CachedItem : Base, Runnable
    {
        /// <summary>Redirects followed for one load before giving up.</summary>
        private const int MAX_REDIRECTS = 10;

        public string uri;

        public string mime;

        public string encoding;

        protected internal FileCache cache;

        /// <summary>Whether, with the cache's freeRam set, the content may go to a temporary file.</summary>
        protected internal bool cacheable;

        protected internal sbyte[] bytes;

        protected internal File localFile;

        /// <summary>Set when localFile is a temporary copy made by this item (deleted on Cleanup).</summary>
        protected internal bool tmpFile;

        protected internal bool loaded;

        protected internal bool notFound;

        protected internal bool dir;

        protected internal string redirected;

        public CachedItem(string uri, FileCache cache, bool cacheable)
            : base(cache.GetLogLevel(), null)
        {
            this.uri = uri;
            this.cache = cache;
            this.cacheable = cacheable;
        }

        protected internal CachedItem(short debugLevel, string componentName)
            : base(debugLevel, componentName)
        {
        }

        /// <summary>Loads the content ahead of use; run by the cache's thread pool.</summary>
        public virtual void Run()
        {
            try
            {
                lock (this)
                {
                    if (!loaded)
                    {
                        ReadBytes(cache);
                    }
                }
            }
            catch (System.Exception e)
            {
                Log2(LOG_CACHE, "prefetch of " + uri + " failed: " + JThrowable.GetMessage(e));
            }
        }

        /// <summary>Returns once a load running in another thread has finished.</summary>
        public virtual void WaitAsyncCompleted()
        {
            lock (this)
            {
            }
        }

        public virtual string GetMime()
        {
            return mime;
        }

        public virtual string GetEncoding()
        {
            return encoding;
        }

        /// <returns>the address the resource was finally loaded from after a redirect, or null</returns>
        public virtual string GetRedirected()
        {
            return redirected;
        }

        /// <returns>the last segment of the address, e.g. "logo.png" for "http://host/img/logo.png"</returns>
        public virtual string GetName()
        {
            if (uri == null)
            {
                return "";
            }
            int slash = JMath.Max(JString.LastIndexOf(uri, '/'), JString.LastIndexOf(uri, '\\'));
            return slash < 0 ? uri : JString.Substring(uri, slash + 1);
        }

        public virtual File LocalFile()
        {
            return localFile;
        }

        public virtual bool IsDirectory()
        {
            return dir;
        }

        /// <returns>whether the content has been loaded and is held in memory or in a local file</returns>
        public virtual bool IsInCache()
        {
            return bytes != null || (localFile != null && localFile.Exists());
        }

        /// <returns>the number of content bytes held in memory</returns>
        public virtual long GetAllocatedSize()
        {
            sbyte[] b = bytes;
            return b == null ? 0 : b.Length;
        }

        public virtual bool Exists(FileCache cache)
        {
            lock (this)
            {
                if (!loaded)
                {
                    ReadBytes(cache);
                }
                return IsInCache();
            }
        }

        /// <returns>whether loading was tried and nothing was found</returns>
        public virtual bool NotFound(FileCache cache)
        {
            lock (this)
            {
                if (!loaded)
                {
                    ReadBytes(cache);
                }
                return notFound;
            }
        }

        public virtual sbyte[] GetBytes(FileCache cache)
        {
            return GetBytes(cache, false);
        }

        /// <param name="forceLocalTmp">also keep a local file of the content (see LocalFile)</param>
        public virtual sbyte[] GetBytes(FileCache cache, bool forceLocalTmp)
        {
            lock (this)
            {
                if (!loaded)
                {
                    ReadBytes(cache);
                }
                if (forceLocalTmp && localFile == null && bytes != null)
                {
                    SaveLocally(cache);
                }
                if (bytes != null)
                {
                    return bytes;
                }
                if (localFile != null && !dir && localFile.Exists())
                {
                    return ReadFile(localFile);
                }
                return null;
            }
        }

        public virtual BufferedInputStream GetStream()
        {
            lock (this)
            {
                if (!loaded && cache != null)
                {
                    ReadBytes(cache);
                }
                if (bytes != null)
                {
                    return new BufferedInputStream(new ByteArrayInputStream(bytes));
                }
                if (localFile != null && !dir && localFile.Exists())
                {
                    return new BufferedInputStream(new FileInputStream(localFile));
                }
                return null;
            }
        }

        /// <summary>
        /// Replaces the content, e.g. by a converted font. A local copy of the old content is
        /// dropped, so ForceLocalVersion writes the new one.
        /// </summary>
        public virtual void OverrideBytes(sbyte[] bytes)
        {
            lock (this)
            {
                DropLocalFile();
                this.bytes = bytes;
                loaded = true;
                notFound = bytes == null;
            }
        }

        /// <summary>Makes sure the content is also available as a local file.</summary>
        public virtual void ForceLocalVersion(FileCache cache)
        {
            lock (this)
            {
                if (!loaded)
                {
                    ReadBytes(cache);
                }
                if (localFile == null && bytes != null)
                {
                    SaveLocally(cache);
                }
            }
        }

        /// <summary>
        /// Releases the content: the bytes in memory and a temporary local copy. The next use loads
        /// it again.
        /// </summary>
        /// <returns>false if a temporary copy could not be deleted</returns>
        public virtual bool Cleanup()
        {
            lock (this)
            {
                bool ok = DropLocalFile();
                bytes = null;
                loaded = false;
                notFound = false;
                return ok;
            }
        }

        private bool DropLocalFile()
        {
            bool ok = true;
            if (tmpFile && localFile != null)
            {
                ok = localFile.Delete();
            }
            if (tmpFile)
            {
                localFile = null;
                tmpFile = false;
            }
            return ok;
        }

        /// <summary>Writes the content held in memory to a temporary file that then backs LocalFile.</summary>
        protected internal virtual void SaveLocally(FileCache cache)
        {
            if (bytes == null)
            {
                return;
            }
            string path = System.IO.Path.GetTempFileName();
            OutputStream os = new FileOutputStream(path);
            try
            {
                os.Write(bytes, 0, bytes.Length);
            }
            finally
            {
                os.Close();
            }
            localFile = new File(path);
            tmpFile = true;
            Log2(LOG_CACHE, uri + " saved to " + path);
        }

        /// <summary>
        /// Loads the content through the first of the cache's providers that can load the address,
        /// following redirects. With the cache's freeRam set, the content is not kept in memory when
        /// a local file holds it.
        /// </summary>
        protected internal virtual void ReadBytes(FileCache cache)
        {
            loaded = true;
            notFound = true;
            if (uri == null || cache == null || cache.providers == null)
            {
                return;
            }
            string location = uri;
            for (int hops = 0; hops <= MAX_REDIRECTS; hops++)
            {
                cache.TestTermination();
                ResourceProvider provider = FindProvider(location, cache);
                if (provider == null)
                {
                    Log(LOG_WARN, cache.errorPolicy, Constants.ErrorPolicy.PEDANTIC, "no resource provider for " + location);
                    return;
                }
                try
                {
                    // Providers are shared by all items of the cache, so one item at a time uses
                    // each and its per-request fields are read right after the request.
                    lock (provider)
                    {
                        provider.mime = null;
                        provider.encoding = null;
                        provider.redirected = null;
                        bytes = provider.GetResourceAsBytes(location, cache);
                        mime = provider.GetMime();
                        encoding = provider.GetEncoding();
                        dir = provider.IsDirectory();
                        File local = provider.LocalFile();
                        if (local != null && local.Exists())
                        {
                            localFile = local;
                            tmpFile = false;
                        }
                        if (provider.redirected != null)
                        {
                            redirected = provider.redirected.ToString();
                        }
                    }
                }
                catch (RedirectException e)
                {
                    string rejection = cache.LocationRejection(e.url);
                    if (rejection != null)
                    {
                        Log(LOG_WARN, cache.errorPolicy, Constants.ErrorPolicy.NORMAL, rejection);
                        return;
                    }
                    Log2(LOG_CACHE, location + " redirected to " + e.url);
                    location = e.url;
                    redirected = e.url;
                    continue;
                }
                notFound = bytes == null && (localFile == null || dir);
                if (cache.freeRam && bytes != null)
                {
                    if (localFile == null && cacheable)
                    {
                        SaveLocally(cache);
                    }
                    if (localFile != null)
                    {
                        bytes = null;
                    }
                }
                return;
            }
            Log(LOG_WARN, cache.errorPolicy, Constants.ErrorPolicy.NORMAL, "too many redirects for " + uri);
        }

        private static ResourceProvider FindProvider(string location, FileCache cache)
        {
            foreach (ResourceProvider provider in cache.providers)
            {
                if (provider != null && provider.CanLoad(location, cache))
                {
                    return provider;
                }
            }
            return null;
        }

        private static sbyte[] ReadFile(File file)
        {
            InputStream input = new FileInputStream(file);
            try
            {
                return input.ReadAllBytes();
            }
            finally
            {
                input.Close();
            }
        }
    }
}
