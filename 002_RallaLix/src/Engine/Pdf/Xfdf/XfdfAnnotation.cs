/*
 * Holds one XFDF annotation: a type fixed at construction, an attribute map kept in insertion
 * order, and separate fields for contents, rich text, default appearance, vertices, quad points,
 * ink gestures and a linked popup annotation. Name, page and rect have no fields of their own;
 * their getters and setters read and write the attribute map, with page parsed as an integer and
 * rect converted through the static float-list helpers. ParseFloatList and FormatFloatList convert
 * between delimited text and float arrays, and FormatFloat prints whole numbers without a
 * fractional part. The getters hand out the internal map and lists themselves, so changes made by
 * callers change this annotation.
 */
using System;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Pdf.Xfdf
{
    /// <summary>
    /// One XFDF annotation: an element name plus its attributes, with the common
    /// typed fields broken out.
    /// </summary>
    public sealed class XfdfAnnotation
    {
        private readonly string type;
        private readonly Map<string, string> attributes;
        private string contents;
        private string contentsRichText;
        private string defaultAppearance;
        private float[] vertices;
        private float[] quadPoints;
        private List<float[]> inkList;
        private XfdfAnnotation popup;

        public XfdfAnnotation(string type)
        {
            // A LinkedHashMap keeps attributes in the order they were first put, so iteration over
            // GetAttributes and the ToString output follow that order.
            attributes = new LinkedHashMap<string, string>();
            this.type = type;
        }

        public string GetType()
        {
            return type;
        }

        public Map<string, string> GetAttributes()
        {
            return attributes;
        }

        public string GetAttribute(string name)
        {
            return attributes.Get(name);
        }

        public void SetAttribute(string name, string value)
        {
            // A null value removes the key instead of storing null, so the map never holds null
            // values; SetRect(null) therefore clears the rect attribute, because FormatFloatList
            // returns null for a null array.
            if (value != null) {
                attributes.Put(name, value);
            } else {
                attributes.Remove(name);
            }
        }

        public string GetName()
        {
            return attributes.Get(Strings.ANNOT_ATTR_NAME);
        }

        public void SetName(string name)
        {
            SetAttribute(Strings.ANNOT_ATTR_NAME, name);
        }

        /// <summary>The 1-based page index, or -1 when absent or malformed.</summary>
        public int GetPage()
        {
            string value = attributes.Get(Strings.ANNOT_ATTR_PAGE);
            if (value == null) {
                return -1;
            }
            try {
                // The value is trimmed first, so " 3 " gives 3; a non-numeric value such as "x"
                // yields -1, the same as a missing attribute, while any parsed integer, including
                // 0 or a negative, is returned as stored.
                return JInteger.ParseInt(JString.Trim(value));
            } catch (NumberFormatException) {
                return -1;
            }
        }

        public void SetPage(int page)
        {
            SetAttribute(Strings.ANNOT_ATTR_PAGE, JString.ValueOf(page));
        }

        public float[] GetRect()
        {
            // Exactly four numbers are required; a three-item list or any non-numeric entry makes
            // this return null.
            return ParseFloatList(attributes.Get(Strings.ANNOT_ATTR_RECT), 4);
        }

        public void SetRect(float[] rect)
        {
            SetAttribute(Strings.ANNOT_ATTR_RECT, FormatFloatList(rect, Strings.LIST_DELIMITER));
        }

        public string GetContents()
        {
            return contents;
        }

        public void SetContents(string contents)
        {
            this.contents = contents;
        }

        public string GetContentsRichText()
        {
            return contentsRichText;
        }

        public void SetContentsRichText(string contentsRichText)
        {
            this.contentsRichText = contentsRichText;
        }

        public string GetDefaultAppearance()
        {
            return defaultAppearance;
        }

        public void SetDefaultAppearance(string defaultAppearance)
        {
            this.defaultAppearance = defaultAppearance;
        }

        public float[] GetVertices()
        {
            return vertices;
        }

        public void SetVertices(float[] vertices)
        {
            this.vertices = vertices;
        }

        public float[] GetQuadPoints()
        {
            return quadPoints;
        }

        public void SetQuadPoints(float[] quadPoints)
        {
            this.quadPoints = quadPoints;
        }

        public List<float[]> GetInkList()
        {
            return inkList;
        }

        public void SetInkList(List<float[]> inkList)
        {
            this.inkList = inkList;
        }

        public void AddGesture(float[] points)
        {
            // The list is created on the first gesture, so GetInkList returns null until a gesture
            // is added or a list is set.
            if (inkList == null) {
                inkList = new ArrayList<float[]>();
            }
            inkList.Add(points);
        }

        public XfdfAnnotation GetPopup()
        {
            return popup;
        }

        public void SetPopup(XfdfAnnotation popup)
        {
            this.popup = popup;
        }

        /// <summary>
        /// Parses a comma-separated list of floats; returns <c>null</c> for null,
        /// empty or malformed input. A positive expected count also rejects lists of
        /// any other length.
        /// </summary>
        public static float[] ParseFloatList(string csv, int expectedLength)
        {
            if (csv == null || JString.IsEmpty(JString.Trim(csv))) {
                return null;
            }
            string[] parts = JString.Split(JString.Trim(csv), Strings.LIST_DELIMITER_REGEX);
            // A count of 0 or less accepts any length; with a count of 4, the input "1,2,3"
            // returns null before any parsing.
            if (expectedLength > 0 && parts.Length != expectedLength) {
                return null;
            }
            float[] result = new float[parts.Length];
            try {
                for (int i = 0; i < parts.Length; i++) {
                    result[i] = JFloat.ParseFloat(parts[i]);
                }
            } catch (NumberFormatException) {
                // One bad entry discards the whole list rather than returning a partly filled
                // array.
                return null;
            }
            return result;
        }

        public static string FormatFloatList(float[] values, string separator)
        {
            if (values == null) {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < values.Length; i++) {
                // The separator goes before every value except the first, so {1, 2.5} with ","
                // gives "1,2.5".
                if (i > 0) {
                    sb.Append(separator);
                }
                sb.Append(FormatFloat(values[i]));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Formats a float without the <c>12.0</c> mantissa artifact.
        /// </summary>
        public static string FormatFloat(float value)
        {
            // A whole value equals its Rint result and is printed through a long, so 12.0f gives
            // "12" while 12.5f stays "12.5"; infinities are excluded from the long path, and NaN
            // fails the equality test and is printed as is.
            if (value == JMath.Rint(value) && !JFloat.IsInfinite(value)) {
                return JString.ValueOf(JavaCast.ToLong(value));
            }
            return JString.ValueOf(value);
        }

        public override string ToString()
        {
            return Strings.ANNOT_TO_STRING + type + Strings.PAIR_BRACKET_LEFT + attributes + Strings.TO_STRING_END;
        }
    }
}
