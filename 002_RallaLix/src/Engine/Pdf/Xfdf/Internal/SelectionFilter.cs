using System;

namespace RallaLix.Engine.Pdf.Xfdf.Internal
{
    /**
     * The selection of fields to export or to import: by field type and/or by fully qualified
     * name. An empty filter selects everything.
     */
    public sealed class SelectionFilter
    {
        private readonly Java.Util.Set<string> types;   // field type names, lower case, null = all
        private readonly Java.Util.Set<string> ids;     // fully qualified field names, null = all


        private SelectionFilter(Java.Util.Set<string> types, Java.Util.Set<string> ids)
        {
            this.types = types;
            this.ids = ids;
        }

        /**
         * @param typesCsv a comma separated list of field types (radiobutton, text, checkbox,
         * combobox, listbox, push), or null
         * @param idsCsv a comma separated list of fully qualified field names, or null
         * @return the filter
         */
        public static SelectionFilter Of(string typesCsv, string idsCsv)
        {
            return new SelectionFilter(ParseTypes(typesCsv), ParseIds(idsCsv));
        }

        private static Java.Util.Set<string> ParseTypes(string csv)
        {
            // A blank list means no restriction, not "select nothing".
            if (csv == null || Java.Lang.JString.IsEmpty(Java.Lang.JString.Trim(csv)))
            {
                return null;
            }
            Java.Util.Set<string> types = new Java.Util.HashSet<string>();
            foreach (string type in Java.Lang.JString.Split(csv, ","))
            {
                string trimmed = Java.Lang.JString.Trim(type);
                if (!Java.Lang.JString.IsEmpty(trimmed))
                {
                    // Type names are lower-cased with the root locale, so matching does not depend
                    // on the current culture.
                    types.Add(Java.Lang.JString.ToLowerCase(trimmed, Java.Util.Locale.ROOT));
                }
            }
            return types;
        }

        private static Java.Util.Set<string> ParseIds(string csv)
        {
            if (csv == null || Java.Lang.JString.IsEmpty(Java.Lang.JString.Trim(csv)))
            {
                return null;
            }
            Java.Util.Set<string> ids = new Java.Util.HashSet<string>();
            foreach (string id in Java.Lang.JString.Split(csv, ","))
            {
                string trimmed = Java.Lang.JString.Trim(id);
                if (!Java.Lang.JString.IsEmpty(trimmed))
                {
                    // Field names keep their case and must match the qualified name exactly.
                    ids.Add(trimmed);
                }
            }
            return ids;
        }

        /**
         * @return true if a filter would be effective
         */
        public bool HasTypeFilter()
        {
            return types != null;
        }

        public bool HasIdFilter()
        {
            return ids != null;
        }

        /**
         * @param type the field type of the terminal field
         * @param id the fully qualified field name
         * @return true if the field is selected
         */
        public bool Includes(string type, string id)
        {
            // The field's type is lower-cased before the lookup. For example, "Btn" matches a
            // listed "btn".
            if (types != null && !types.Contains(Java.Lang.JString.ToLowerCase(type, Java.Util.Locale.ROOT)))
            {
                return false;
            }
            // When an id filter is set, a field with no name is never selected.
            if (ids != null && (id == null || !ids.Contains(id)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Both sets are null, so this filter selects every field.
        /// </summary>
        public static readonly SelectionFilter NONE = new SelectionFilter(null, null);
    }
}
