/*
 * A hash map of rendering hints keyed by object, with predefined keys and value constants named
 * from the message table. Keys are Key instances, and values are private HintValue instances
 * exposed as object; each prints its name through ToString. Neither type overrides Equals or
 * GetHashCode, so every constant is a distinct object even if two share a name. The constructors
 * fill the map from another map or from a single pair, and Clone goes through the map constructor.
 */
using System;

namespace RallaLix.Awt
{
    public class RenderingHints : global::RallaLix.Java.Util.HashMap<object, object>, ICloneable
    {
        /// <summary>
        /// Antialiasing key with its on, off and default values.
        /// </summary>
        public static readonly global::RallaLix.Awt.RenderingHints.Key KEY_ANTIALIASING = new global::RallaLix.Awt.RenderingHints.Key(global::ja.Messages.HN());
        public static readonly object VALUE_ANTIALIAS_ON = new RenderingHints.HintValue(global::ja.Messages.Hn());
        public static readonly object VALUE_ANTIALIAS_OFF = new RenderingHints.HintValue(global::ja.Messages.HO());
        public static readonly object VALUE_ANTIALIAS_DEFAULT = new RenderingHints.HintValue(global::ja.Messages.Ho());
        /// <summary>
        /// Rendering key, with the values speed, quality and default.
        /// </summary>
        public static readonly global::RallaLix.Awt.RenderingHints.Key KEY_RENDERING = new global::RallaLix.Awt.RenderingHints.Key(global::ja.Messages.HP());
        public static readonly object VALUE_RENDER_SPEED = new RenderingHints.HintValue(global::ja.Messages.Hp());
        public static readonly object VALUE_RENDER_QUALITY = new RenderingHints.HintValue(global::ja.Messages.HQ());
        public static readonly object VALUE_RENDER_DEFAULT = new RenderingHints.HintValue(global::ja.Messages.Hq());
        /// <summary>
        /// Dithering key, with the values disable, enable and default.
        /// </summary>
        public static readonly global::RallaLix.Awt.RenderingHints.Key KEY_DITHERING = new global::RallaLix.Awt.RenderingHints.Key(global::ja.Messages.HR());
        public static readonly object VALUE_DITHER_DISABLE = new RenderingHints.HintValue(global::ja.Messages.Hr());
        public static readonly object VALUE_DITHER_ENABLE = new RenderingHints.HintValue(global::ja.Messages.HS());
        public static readonly object VALUE_DITHER_DEFAULT = new RenderingHints.HintValue(global::ja.Messages.Hs());
        /// <summary>
        /// Text antialiasing key. Besides on, off and default, it has a fourth value, GASP.
        /// </summary>
        public static readonly global::RallaLix.Awt.RenderingHints.Key KEY_TEXT_ANTIALIASING = new global::RallaLix.Awt.RenderingHints.Key(global::ja.Messages.HT());
        public static readonly object VALUE_TEXT_ANTIALIAS_ON = new RenderingHints.HintValue(global::ja.Messages.Ht());
        public static readonly object VALUE_TEXT_ANTIALIAS_OFF = new RenderingHints.HintValue(global::ja.Messages.HU());
        public static readonly object VALUE_TEXT_ANTIALIAS_DEFAULT = new RenderingHints.HintValue(global::ja.Messages.Hu());
        public static readonly object VALUE_TEXT_ANTIALIAS_GASP = new RenderingHints.HintValue(global::ja.Messages.HV());
        /// <summary>
        /// Fractional metrics key, with the values off, on and default.
        /// </summary>
        public static readonly global::RallaLix.Awt.RenderingHints.Key KEY_FRACTIONALMETRICS = new global::RallaLix.Awt.RenderingHints.Key(global::ja.Messages.Hv());
        public static readonly object VALUE_FRACTIONALMETRICS_OFF = new RenderingHints.HintValue(global::ja.Messages.HW());
        public static readonly object VALUE_FRACTIONALMETRICS_ON = new RenderingHints.HintValue(global::ja.Messages.Hw());
        public static readonly object VALUE_FRACTIONALMETRICS_DEFAULT = new RenderingHints.HintValue(global::ja.Messages.HX());
        /// <summary>
        /// Interpolation key with three values and, unlike the other groups, no default value.
        /// </summary>
        public static readonly global::RallaLix.Awt.RenderingHints.Key KEY_INTERPOLATION = new global::RallaLix.Awt.RenderingHints.Key(global::ja.Messages.Hx());
        public static readonly object VALUE_INTERPOLATION_NEAREST_NEIGHBOR = new RenderingHints.HintValue(global::ja.Messages.HY());
        public static readonly object VALUE_INTERPOLATION_BILINEAR = new RenderingHints.HintValue(global::ja.Messages.Hy());
        public static readonly object VALUE_INTERPOLATION_BICUBIC = new RenderingHints.HintValue(global::ja.Messages.HZ());
        /// <summary>
        /// Alpha interpolation key, with the values speed, quality and default.
        /// </summary>
        public static readonly global::RallaLix.Awt.RenderingHints.Key KEY_ALPHA_INTERPOLATION = new global::RallaLix.Awt.RenderingHints.Key(global::ja.Messages.Hz());
        public static readonly object VALUE_ALPHA_INTERPOLATION_SPEED = new RenderingHints.HintValue(global::ja.Messages.hA());
        public static readonly object VALUE_ALPHA_INTERPOLATION_QUALITY = new RenderingHints.HintValue(global::ja.Messages.ha());
        public static readonly object VALUE_ALPHA_INTERPOLATION_DEFAULT = new RenderingHints.HintValue(global::ja.Messages.hB());
        /// <summary>
        /// Colour rendering key, with the values speed, quality and default.
        /// </summary>
        public static readonly global::RallaLix.Awt.RenderingHints.Key KEY_COLOR_RENDERING = new global::RallaLix.Awt.RenderingHints.Key(global::ja.Messages.hb());
        public static readonly object VALUE_COLOR_RENDER_SPEED = new RenderingHints.HintValue(global::ja.Messages.hC());
        public static readonly object VALUE_COLOR_RENDER_QUALITY = new RenderingHints.HintValue(global::ja.Messages.hc());
        public static readonly object VALUE_COLOR_RENDER_DEFAULT = new RenderingHints.HintValue(global::ja.Messages.hD());
        /// <summary>
        /// Stroke control key, with the values default, normalize and pure.
        /// </summary>
        public static readonly global::RallaLix.Awt.RenderingHints.Key KEY_STROKE_CONTROL = new global::RallaLix.Awt.RenderingHints.Key(global::ja.Messages.hd());
        public static readonly object VALUE_STROKE_DEFAULT = new RenderingHints.HintValue(global::ja.Messages.hE());
        public static readonly object VALUE_STROKE_NORMALIZE = new RenderingHints.HintValue(global::ja.Messages.he());
        public static readonly object VALUE_STROKE_PURE = new RenderingHints.HintValue(global::ja.Messages.hF());
        /// <summary>
        /// The protected internal constructor means new keys can be made only inside this assembly
        /// or by subclasses. ToString returns the key's name.
        /// </summary>
        public class Key
        {
            private readonly string name;
            protected internal Key(string name)
            {
                this.name = name;
            }
            public override string ToString()
            {
                return name;
            }
        }
        /// <summary>
        /// A null map gives an empty set of hints; otherwise every entry is copied in through
        /// PutAll.
        /// </summary>
        public RenderingHints(global::RallaLix.Java.Util.Map<object, object> init)
        {
            if (init != null)
            {
                PutAll(init);
            }
        }
        /// <summary>
        /// Same rule for a map keyed by Key, which is copied through CollectionVariance.PutAll
        /// instead of the PutAll used above.
        /// </summary>
        public RenderingHints(global::RallaLix.Java.Util.Map<global::RallaLix.Awt.RenderingHints.Key, object> init)
        {
            if (init != null)
            {
                global::RallaLix.CollectionVariance.PutAll(this, init);
            }
        }
        /// <summary>
        /// A null key gives an empty map and the value is dropped; otherwise the single pair is
        /// added.
        /// </summary>
        public RenderingHints(global::RallaLix.Awt.RenderingHints.Key key, object value)
        {
            if (key != null)
            {
                Put(key, value);
            }
        }
        /// <summary>
        /// Builds a new RenderingHints and copies this map's entries into it.
        /// </summary>
        public override object Clone()
        {
            return new global::RallaLix.Awt.RenderingHints(this);
        }
        /// <summary>
        /// Being private, the value constants above are its only instances, and callers see them as
        /// object.
        /// </summary>
        private sealed class HintValue
        {
            private readonly string name;
            public HintValue(string name)
            {
                this.name = name;
            }
            public override string ToString()
            {
                return name;
            }
        }
    }
}
