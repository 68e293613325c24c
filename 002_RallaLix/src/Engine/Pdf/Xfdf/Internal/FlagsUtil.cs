using System;

namespace RallaLix.Engine.Pdf.Xfdf.Internal
{
    /**
     * Translation of F and Ff values into the flag keywords of the XFDF file.
     * See section F.1.11.5.
     */
    public sealed class FlagsUtil
    {
        // see section F.1.11.5.3 for the widget (F) flags and section F.1.11.5.4 for the field (Ff) flags
        private static readonly Java.Util.Map<int?, string> FLAG_KEYWORDS = new Java.Util.LinkedHashMap<int?, string>();

        /// <summary>
        /// Insertion order of the linked map fixes the order in which keywords appear in
        /// ToFlagsString.
        /// </summary>
        static FlagsUtil()
        {
            FLAG_KEYWORDS.Put(1, "invisible");
            FLAG_KEYWORDS.Put(2, "hidden");
            FLAG_KEYWORDS.Put(4, "print");
            FLAG_KEYWORDS.Put(8, "nozoom");
            FLAG_KEYWORDS.Put(16, "norotate");
            FLAG_KEYWORDS.Put(32, "noview");
            FLAG_KEYWORDS.Put(64, "readonly");
            FLAG_KEYWORDS.Put(128, "required");
            FLAG_KEYWORDS.Put(256, "notoggletonoff");
            FLAG_KEYWORDS.Put(512, "nonexport");
        }

        private FlagsUtil()
        {
        }

        /**
         * @param flags a combination of F or Ff flags
         * @return the comma separated keywords, or null if no keyword is set
         */
        public static string ToFlagsString(int flags)
        {
            // Zero gives null, not an empty string, so the caller can leave the attribute out.
            if (flags == 0)
            {
                return null;
            }
            Java.Util.List<string> keywords = new Java.Util.ArrayList<string>();
            foreach (Java.Util.Map.Entry<int?, string> entry in FLAG_KEYWORDS.EntrySet())
            {
                // Bits that have no keyword are dropped. For example, 6 gives "hidden,print", and
                // 1024 alone gives null.
                if ((flags & int.Parse(entry.GetKey().ToString())) != 0)
                {
                    keywords.Add(entry.GetValue());
                }
            }
            if (keywords.IsEmpty())
            {
                return null;
            }
            Java.Lang.StringBuilder sb = new Java.Lang.StringBuilder();
            for (int i = 0; i < keywords.Size(); i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }
                sb.Append(keywords.Get(i));
            }
            return sb.ToString();
        }

        /**
         * @param flagsAttribute the keywords of a flags attribute
         * @return the corresponding flag value, 0 if the attribute is absent or empty
         */
        public static int ParseFlags(string flagsAttribute)
        {
            if (flagsAttribute == null || Java.Lang.JString.IsEmpty(Java.Lang.JString.Trim(flagsAttribute)))
            {
                return 0;
            }
            int flags = 0;
            foreach (string keyword in Java.Lang.JString.Split(Java.Lang.JString.Trim(flagsAttribute), "[,\\s]+"))
            {
                foreach (Java.Util.Map.Entry<int?, string> entry in FLAG_KEYWORDS.EntrySet())
                {
                    // Matching ignores case. An unknown keyword matches no entry and sets no bit.
                    if (Java.Lang.JString.EqualsIgnoreCase(entry.GetValue(), keyword))
                    {
                        flags |= int.Parse(entry.GetKey().ToString());
                        break;
                    }
                }
            }
            return flags;
        }
    }
}
