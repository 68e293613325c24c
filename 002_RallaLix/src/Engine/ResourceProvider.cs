/*
 * Reads a resource fully into memory: a subclass opens the stream for a resource name against a
 * FileCache, and GetResourceAsBytes copies it into a byte array, closes it and logs timing at
 * trace level. The base class also keeps the MIME type, encoding, directory flag and redirect
 * target that subclasses fill while loading. The slot and literal tables are read only through the
 * static accessors below.
 */
using RallaLix.Engine.Cache;
using RallaLix.Engine.Util;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Net;

namespace RallaLix.Engine
{
    /// <summary>Generic interface for a resource that can be processed by the library</summary>
    public abstract class ResourceProvider : Base
    {
        /// <summary>
        /// Class names of the built-in providers: hidden strings, their slots are never filled.
        /// </summary>
        private static string[] slots;

        /// <summary>Texts of the scrambled literals, by literal: hidden like baa.bgq, never filled in this source.</summary>
        private static System.Collections.Generic.Dictionary<string, string> literals;

        /// <summary>
        /// Returns the text stored in literals under the given key.
        /// </summary>
        internal static string C(string scrambled) => literals[scrambled];

        /// <summary>
        /// Each accessor reads one fixed index of slots, from 0 to 8, so the order of entries in
        /// slots decides which class name each returns.
        /// </summary>
        internal static string Base64_CLASS_NAME => slots[0];
        internal static string INTERNET_CLASS_NAME => slots[1];
        internal static string MAILTO_CLASS_NAME => slots[2];
        internal static string RMISTREAM_CLASS_NAME => slots[3];
        internal static string CID_CLASS_NAME => slots[4];
        internal static string FTP_CLASS_NAME => slots[5];
        internal static string LOCAL_CLASS_NAME => slots[6];
        internal static string DATA_CLASS_NAME => slots[7];
        internal static string FILE_CLASS_NAME => slots[8];

        public string mime;
        protected internal string encoding;
        protected internal bool dir;
        public URL redirected;
        public abstract BufferedInputStream GetResourceAsStream(string resource, FileCache cache);
        public abstract bool CanLoad(string resource, FileCache cache);
        public abstract File LocalFile();

        public abstract void CloseResourceStream();

        /// <returns>whether the resource should not be cached</returns>
        public virtual bool DontCache()
        {
            return false;
        }

        /// <summary>Obtains the raw bytes of the resource</summary>
        /// <exception cref="global::System.IO.IOException">if such might happen</exception>
        public virtual sbyte[] GetResourceAsBytes(string resource, FileCache cache)
        {
            // Takes the log flags from the cache, so the LOG_TRACE check further down follows the
            // cache's setting rather than this provider's own.
            debugLevel = cache.GetLogLevel();
            // Resets the directory flag so that IsDirectory reports only what GetResourceAsStream
            // sets during this call.
            dir = false;
            long time = JSystem.CurrentTimeMillis();
            cache.TestTermination();
            BufferedInputStream bis = GetResourceAsStream(resource, cache);
            if (bis == null)
            {
                if (!IsDirectory())
                {
                    // With a NORMAL trigger, Log throws IOException when the cache policy is
                    // NORMAL, PEDANTIC or STRICT; under RELAXED it only logs.
                    Log(LOG_CACHE, cache.errorPolicy, Constants.ErrorPolicy.NORMAL,
                        Res.CreationOfInputStreamFailedFor +
                        JClass.GetName(JObject.GetType(this)) + Res.For + resource + Res.empty);
                }
                // The provider stream is closed even when no input stream was obtained.
                CloseResourceStream();
                return null;
            }
            ByteArrayOutputStream bos = new ByteArrayOutputStream();
            // Reads in 2048-byte chunks, checking for termination before each read; a read of 0
            // bytes continues the loop and only -1 ends it.
            sbyte[] data = new sbyte[1024 * 2];
            int nRead;
            do
            {
                cache.TestTermination();
                nRead = bis.Read(data, 0, data.Length);
                if (nRead > 0)
                {
                    bos.Write(data, 0, nRead);
                }

            } while (nRead > -1);
            bos.Close();
            bis.Close();
            CloseResourceStream();
            if ((debugLevel & LOG_TRACE) != 0)
            {
                Stats(resource, time);
            }
            return bos.ToByteArray();
        }

        public virtual string GetMime()
        {
            return mime;
        }

        public virtual string GetEncoding()
        {
            return encoding;
        }

        public virtual bool IsDirectory()
        {
            return dir;
        }

        /// <summary>info about resource retrieval time</summary>
        protected internal virtual void Stats(string resource, long start)
        {
            long time = JSystem.CurrentTimeMillis();
            try
            {
                // With both policies null, Log never forces an exception, so the catch below only
                // satisfies the declared IOException.
                Log(LOG_TRACE, null, null, resource + Res.TookMS +
                    (time - start) + Res.here);
            }
            catch (global::System.IO.IOException)
            {
            } //we are here definitely because of LOG level
        }

        protected ResourceProvider()
        {
        }
    }
}
