/*
 * Maps the AcroForm field tree of a COS document to XFDF fields addressed by dotted fully
 * qualified names, and writes XFDF values back into that tree. Both export and import start from
 * CollectTerminalFields, which walks /Fields recursively, joins partial /T names with periods and
 * passes /FT down to kids that lack their own. ExportFields then reads each terminal's /V through
 * ResolveValues. ApplyFields looks fields up by name and writes through ApplyValues, which for
 * checkboxes and radio buttons also resets each widget's /AS. Signature fields are left out on
 * both paths, push buttons carry no value, and identity sets stop both the tree walk and the
 * /Parent walk at repeated dictionaries.
 */
using System;

namespace RallaLix.Engine.Pdf.Xfdf.Internal
{
    using RallaLix.Engine.Pdf.Cos;

    /**
     * Bridges the fully qualified field names used by XFDF and the field dictionaries of the
     * document's AcroForm.
     *
     * <p>An XFDF document identifies a terminal field by its fully qualified name, the individual
     * parts being separated by periods, regardless of where the field sits in the field hierarchy.
     * The AcroForm keeps that hierarchy as written separately, for instance in the examples of the
     * specification as four separate name nodes to get the fully qualified name
     * {@code topmostname.name1.name2.name3}; this mapper flattens the tree into the same namespace
     * for both export and import.</p>
     */
    public sealed class FieldMapper
    {
        private const string FIELD_TYPE_BUTTON = "Btn";
        private const string FIELD_TYPE_CHOICE = "Ch";
        private const string FIELD_TYPE_SIGNATURE = "Sig";
        /// <summary>
        /// Ff bit mask (1 &lt;&lt; 16) that IsPushButton tests against the field's own or inherited
        /// flags.
        /// </summary>
        private const int FF_PUSH_BUTTON = 65536;

        private FieldMapper()
        {
        }

        /**
         * A terminal field of the AcroForm, with its fully qualified name spelt as in XFDF.
         */
        public sealed class TerminalField
        {
            /// <summary>
            /// The dotted name built from the /T entries of the node and its ancestors. For
            /// instances built by CollectTerminalFields, fieldType is the own or inherited /FT and
            /// is never null or Sig. node is the dictionary whose /V is read and written.
            /// </summary>
            public readonly string qualifiedName;
            public readonly string fieldType;
            public readonly COSDictionary node;


            public TerminalField(string qualifiedName, string fieldType, COSDictionary node)
            {
                this.qualifiedName = qualifiedName;
                this.fieldType = fieldType;
                this.node = node;
            }
        }

        /**
         * The outcome of {@link #applyFields(COSDocument, List, SelectionFilter)}.
         */
        public sealed class ApplyResult
        {
            /// <summary>
            /// Counts only fields whose values were written. Fields that exist but are excluded by
            /// the filter appear neither here nor in notFound.
            /// </summary>
            internal readonly int updatedCount;
            /// <summary>
            /// Names from the XFDF input that have no matching non-signature terminal field, in
            /// input order, with repeats kept.
            /// </summary>
            internal readonly Java.Util.List<string> notFound;


            public ApplyResult(int updatedCount, Java.Util.List<string> notFound)
            {
                this.updatedCount = updatedCount;
                this.notFound = notFound;
            }

            public int GetUpdatedCount()
            {
                return updatedCount;
            }

            public Java.Util.List<string> GetNotFound()
            {
                return notFound;
            }
        }

