namespace RallaLix.Java.Text;

/// <summary>
/// Minimal subset of <c>java.text.AttributedCharacterIterator</c>. Lets
/// callers describe formatted text with per-character attribute runs (font,
/// language, input-method segment).
/// </summary>
public interface AttributedCharacterIterator : CharacterIterator
{
    /// <summary>Returns the value of the given attribute at the current position.</summary>
    /// <param name="attribute">Attribute to look up.</param>
    /// <returns>The attribute value, or null if not present at the current position.</returns>
    object GetAttribute(Attribute attribute);

    /// <summary>Returns the start index of the current attribute run.</summary>
    int GetRunStart();

    /// <summary>Returns the exclusive end index of the current attribute run.</summary>
    int GetRunLimit();

    /// <summary>Marker type for attribute keys; instances identify well-known attribute kinds.</summary>
    public class Attribute
    {
        /// <summary>
        /// The name is used only for display. Equals is not overridden, so keys compare by
        /// reference and two instances with the same name are different keys.
        /// </summary>
        private readonly string name;

        /// <summary>Constructs a new attribute key with the given display name.</summary>
        /// <param name="name">Display name used by <see cref="ToString"/>.</param>
        protected Attribute(string name)
        {
            this.name = name;
        }

        /// <summary>Returns the attribute key's display name.</summary>
        protected string GetName() => name;

        /// <summary>Renders the type name plus the key name.</summary>
        public override string ToString() => GetType().FullName + Keys.k("(", -90) + name + Keys.k(")", 95);

        /// <summary>Marker attribute for the language tag of a text run.</summary>
        public static readonly Attribute LANGUAGE = new Attribute(Keys.k("iH0", 71107));
        /// <summary>Marker attribute for the reading of a text run.</summary>
        public static readonly Attribute READING = new Attribute(Keys.k("myJ", 54897));
        /// <summary>Marker attribute for the input-method segment of a text run.</summary>
        public static readonly Attribute INPUT_METHOD_SEGMENT = new Attribute(Keys.k("bs9", 63343));
    }
}
