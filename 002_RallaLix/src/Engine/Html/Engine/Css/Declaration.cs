using RallaLix.Java.Lang;

namespace RallaLix.Engine.Html.Engine.Css
{
	/// <summary>A single <c>property: value !important</c> declaration.</summary>
	/// <remarks>
	/// A single <c>property: value !important</c> declaration. A declaration whose value contains a <c>var()</c> reference is flagged pending - it is resolved once the
	/// cascade has assembled the element's custom properties.
	/// </remarks>
	public class Declaration
	{
		/// <summary>ASCII-lowercased property name.</summary>
		public readonly string property;

		/// <summary>
		/// This may still contain var() references while pendingSubstitution is set.
		/// </summary>
		public readonly CssValue value;

		public readonly bool @important;

		/// <summary>
		/// When true, the value must go through substitution before it is used.
		/// </summary>
		public readonly bool pendingSubstitution;

		/// <summary>A presentational length attribute, the only place the unitless-length quirk is permitted.</summary>
		public bool unitlessQuirk;

		/// <summary>
		/// Declarations built with this constructor are never pending.
		/// </summary>
		public Declaration(string property, CssValue value, bool important)
			: this(property, value, important, false)
		{
		}

		public Declaration(string property, CssValue value, bool important, bool pending)
		{
			this.property = property;
			this.value = value;
			this.important = important;
			this.pendingSubstitution = pending;
		}

		public override string ToString()
		{
			// value must be non-null here.
			return property + ": " + value.CssText() + (important ? " !important" : string.Empty);
		}
	}
}