        /**
         * @param document a PDF document
         * @param filter the element selection
         * @return the terminal fields of its AcroForm which the filter selects, as XFDF fields with
         * the resolved value or values
         */
        public static Java.Util.List<XfdfField> ExportFields(COSDocument document, SelectionFilter filter)
        {
            Java.Util.List<XfdfField> fields = new Java.Util.ArrayList<XfdfField>();
            foreach (TerminalField terminal in CollectTerminalFields(document))
            {
                if (Java.Lang.JString.Equals(FIELD_TYPE_SIGNATURE, terminal.fieldType))
                {
                    //signature fields are not part of XFDF
                    continue;
                }
                // A field excluded by the filter is simply omitted from the result.
                if (!filter.Includes(terminal.fieldType, terminal.qualifiedName))
                {
                    continue;
                }
                XfdfField field = new XfdfField(terminal.qualifiedName, null);
                foreach (string value in ResolveValues(terminal.node, terminal.fieldType))
                {
                    field.AddValue(value);
                }
                fields.Add(field);
            }
            return fields;
        }

        /// <summary>
        /// Always returns a list, possibly empty. An array /V of a choice field yields one entry
        /// per string element, skipping other elements. A button's name /V yields its state name.
        /// Every other case reads /V as a single string.
        /// </summary>
        private static Java.Util.List<string> ResolveValues(COSDictionary dictionary, string fieldType)
        {
            Java.Util.List<string> values = new Java.Util.ArrayList<string>();
            if (Java.Lang.JString.Equals(FIELD_TYPE_CHOICE, fieldType))
            {
                COSArray selection = dictionary.GetArray(COSName.V);
                // A choice field whose /V is not an array, such as a single selection stored as a
                // string, falls through to the single-string read at the end.
                if (selection != null)
                {
                    foreach (COSBase item in selection)
                    {
                        COSBase resolved = item.Resolve();
                        if (resolved is COSString)
                        {
                            values.Add(((COSString) resolved).GetString());
                        }
                    }
                    return values;
                }
            }
            if (Java.Lang.JString.Equals(FIELD_TYPE_BUTTON, fieldType))
            {
                // Push buttons have no value to export, so they produce an empty list.
                if (IsPushButton(dictionary))
                {
                    return values;
                }
                // A checkbox or radio /V is a name, read as its name string.
                string state = dictionary.GetNameAsString(COSName.V);
                if (state != null)
                {
                    values.Add(state);
                }
                return values;
            }
            // Text fields and single-valued choice fields end here. A missing /V gives an empty
            // list.
            string value = dictionary.GetString(COSName.V);
            if (value != null)
            {
                values.Add(value);
            }
            return values;
        }

        /**
         * @param document a PDF document
         * @param fields the field values, addressed by fully qualified name
         * @param filter the element selection
         */
        public static ApplyResult ApplyFields(COSDocument document, Java.Util.List<XfdfField> fields,
            SelectionFilter filter)
        {
            // Builds a name index first. If two terminals share a qualified name, the later one in
            // traversal order replaces the earlier one in the map.
            Java.Util.Map<string, TerminalField> terminals = new Java.Util.HashMap<string, TerminalField>();
            foreach (TerminalField terminal in CollectTerminalFields(document))
            {
                terminals.Put(terminal.qualifiedName, terminal);
            }
            int updatedCount = 0;
            Java.Util.List<string> notFound = new Java.Util.ArrayList<string>();
            foreach (XfdfField field in fields)
            {
                string qualifiedName = field.GetQualifiedName();
                TerminalField terminal = terminals.Get(qualifiedName);
                // Unknown names and signature fields are reported in notFound and are not written.
                if (terminal == null || Java.Lang.JString.Equals(FIELD_TYPE_SIGNATURE, terminal.fieldType))
                {
                    notFound.Add(qualifiedName);
                    continue;
                }
                // The filter is checked against the document's field type, not against anything in
                // the XFDF input.
                if (!filter.Includes(terminal.fieldType, qualifiedName))
                {
                    continue;
                }
                ApplyValues(terminal, field);
                updatedCount++;
            }
            return new ApplyResult(updatedCount, notFound);
        }

