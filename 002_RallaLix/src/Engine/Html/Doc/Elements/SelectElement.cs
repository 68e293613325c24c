/*
 * A select-list branch element, built with no display value, that reads its type, checked and
 * multiselect state from style attributes. It finds options by index across its direct children
 * and one level of option groups.
 */
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Parser;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using baa;

namespace RallaLix.Engine.Html.Doc.Elements
{
    public class SelectElement : BranchElement
    {
        public SelectElement(BranchElement parent, Style props,
                             HtmlTag tag, Document document)
            : base(parent, props, tag, null, document)
        {
        }

        public virtual CSSValue GetType()
        {
            return style.GetAttribute(bgq.aal());
        }

        public virtual bool IsChecked()
        {
            return style.GetAttribute(bgq.aHH()) != null;
        }

        /// <summary>
        /// Needs a size of at least 2 and a second attribute present. The size defaults to 1 and is
        /// raised to at least 1, so 0 or a negative size returns false.
        /// </summary>
        public virtual bool AllowsMultiselect()
        {
            int size = JMath.Max(1,
                    style.GetIntAttributeValue(bgq.RL(), 1));
            if (size < 2)
                return false;

            return style.GetAttribute(bgq.apT()) != null;
        }

        /// <summary>
        /// Counts only OPTION tags in document order and goes into OPTGROUP children but no deeper.
        /// For example, with option, optgroup(option, option), option, index 2 is the second option
        /// in the group and index 3 is the last option.
        /// </summary>
        public virtual OptionElement GetOption(int ind)
        {
            List<Element> kids = GetChildren();
            // Returns null for a childless select, and also for a negative index or one past the
            // last option.
            if (kids == null)
                return null;
            int i = 0;
            foreach (Element kid in kids)
            {
                if (kid.GetTag() == HtmlConstants.OPTGROUP)
                {
                    List<Element> okids = kid.GetChildren();
                    if (okids != null)
                        foreach (Element okid in okids)
                        {
                            // Any child tagged OPTION must be an OptionElement, or the cast
                            // throws.
                            if (okid.GetTag() == HtmlConstants.OPTION)
                            {
                                if (i == ind)
                                    return (OptionElement)okid;
                                i++;
                            }
                        }
                }
                else if (kid.GetTag() == HtmlConstants.OPTION)
                {
                    if (i == ind)
                        return (OptionElement)kid;
                    i++;
                }
            }
            return null;
        }
    }
}
