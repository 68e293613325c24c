/*
 * Stands for a built-in Type 1 font as a cache entry with no backing file: it has no URI, stream
 * or bytes, always reports itself present and cached, never expires, and its save and read steps
 * do nothing. Its MIME type is what lets the metrics loader tell these entries apart.
 */
using RallaLix.Engine.Cache;
using RallaLix.Java.Io;

namespace RallaLix.Engine.Fonts
{
    /// <summary>A internal fonts such as Courier, Times-Roman is treated as a dummy resource.</summary>
    public class CachedType1Font : CachedItem
    {
        /// <summary>
        /// InitMetrics compares an item's MIME type with this value and skips conversion and AWT
        /// font creation when they match.
        /// </summary>
        public const string X_FONT_TYPE1 = "application/x-font-type1";

        public string face;

        public int style;

        public CachedType1Font(string face, int style, FontCache.Family? family, FileCache cache) 
            : base(cache.GetLogLevel(), Constants.logCachedFonts)
        {
            // With a null uri, InitMetrics logs a missing-URI message instead of loading TrueType
            // data.
            uri = null;
            this.face = face;
            this.style = style;
            mime = CachedType1Font.X_FONT_TYPE1;
            encoding = pBaseEncoding.fieldNameWinAnsiEncoding;
        }

        public override BufferedInputStream GetStream()
        {
            return null;
        }

        protected internal override bool ExpiresInCache()
        {
            // Together with Exists and IsInCache returning true, the cache never fetches or purges
            // this entry.
            return false;
        }

        public override bool Exists(FileCache cache)
        {
            return true;
        }

        public override sbyte[] GetBytes(FileCache cache)
        {
            return null;
        }

        public override sbyte[] GetBytes(FileCache cache, bool forceLocalTmp)
        {
            return null;
        }

        public override bool NotFound(FileCache cache)
        {
            return false;
        }

        public override bool IsInCache()
        {
            return true;
        }

        public override bool IsDirectory()
        {
            return false;
        }

        public override bool Cleanup()
        {
            // Nothing is held, so cleanup only reports true.
            return true;
        }

        protected internal override void SaveLocally(FileCache cache)
        {
        }

        protected internal override void ReadBytes(FileCache cache)
        {
        }
    }
}
