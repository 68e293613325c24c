namespace RallaLix.Awt
{
    /// <summary>
    /// Attributes specified on text characters used with the
    /// <see cref="Font"/> class or text rendering.
    /// </summary>
    public sealed class TextAttribute
    {
        private readonly string key;

        /// <summary>
        /// The constructor is private, so only the static instances exist. Equals is not
        /// overridden, so they act as dictionary keys by reference.
        /// </summary>
        private TextAttribute(string key)
        {
            this.key = key;
        }

        public override string ToString()
            => ja.Messages.gt() + key + ja.Messages.D();

        // Key attributes
        public static readonly TextAttribute KERNING
            = new TextAttribute(ja.Messages.gU());
        public static readonly TextAttribute LIGATURES
            = new TextAttribute(ja.Messages.gu());
        public static readonly TextAttribute FAMILY
            = new TextAttribute(ja.Messages.gV());
        public static readonly TextAttribute SIZE
            = new TextAttribute(ja.Messages.gv());
        public static readonly TextAttribute WEIGHT
            = new TextAttribute(ja.Messages.gW());
        public static readonly TextAttribute POSTURE
            = new TextAttribute(ja.Messages.gw());

        // Values for KERNING and LIGATURES
        public static readonly int KERNING_ON = 1;
        public static readonly int LIGATURES_ON = 1;
    }
}