        /// <summary>
        /// Writes /V according to the terminal's type. Multi-value choice fields get an array of
        /// strings, buttons get a name plus a matching /AS, and everything else gets a single
        /// string.
        /// </summary>
        private static void ApplyValues(TerminalField terminal, XfdfField field)
        {
            // Only more than one value produces an array. A choice field with zero or one value
            // goes to the single-string branch at the end.
            if (Java.Lang.JString.Equals(FIELD_TYPE_CHOICE, terminal.fieldType) && 
                field.GetValues().Size() > 1)
            {
                COSArray selection = new COSArray();
                foreach (string selected in field.GetValues())
                {
                    selection.Add(new COSString(selected));
                }
                terminal.node.SetItem(COSName.V, selection);
                return;
            }
            if (Java.Lang.JString.Equals(FIELD_TYPE_BUTTON, terminal.fieldType))
            {
                if (IsPushButton(terminal.node))
                {
                    return;
                }
                // A missing value switches the button off, because null becomes the name "Off".
                string state = field.GetSingleValue();
                string state2 = state != null ? state : "Off";
                terminal.node.SetName(COSName.V, state2);
                UpdateButtonState(terminal.node, state2);
                return;
            }
            string value = field.GetSingleValue();
            // An absent value clears the field to an empty string rather than removing /V.
            terminal.node.SetString(COSName.V, value != null ? value : "");
        }

        /**
         * The AS of a checkbox or radio button names the state of the kid whose appearance is shown,
         * so a new /V has to be accompanied by a matching /AS, otherwise the viewer keeps the old
         * appearance.
         */
        private static void UpdateButtonState(COSDictionary field, string state2)
        {
            // Widgets are the /Kids whose /Subtype is Widget. If there are none, the field
            // dictionary counts as its own widget when it has that subtype; otherwise nothing is
            // updated.
            Java.Util.List<COSDictionary> widgets = new Java.Util.ArrayList<COSDictionary>();
            COSArray kids = field.GetArray(COSName.KIDS);
            if (kids != null)
            {
                foreach (COSBase kid in kids)
                {
                    COSBase resolved = kid.Resolve();
                    if (resolved is COSDictionary && 
                        Java.Lang.JString.Equals("Widget", ((COSDictionary) resolved).GetNameAsString(COSName.SUBTYPE)))
                    {
                        widgets.Add((COSDictionary) resolved);
                    }
                }
            }
            if (widgets.IsEmpty())
            {
                //the field itself is the only widget
                if (Java.Lang.JString.Equals("Widget", field.GetNameAsString(COSName.SUBTYPE)))
                {
                    widgets.Add(field);
                }
            }
            foreach (COSDictionary widget in widgets)
            {
                // A widget shows the new state only if its normal appearance dictionary /AP /N has
                // an entry of that name; otherwise it is set to Off. For a radio group set to "B",
                // the kid whose /N has a B entry turns on and the others turn off.
                COSDictionary appearanceStates = widget.GetDictionary(COSName.AP) != null
                    ? widget.GetDictionary(COSName.AP).GetDictionary(COSName.N)
                    : null;
                bool matching = appearanceStates != null && appearanceStates.ContainsKey(state2);
                widget.SetName(COSName.AS, matching ? state2 : "Off");
            }
        }

        private static bool IsPushButton(COSDictionary field)
        {
            return (Flags(field) & FF_PUSH_BUTTON) != 0;
        }

        /// <summary>
        /// Returns the first /Ff found on the field or up its /Parent chain, or 0 when none is set.
        /// The identity set ends the walk at a dictionary already seen.
        /// </summary>
        private static int Flags(COSDictionary field)
        {
            COSDictionary current = field;
            Java.Util.Set<COSDictionary> visited = Java.Util.Collections.NewSetFromMap
                <COSDictionary>(new Java.Util.IdentityHashMap<COSDictionary, bool?>());
            while (current != null && visited.Add(current))
            {
                if (current.ContainsKey(COSName.FF))
                {
                    return current.GetInt(COSName.FF, 0);
                }
                COSBase parent = current.GetDictionaryObject(COSName.PARENT);
                current = parent is COSDictionary ? (COSDictionary) parent : null;
            }
            return 0;
        }

