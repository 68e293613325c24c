using RallaLix.Java.Util;

namespace RallaLix.Engine.Css;

/// <summary>
/// The properties of one element and of each of its pseudo-elements.
/// </summary>
public class ElementProperties
{
    private InlineRule propertySet = new InlineRule();

    private HashMap<string, InlineRule> pseudoElements = new HashMap<string, InlineRule>();

    public virtual InlineRule GetPropertySet()
    {
        return propertySet;
    }

    /// <summary>
    /// The set is made on first use, so a pseudo-element no rule names gives an empty set.
    /// </summary>
    public virtual InlineRule GetPropertySetForPseudoElement(string name)
    {
        InlineRule set = pseudoElements.Get(name);
        if (set == null)
        {
            set = new InlineRule();
            pseudoElements.Put(name, set);
        }
        return set;
    }
}