        /// <summary>
        /// Returns terminals in depth-first order of the /Fields array. A missing catalog, AcroForm
        /// or /Fields gives an empty list. One visited set is shared by all roots, so a dictionary
        /// reachable twice is collected once.
        /// </summary>
        private static Java.Util.List<TerminalField> CollectTerminalFields(COSDocument document)
        {
            Java.Util.List<TerminalField> fields = new Java.Util.ArrayList<TerminalField>();
            COSDictionary catalog = document.GetCatalog();
            COSDictionary acroForm = catalog != null ? catalog.GetDictionary(COSName.ACRO_FORM) : null;
            COSArray rootFields = acroForm != null ? acroForm.GetArray(COSName.FIELDS) : null;
            if (rootFields == null)
            {
                return fields;
            }
            Java.Util.Set<COSDictionary> visited = Java.Util.Collections.NewSetFromMap
                <COSDictionary>(new Java.Util.IdentityHashMap<COSDictionary, bool?>());
            foreach (COSBase item in rootFields)
            {
                COSBase resolved = item.Resolve();
                if (resolved is COSDictionary)
                {
                    CollectTerminalFields((COSDictionary) resolved, null, null, fields, visited);
                }
            }
            return fields;
        }

        private static void CollectTerminalFields(COSDictionary node, string parentName, 
            string inheritedType, Java.Util.List<TerminalField> fields, Java.Util.Set<COSDictionary> visited)
        {
            if (!visited.Add(node))
            {
                //guard against a cyclic hierarchy in a malformed document
                return;
            }
            string partialName = node.GetString(COSName.T);
            // A node without /T adds nothing to the name. For example, parent "a" with kid /T "b"
            // gives "a.b", while a nameless kid stays "a".
            string qualifiedName = parentName == null ? partialName 
                : (partialName == null ? parentName : parentName + "." + partialName);
            string fieldType = node.GetNameAsString(COSName.FT);
            if (fieldType == null)
            {
                fieldType = inheritedType;
            }
            COSArray kids = node.GetArray(COSName.KIDS);
            Java.Util.List<COSDictionary> fieldKids = new Java.Util.ArrayList<COSDictionary>();
            // onlyWidgets starts true when /Kids exists. It turns false at the first kid that
            // looks like a field, meaning one with /T, or with /FT and no /Type. A node whose kids
            // are all widgets is therefore still terminal.
            bool onlyWidgets = kids != null;
            if (kids != null)
            {
                foreach (COSBase item in kids)
                {
                    COSBase resolved = item.Resolve();
                    if (resolved is COSDictionary)
                    {
                        COSDictionary kid = (COSDictionary) resolved;
                        if (kid.ContainsKey(COSName.T) 
                            || (kid.ContainsKey(COSName.FT) && !kid.ContainsKey(COSName.TYPE)))
                        {
                            fieldKids.Add(kid);
                            onlyWidgets = false;
                        }
                    }
                }
            }
            // A node is terminal when it has a name and either no /Kids or only widget kids.
            // Terminals without a type, and signatures, are dropped without recursing.
            if (qualifiedName != null && (kids == null || onlyWidgets))
            {
                if (fieldType != null && !Java.Lang.JString.Equals(FIELD_TYPE_SIGNATURE, fieldType))
                {
                    fields.Add(new TerminalField(qualifiedName, fieldType, node));
                }
                else
                {
                    //signature fields are not part of XFDF, F.1.11
                }
                return;
            }
            // Non-terminal nodes recurse only into field kids, passing their accumulated name and
            // type down. A nameless node with only widget kids adds nothing.
            foreach (COSDictionary kid in fieldKids)
            {
                CollectTerminalFields(kid, qualifiedName, fieldType, fields, visited);
            }
        }
    }
}
