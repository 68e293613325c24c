/*
 * Holds one element's style as two maps, CSS property values in appliedStyle and HTML attribute
 * values in attributes, and answers typed questions about them for layout. Get reads only the
 * element's own CSS map, while GetAttributeObject adds inheritance by walking the owner element's
 * parent chain. Typed getters then turn the stored object into a Length, color, enum or string,
 * each with its own fallback. CSS setters bump a static counter shared by all instances. Equality,
 * hashing and GenerateKey work on the contents of both maps, and without SetOwner every inherited
 * lookup falls back to defaults.
 */
using RallaLix.Engine.Css;
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Html.Doc.Css;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Java.Util.Concurrent.Atomic;

namespace RallaLix.Engine.Html.Doc
{

	/// <summary>
	/// Comparable is used only as an equality test: CompareTo returns 0 for matching contents and 1
	/// otherwise, and Equals and GetHashCode rest on the same content comparison.
	/// </summary>
	public class Style : RallaLix.Engine.Util.Base, RallaLix.Java.Lang.Comparable<Style>
	{
	  /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
	  private static string[] slots;


	  /// <summary>
	  /// Fallback size used by GetFontSize at the root or without an owner, and by GetLineHeight
	  /// when no owner is set.
	  /// </summary>
	  public const int DEFAULT_FONT_SIZE = 16;

	  // Property names and keywords read through Style by the elements and the target renderers.
	  public const string FONT_FAMILY = CssConstants.FONT_FAMILY;
	  public const string FONT_STYLE = CssConstants.FONT_STYLE;
	  public const string FONT_WEIGHT = CssConstants.FONT_WEIGHT;
	  public const string POSITION = CssConstants.POSITION;
	  public const string WIDTH = CssConstants.WIDTH;
	  public const string LEFT = CssConstants.LEFT;
	  public const string TOP = CssConstants.TOP;
	  public const string RIGHT = CssConstants.RIGHT;
	  public const string BOTTOM = CssConstants.BOTTOM;
	  public const string PAGE_BREAK_BEFORE = CssConstants.PAGE_BREAK_BEFORE;
	  public const string PAGE_BREAK_AFTER = CssConstants.PAGE_BREAK_AFTER;
	  public const string NORMAL = CssConstants.NORMAL;
	  public const string ITALIC = CssConstants.ITALIC;
	  public const string OBLIQUE = CssConstants.OBLIQUE;
	  public const string BREAK_WORD = CssConstants.BREAK_WORD;
	  public const string BREAK_ALL = CssConstants.BREAK_ALL;
	  public const string KEEP_ALL = CssConstants.KEEP_ALL;
	  /// <summary>
	  /// Unlike their neighbours, these two keyword constants are literal text rather than
	  /// CssConstants aliases.
	  /// </summary>
	  public const string CAPITALIZE = "capitalize";
	  public const string UPPERCASE = "uppercase";
	  public const string SMALLCAPS = CssConstants.SMALL_CAPS;
	  // Watermark attributes.
	  public const string A_CSS_CLASS = CssConstants.CLASS;
	  /// <summary>
	  /// Same text as LEFT and TOP above; the watermark names alias the same CssConstants entries.
	  /// </summary>
	  public const string STYLE_LEFT = CssConstants.LEFT;
	  public const string STYLE_TOP = CssConstants.TOP;
	  public static string A_ROTATION => slots[0];
	  public const string STYLE_MARGIN = CssConstants.MARGIN;
	  public const string STYLE_OPACITY = CssConstants.OPACITY;
	  /// <summary>
	  /// Attribute name for a watermark's layer and its two values, kept as literal text.
	  /// </summary>
	  public const string A_LAYER = "layer";
	  public const string V_LAYER_BACK = "back";
	  public const string V_LAYER_FRONT = "front";

	  /// <summary>
	  /// Process-wide counter shared by every Style; Modified increments it atomically, so
	  /// concurrent setters never lose a count.
	  /// </summary>
	  private static readonly AtomicLong modCount = new AtomicLong();

	  public const int STYLE_CACHE_SIZE = 250;

	  /// <summary>
	  /// HTML attribute values of the element. SetAttributes replaces this map wholesale, and
	  /// GetHtmlAttribute, DefinedEmpty, AttributesToString and GenerateKey read it, but none of
	  /// the CSS getters do.
	  /// </summary>
	  public HashMap<string, object> attributes;

	  /// <summary>
	  /// CSS values keyed by property name text. Entries may be CSSName singletons, strings, string
	  /// arrays, boxed ints, Length, BoxLengths, value lists or colors, so every getter tests the
	  /// runtime type, and keyword checks compare by reference against CSSName constants.
	  /// </summary>
	  public HashMap<string, object> appliedStyle;

	  /// <summary>
	  /// Element whose parent chain supplies inherited values; while it is null, every inherited
	  /// lookup falls back to the caller's default.
	  /// </summary>
	  private AbstractElement owner;

	  /// <summary>
	  /// Bit 1 records an author-set top margin and bit 2 an author-set bottom margin; for example
	  /// SetAuthorMargins(true, false) stores 1.
	  /// </summary>
	  private sbyte authorMargins;

	  /// <summary>
	  /// The counter is global, not per instance: reading it before and after some work shows
	  /// whether any Style anywhere was modified in between.
	  /// </summary>
	  public static long ModCount()
	  {
		return modCount.Get();
	  }

	  public static void Modified()
	  {
		modCount.IncrementAndGet();
	  }

	  public static bool doNotDumpDefaultStyle = false;

	  public virtual void SetAuthorMargins(bool top, bool bottom)
	  {
		// Each call replaces both flags rather than merging them with earlier ones.
		authorMargins = (sbyte)( (top ? 1 : 0) | (bottom ? 2 : 0) );
	  }

	  public virtual bool HasAuthorMarginTop()
	  {
		return (authorMargins & 1) != 0;
	  }

	  public virtual bool HasAuthorMarginBottom()
	  {
		return (authorMargins & 2) != 0;
	  }

	  /// <summary>
	  /// Marker type: an attributes entry holding an instance of it means the attribute is present
	  /// without a value, which DefinedEmpty reports.
	  /// </summary>
	  public class EmptyAttributeValue
	  {
	  }

	  /// <summary>
	  /// Checks the null state of both maps, then their sizes, then each own entry against the
	  /// other's entry under the same key. Any mismatch returns 1, so the result is only ever 0 or
	  /// 1 and gives no ordering.
	  /// </summary>
	  public virtual int CompareTo(Style other)
	  {
		// A map present on one side and absent on the other is a mismatch.
		if (attributes == null && other.attributes != null || attributes != null && other.attributes == null)
		{
		  return 1;
		}
		if (appliedStyle == null && other.appliedStyle != null || appliedStyle != null && other.appliedStyle == null)
		{
		  return 1;
		}
		if (attributes != null && other.attributes != null && attributes.Size() != other.attributes.Size())
		{
		  return 1;
		}
		// Reaching here with a non-null own map means the other map is non-null too, because the
		// null-mismatch check above has already returned.
		if (appliedStyle != null && appliedStyle.Size() != other.appliedStyle.Size())
		{
		  return 1;
		}
		// Equal sizes, plus every own key finding an equal value in the other map, mean the key
		// sets match, so walking one side is enough.
		if (attributes != null)
		{
		  foreach (Map.Entry<string, object> entry in attributes.EntrySet())
		  {
			string key = entry.GetKey();
			if (other.attributes == null)
			{
			  // Not reached, because mismatched null attribute maps already returned above.
			  if (other.appliedStyle == null || !entry.GetValue().Equals(other.appliedStyle.Get(key)))
			  {
				return 1;
			  }
			}
			else if (!entry.GetValue().Equals(other.attributes.Get(key)))
			{
			  return 1;
			}
		  }
		}
		if (appliedStyle != null)
		{
		  foreach (Map.Entry<string, object> entry in appliedStyle.EntrySet())
		  {
			string key = entry.GetKey();
			object valueObj = entry.GetValue();
			// Array values are compared element by element, with null matching only null, because
			// arrays do not compare by content through Equals.
			if (valueObj is string[])
			{
			  object otherValObj = other.appliedStyle.Get(key);
			  if (!(otherValObj is string[]))
			  {
				return 1;
			  }
			  string[] val = (string[]) valueObj;
			  string[] otherVal = (string[]) otherValObj;
			  if (val.Length != otherVal.Length)
			  {
				return 1;
			  }
			  for (int i = 0;i < val.Length;i++)
			  {
				if (val[i] == null ? otherVal[i] != null : !val[i].Equals(otherVal[i]))
				{
				  return 1;
				}
			  }
			}
			else if (!valueObj.Equals(other.appliedStyle.Get(key)))
			{
			  return 1;
			}
		  }
		}
		// Every check passed: both maps are absent, or they hold the same keys with equal values.
		return 0;
	  }

	  public virtual void SetOwner(AbstractElement parent)
	  {
		owner = parent;
	  }

	  /// <summary>
	  /// Builds a new Style carrying only a copy of the applied CSS map. Attributes, owner and
	  /// author-margin flags are not carried over, so the clone inherits nothing until SetOwner is
	  /// called.
	  /// </summary>
	  public virtual Style CloneForContent(bool strict)
	  {
		Style clone = new Style();
		if (appliedStyle != null)
		{
		  clone.appliedStyle = (HashMap<string, object>) appliedStyle.Clone();
		  // Display, float and the CLONE_REMOVED_KEY entry are stripped, so the clone does not
		  // take over these settings from the source.
		  clone.appliedStyle.Remove(PropKeys.DISPLAY_KEY);
		  clone.appliedStyle.Remove(PropKeys.FLOAT_KEY);
		  clone.appliedStyle.Remove(PropKeys.CLONE_REMOVED_KEY);
		  // Strict mode also drops every key that contains the inline-inherited prefix anywhere in
		  // its text, not only at the start.
		  if (strict)
		  {
			Iterator<string> it = clone.appliedStyle.KeySet().Iterator();
			while (it.HasNext())
			{
			  if (JString.IndexOf(it.Next(), PropKeys.INLINE_INHERITED_PREFIX) >= 0)
			  {
				// Removing through the iterator keeps the ongoing key walk valid.
				it.Remove();
			  }
			}
		  }
		}
		return clone;
	  }

	  /// <summary>
	  /// Any non-Style argument, including null, is unequal; otherwise equality means CompareTo
	  /// returned 0.
	  /// </summary>
	  public override bool Equals(object other)
	  {
		if (other is Style && CompareTo((Style)other) == 0)
		{
		  return true;
		}
		return false;
	  }

	  /// <summary>
	  /// Adds up key hash XOR value hash over both maps, so the result does not depend on iteration
	  /// order and agrees with the content comparison in CompareTo.
	  /// </summary>
	  public override int GetHashCode()
	  {
		int hashCode = 0;
		if (attributes != null)
		{
		  foreach (Map.Entry<string, object> entry in attributes.EntrySet())
		  {
			hashCode += JObject.HashCodeOf(entry.GetKey()) ^ CalculateHashForCssValue(entry.GetValue());
		  }
		}
		if (appliedStyle != null)
		{
		  foreach (Map.Entry<string, object> entry in appliedStyle.EntrySet())
		  {
			hashCode += JObject.HashCodeOf(entry.GetKey()) ^ CalculateHashForCssValue(entry.GetValue());
		  }
		}
		return hashCode;
	  }

	  /// <summary>
	  /// String arrays hash by content, so two equal arrays held in separate instances give the
	  /// same hash; null values add 0.
	  /// </summary>
	  private static int CalculateHashForCssValue(object entryValue)
	  {
		if (entryValue is string[])
		{
		  return Arrays.GetHashCode((string[]) entryValue);
		}
		else if (entryValue != null)
		{
		  return JObject.HashCodeOf(entryValue);
		}
		return 0;
	  }

	  /// <summary>
	  /// Ignores null or empty input without touching the counter. When no applied map exists yet,
	  /// the given map itself becomes the applied map, so later changes through either reference
	  /// affect both; otherwise its entries overwrite matching keys.
	  /// </summary>
	  public virtual void SetDefaultStyle(HashMap<string, object> style)
	  {
		if (style == null || style.IsEmpty())
		{
		  return;
		}
		Modified();
		if (appliedStyle == null)
		{
		  appliedStyle = style;
		}
		else
		{
		  appliedStyle.PutAll(style);
		}
	  }

	  /// <summary>
	  /// Same merge rule as SetDefaultStyle, but the parameter is a Map. When no applied map exists
	  /// yet, the caller must pass a HashMap, or the cast throws.
	  /// </summary>
	  public virtual void SetStyle(Map<string, object> style)
	  {
		if (style == null || style.IsEmpty())
		{
		  return;
		}
		Modified();
		if (appliedStyle == null)
		{
		  appliedStyle = (HashMap<string, object>) style;
		}
		else
		{
		  appliedStyle.PutAll(style);
		}
	  }

	  /// <summary>
	  /// Replaces the attribute map by reference. Null or empty input leaves the old map in place,
	  /// and unlike the CSS setters this does not bump the modification counter.
	  /// </summary>
	  public virtual void SetAttributes(HashMap<string, object> style)
	  {
		if (style == null || style.IsEmpty())
		{
		  return;
		}
		attributes = style;
	  }

	  public virtual HashMap<string, object> GetAttributes()
	  {
		return attributes;
	  }

	  /// <summary>
	  /// True only when the attribute is present and holds the EmptyAttributeValue marker; a
	  /// missing attribute or a normal value gives false.
	  /// </summary>
	  public virtual bool DefinedEmpty(string key)
	  {
		if (attributes != null)
		{
		  object rv = attributes.Get(key);
		  if (rv != null && rv is EmptyAttributeValue)
		  {
			return true;
		  }
		}
		return false;
	  }

	  /// <summary>
	  /// Asks the CSS property table whether the property inherits by default; used when a value is
	  /// missing, as opposed to explicitly set to inherit.
	  /// </summary>
	  private static bool IsInherited(string key)
	  {
		return CssProperty.Get(key).IsInherited();
	  }

	  /// <summary>
	  /// Reads the attribute map only and returns the value's text, or null when the attribute is
	  /// absent.
	  /// </summary>
	  public virtual string GetHtmlAttribute(string key)
	  {
		if (attributes != null)
		{
		  object rv = attributes.Get(key);
		  if (rv != null)
		  {
			return rv.ToString();
		  }
		}
		return null;
	  }

	  /// <summary>
	  /// Own CSS value only, with no inheritance, defaulting or type conversion; every resolver
	  /// starts here.
	  /// </summary>
	  public virtual object Get(string key)
	  {
		object v = null;
		if (appliedStyle != null)
		{
		  v = appliedStyle.Get(key);
		}
		return v;
	  }

	  /// <summary>
	  /// Creates the applied map on the first write, and bumps the counter on every call, even when
	  /// the stored value does not change.
	  /// </summary>
	  public virtual void Set(string key, CSSValue value)
	  {
		Modified();
		if (appliedStyle == null)
		{
		  appliedStyle = new HashMap<string, object>();
		}
		appliedStyle.Put(key, value);
	  }

	  public virtual void Set(string key, Length value)
	  {
		Modified();
		if (appliedStyle == null)
		{
		  appliedStyle = new HashMap<string, object>();
		}
		appliedStyle.Put(key, value);
	  }

	  /// <summary>
	  /// Counts as a modification whenever an applied map exists, whether or not the key was
	  /// present.
	  /// </summary>
	  public virtual void Unset(string key)
	  {
		if (appliedStyle != null)
		{
		  Modified();
		  appliedStyle.Remove(key);
		}
	  }

	  /// <summary>
	  /// Copies the applied map before rendering, so the rewriting in BuildStringOfStyleMap never
	  /// touches the live map; Trim drops the trailing space left by the last declaration.
	  /// </summary>
	  public override string ToString()
	  {
		HashMap<string, object> styleMapToAppend = new HashMap<string, object>();
		if (appliedStyle != null)
		{
		  styleMapToAppend.PutAll(appliedStyle);
		}
		StringBuilder sb = new StringBuilder();
		BuildStringOfStyleMap(styleMapToAppend, sb);
		return JString.Trim(sb.ToString());
	  }

	  /// <summary>
	  /// Same rendering as ToString, applied to the attribute map.
	  /// </summary>
	  public virtual string AttributesToString()
	  {
		HashMap<string, object> styleMapToAppend = new HashMap<string, object>();
		if (attributes != null)
		{
		  styleMapToAppend.PutAll(attributes);
		}
		StringBuilder sb = new StringBuilder();
		BuildStringOfStyleMap(styleMapToAppend, sb);
		return JString.Trim(sb.ToString());
	  }

	  /// <summary>
	  /// Builds a cache key from the sorted union of both maps, so it does not depend on hash
	  /// order. Attribute entries are put last and win when a name appears in both maps. Each entry
	  /// is written as name~value, with no separator between entries.
	  /// </summary>
	  public virtual string GenerateKey()
	  {
		StringBuilder sb = new StringBuilder();
		HashMap<string, object> styleMapToAppend = new HashMap<string, object>();
		if (appliedStyle != null)
		{
		  styleMapToAppend.PutAll(appliedStyle);
		}
		if (attributes != null)
		{
		  styleMapToAppend.PutAll(attributes);
		}
		ArrayList<string> names = new ArrayList<string>(styleMapToAppend.KeySet());
		Collections.Sort(names);
		Iterator<string> it = names.Iterator();
		while (it.HasNext())
		{
		  string name = it.Next();
		  object valueObj = styleMapToAppend.Get(name);
		  if (valueObj != null)
		  {
			// Long data-URL values are shortened to DATA plus the tail from the last '?' or the
			// character with code 92. For example, a value whose last '?' sits at index 40 becomes
			// DATA followed by its text from that '?'. When neither character occurs, both
			// searches give -1, the index stays below 1, and the full value is kept.
			if (JString.StartsWith(valueObj.ToString(), PropKeys.DATA_URL_PREFIX))
			{
			  string value = valueObj.ToString();
			  int index = JMath.Max(value.LastIndexOf('?'), value.LastIndexOf((char) 92));
			  if (index > 0)
			  {
				valueObj = PropKeys.DATA + JString.Substring(value, index);
			  }
			}
			sb.Append(name).Append("~");
			// Array parts are concatenated without separators, so different splits of the same
			// text give the same key.
			if (valueObj is string[])
			{
			  string[] val = (string[]) valueObj;
			  for (int i = 0;i < val.Length;i++)
			  {
				sb.Append(val[i]);
			  }
			}
			else if (valueObj is RallaLix.Awt.Color)
			{
			  // Colors contribute all four components, alpha included, joined by
			  // COLOR_COMPONENTS_GLUE.
			  RallaLix.Awt.Color c = (RallaLix.Awt.Color) valueObj;
			  sb.Append(c.GetRed().ToString() + PropKeys.COLOR_COMPONENTS_GLUE + c.GetGreen().ToString() + PropKeys.COLOR_COMPONENTS_GLUE + c.GetBlue().ToString() + PropKeys.COLOR_COMPONENTS_GLUE + c.GetAlpha().ToString());
			}
			else
			{
			  // Box lengths and lengths also add their numeric values after the ToString text,
			  // each behind a '~', with null sides skipped.
			  sb.Append(valueObj.ToString());
			  if (valueObj is BoxLengths)
			  {
				BoxLengths bLengths = (BoxLengths) valueObj;
				AppendIfNotNull(sb, bLengths.left);
				AppendIfNotNull(sb, bLengths.top);
				AppendIfNotNull(sb, bLengths.right);
				AppendIfNotNull(sb, bLengths.bottom);
			  }
			  else if (valueObj is Length)
			  {
				AppendIfNotNull(sb, (Length) valueObj);
			  }
			}
		  }
		  else
		  {
			// A null value leaves just the name.
			sb.Append(name);
		  }
		}
		return sb.ToString();
	  }

	  /// <summary>
	  /// Writes '~' and the numeric Value of a length; a null length writes nothing.
	  /// </summary>
	  private static void AppendIfNotNull(StringBuilder sb, Length value)
	  {
		if (value != null)
		{
		  sb.Append('~').Append(value.Value());
		}
	  }

	  /// <summary>
	  /// Renders each sorted entry as a name=value; declaration. Entries holding the INHERIT or
	  /// UNSET singletons are left out entirely, and data URLs are shortened as in GenerateKey.
	  /// </summary>
	  private void BuildStringOfStyleMap(HashMap<string, object> stylMap, StringBuilder sb)
	  {
		ArrayList<string> names = new ArrayList<string>(stylMap.KeySet());
		Collections.Sort(names);
		Iterator<string> it = names.Iterator();
		while (it.HasNext())
		{
		  string name = it.Next();
		  object valueObj = stylMap.Get(name);
		  if (valueObj != null)
		  {
			if (valueObj == (object) CSSName.INHERIT || valueObj == (object) CSSName.UNSET)
			{
			  continue;
			}
			else if (JString.StartsWith(valueObj.ToString(), PropKeys.DATA_URL_PREFIX))
			{
			  string value = valueObj.ToString();
			  int index = JMath.Max(value.LastIndexOf('?'), value.LastIndexOf((char) 92));
			  if (index > 0)
			  {
				valueObj = PropKeys.DATA + JString.Substring(value, index);
			  }
			}
			sb.Append(name).Append("=");
			// Array parts are escaped one by one and joined by single spaces.
			if (valueObj is string[])
			{
			  string[] val = (string[]) valueObj;
			  for (int i = 0;i < val.Length;i++)
			  {
				sb.Append(CssRuntime.EscapeCSS(val[i]));
				if (i < val.Length - 1)
				{
				  sb.Append(" ");
				}
			  }
			  sb.Append("; ");
			}
			else if (valueObj is RallaLix.Awt.Color)
			{
			  RallaLix.Awt.Color c = (RallaLix.Awt.Color) valueObj;
			  // Colors with alpha below 255 are written as rgba with alpha last, and opaque ones
			  // as rgb with three components; these declarations end in ';' without the trailing
			  // space the others get.
			  if (c.GetAlpha() < 255)
			  {
				sb.Append("rgba(" + c.GetRed().ToString() + PropKeys.COLOR_COMPONENTS_GLUE + c.GetGreen().ToString() + PropKeys.COLOR_COMPONENTS_GLUE + c.GetBlue().ToString() + PropKeys.COLOR_COMPONENTS_GLUE + c.GetAlpha().ToString() + ");");
			  }
			  else
			  {
				sb.Append("rgb(" + c.GetRed().ToString() + PropKeys.COLOR_COMPONENTS_GLUE + c.GetGreen().ToString() + PropKeys.COLOR_COMPONENTS_GLUE + c.GetBlue().ToString() + ");");
			  }
			}
			else
			{
			  sb.Append(CssRuntime.EscapeCSS(valueObj.ToString())).Append("; ");
			}
		  }
		  else
		  {
			// A null value writes the bare name followed by ';'.
			sb.Append(name).Append(";");
		  }
		}
	  }

	  /// <summary>
	  /// Inherited lookup with null as the fallback.
	  /// </summary>
	  public virtual object GetAttributeObject(string key)
	  {
		return GetAttributeObject(key, null);
	  }

	  /// <summary>
	  /// Resolution order: an own UNSET gives defValue, and any own value other than INHERIT is
	  /// returned as stored. A missing inline-prefixed key may be taken from an inline parent
	  /// style. Otherwise the value is inherited through the owner when the key is explicitly
	  /// INHERIT or inherits by default, and defValue is used wherever the chain stops.
	  /// </summary>
	  public virtual object GetAttributeObject(string key, object defValue)
	  {
		object v = Get(key);
		if (v == (object) CSSName.UNSET)
		{
		  return defValue;
		}
		bool isInherited = v != null && v == (object) CSSName.INHERIT;
		if (v != null && !isInherited)
		{
		  return v;
		}
		else if (v == null)
		{
		  AbstractElement tmp = owner;
		  // Inline shortcut: a missing key with the inline-inherited prefix is read from the
		  // parent's style when this style and the parent's style are both inline and the parent
		  // is not inline-flex. The parent repeats the same steps, so the lookup can climb a run
		  // of inline ancestors.
		  if (owner != null && owner.GetParent() != null && JString.StartsWith(key, PropKeys.INLINE_INHERITED_PREFIX) && IsInline() && owner.GetParent().Style().IsInline() && (object) owner.GetParent().Style().GetDisplayType() != (object) CSSName.INLINE_FLEX)
		  {
			owner = tmp;
			v = owner.GetParent().Style().GetAttributeObject(key, defValue);
			owner = tmp;
			// A null from the parent becomes defValue; this path returns here and skips the
			// general inheritance below.
			if (v == null)
			{
			  return defValue;
			}
			return v;
		  }
		  owner = tmp;
		}
		// No owner, no parent, or a property that neither inherits by default nor is explicitly
		// INHERIT stops at defValue. For example, a missing non-inherited key on a nested element
		// returns defValue without asking any parent.
		if (owner == null || owner.GetParent() == null || (!isInherited && !IsInherited(key)))
		{
		  return defValue;
		}
		// An element listed as its own parent stops the walk here.
		if (owner == owner.GetParent())
		{
		  return defValue;
		}
		else if (owner is TableElement && JString.Equals(PropKeys.TEXT_ALIGN_KEY, key))
		{
		  // Table elements never inherit text-align through this method; the caller's default
		  // applies instead.
		  return defValue;
		}
		// The owner element supplies the inherited value.
		v = owner.GetInheritedAttributeObject(key);
		// An inherited font size that is relative is not returned; defValue is given instead.
		if (v is Length && JString.Equals(PropKeys.FONT_SIZE_KEY, key) && ((Length) v).IsRelative())
		{
		  return defValue;
		}
		return v;
	  }

	  /// <summary>
	  /// Values that are not a CSSValue are turned into a CSSName by their text, so a stored
	  /// keyword string comes back as the matching name.
	  /// </summary>
	  public virtual CSSValue GetAttribute(string key)
	  {
		object v = GetAttributeObject(key);
		if (v == null)
		{
		  return null;
		}
		if (!(v is CSSValue))
		{
		  v = CSSName.GetCSSName(v.ToString());
		}
		return (CSSValue) v;
	  }

	  /// <summary>
	  /// Resolves through GetAttributeObject, so inherited values are included. CSSName values
	  /// return as they are and strings become names. Any other type is logged when the owner's
	  /// document has a font cache and gives NOT_A_NAME, while an absent value gives null.
	  /// </summary>
	  public virtual CSSName GetOwnAttribute(string key)
	  {
		object v = GetAttributeObject(key);
		if (v == null)
		{
		  return null;
		}
		if (v is CSSName)
		{
		  return (CSSName) v;
		}
		else if (v is string)
		{
		  return CSSName.GetCSSName((string) v);
		}
		else if (HasFontCache())
		{
		  Log(256, owner.GetDocument().GetFontCache().fileCache.errorPolicy, Constants.ErrorPolicy.NORMAL, PropKeys.INVALID_ARGUMENT_DEFAULT_VALUE_FOR + key);
		}
		return CSSName.NOT_A_NAME;
	  }

	  /// <summary>
	  /// Own map only: a missing value, or one that JString.Equals matches to the text unset,
	  /// yields defaultValue; anything else yields its ToString.
	  /// </summary>
	  public virtual string GetOwnAttributeValue(string key, string defaultValue)
	  {
		object v = Get(key);
		if (v == null || JString.Equals("unset", v))
		{
		  return defaultValue;
		}
		return v.ToString();
	  }

	  /// <summary>
	  /// Same rule as GetOwnAttributeValue, but applied after inheritance through
	  /// GetAttributeObject.
	  /// </summary>
	  public virtual string GetAttributeValue(string key, string defaultValue)
	  {
		object v = GetAttributeObject(key);
		if (v == null || JString.Equals("unset", v))
		{
		  return defaultValue;
		}
		return v.ToString();
	  }

	  /// <summary>
	  /// An undefined result is replaced by a length built from defaultValue through the owner's
	  /// length factory, so in that case this overload needs a non-null owner.
	  /// </summary>
	  public virtual Length GetLengthAttributeValue(string key, int defaultValue)
	  {
		Length length = GetLengthAttributeValue(key);
		if (length == Length.UNDEFINED)
		{
		  length = owner.GetLengthFactory().Instance(defaultValue);
		}
		return length;
	  }

	  /// <summary>
	  /// Converts the resolved value to a Length. Boxed ints become fixed lengths, Length values
	  /// return as they are, and the normal, max-content and fill-available-inline names map to the
	  /// matching Length constants. A missing value gives UNDEFINED silently, while any other value
	  /// is logged when a font cache exists and also gives UNDEFINED.
	  /// </summary>
	  public virtual Length GetLengthAttributeValue(string key)
	  {
		object v = GetAttributeObject(key);
		if (v == null)
		{
		  return Length.UNDEFINED;
		}
		if (v is int?)
		{
		  // Without an owner, the static factory is used, so this conversion also works on a
		  // detached style.
		  if (owner == null)
		  {
			return Length.Instance(Length.Type.Fixed, ((int?) v).Value);
		  }
		  return owner.GetLengthFactory().Instance(Length.Type.Fixed, ((int?) v).Value);
		}
		else if (v is Length)
		{
		  return (Length) v;
		}
		else if (v is CSSName)
		{
		  if (CSSName.NORMAL == (CSSName) v)
		  {
			return Length.NORMAL;
		  }
		  if (CSSName.MAX_CONTENT == (CSSName) v)
		  {
			return Length.MAX_CONTENT;
		  }
		  if (CSSName.FILL_AVAILABLE_INLINE == (CSSName) v)
		  {
			return Length.FILL_AVAILABLE_INLINE;
		  }
		}
		if (HasFontCache())
		{
		  owner.GetDocument().GetFontCache().Log(256, null, null, PropKeys.INVALID_ARGUMENT_FOR + v.ToString() + PropKeys.IN_STYLE + key);
		}
		return Length.UNDEFINED;
	  }

	  /// <summary>
	  /// True only when the owner, its document and the document's font cache all exist; every
	  /// logging call is guarded by it.
	  /// </summary>
	  private bool HasFontCache()
	  {
		return owner != null && owner.GetDocument() != null && owner.GetDocument().GetFontCache() != null;
	  }

	  /// <summary>
	  /// Own map only, returning null rather than UNDEFINED when the value is missing or cannot be
	  /// converted; GetFontSize relies on that null to fall back to the parent size. Boxed ints
	  /// need a non-null owner here.
	  /// </summary>
	  public virtual Length GetOwnLengthAttributeValue(string key)
	  {
		object v = Get(key);
		if (v == null)
		{
		  return null;
		}
		if (v is int?)
		{
		  return owner.GetLengthFactory().Instance(Length.Type.Fixed, ((int?) v).Value);
		}
		else if (v is Length)
		{
		  return (Length) v;
		}
		if (HasFontCache())
		{
		  owner.GetDocument().GetFontCache().Log(256, null, null, PropKeys.INVALID_ARGUMENT_DEFAULT_VALUE_FOR + key);
		}
		return null;
	  }

	  /// <summary>
	  /// Own map only. Boxed ints are returned directly, and lengths are computed with a factor of
	  /// 1 against the owner. Missing or other values give 0, so a result of 0 cannot be told apart
	  /// from an absent value.
	  /// </summary>
	  public virtual int GetOwnIntAttributeValue(string key)
	  {
		object objValue = Get(key);
		if (objValue == null)
		{
		  return 0;
		}
		if (objValue is int?)
		{
		  return ((int?) objValue).Value;
		}
		else if (objValue is Length)
		{
		  return Length.ComputeIntValue((Length) objValue, 1f, (Element) owner);
		}
		return 0;
	  }

	  /// <summary>
	  /// The default color is also the fallback passed to GetAttributeObject, so the parent walk
	  /// below runs only when that result is null, for example when defaultColor is null. The walk
	  /// then climbs if the property inherits or askParent is set, repeating the same steps at each
	  /// level.
	  /// </summary>
	  public virtual Color GetColorAttributeValue(string key, Color defaultColor, bool askParent)
	  {
		object v = GetAttributeObject(key, defaultColor);
		if (v == null)
		{
		  if (owner == null || owner.GetParent() == null || (!IsInherited(key) && !askParent))
		  {
			return defaultColor;
		  }
		  return owner.GetParent().Style().GetColorAttributeValue(key, defaultColor, askParent);
		}
		else if (v is Color)
		{
		  return (Color) v;
		}
		else if (v is RallaLix.Awt.Color)
		{
		  // A RallaLix.Awt.Color is copied into the Color type with its red, green, blue and alpha
		  // values.
		  RallaLix.Awt.Color javaColor = (RallaLix.Awt.Color) v;
		  return new Color(javaColor.GetRed(), javaColor.GetGreen(), javaColor.GetBlue(), javaColor.GetAlpha());
		}
		else if ((object) CSSName.TRANSPARENT == v)
		{
		  // The transparent keyword becomes a fully transparent black, with all four components 0.
		  return new Color(0, 0, 0, 0);
		}
		return defaultColor;
	  }

	  /// <summary>
	  /// Same conversions as the three-argument overload, but it never climbs past
	  /// GetAttributeObject: a null result returns defaultColor directly.
	  /// </summary>
	  public virtual Color GetColorAttributeValue(string key, Color defaultColor)
	  {
		object v = GetAttributeObject(key, defaultColor);
		if (v == null)
		{
		  return defaultColor;
		}
		else if (v is Color)
		{
		  return (Color) v;
		}
		else if (v is RallaLix.Awt.Color)
		{
		  RallaLix.Awt.Color javaColor = (RallaLix.Awt.Color) v;
		  return new Color(javaColor.GetRed(), javaColor.GetGreen(), javaColor.GetBlue(), javaColor.GetAlpha());
		}
		else if ((object) CSSName.TRANSPARENT == v)
		{
		  return new Color(0, 0, 0, 0);
		}
		return defaultColor;
	  }

	  /// <summary>
	  /// Reads the own map first. When the value is missing, the color comes from the parent only
	  /// if this style and the parent's style are both inline, repeating up a run of inline
	  /// ancestors. Unlike the other color getters, an explicit none returns null, so callers can
	  /// tell no color from the default.
	  /// </summary>
	  public virtual Color GetOwnColorAttributeValue(string key, Color defaultColor)
	  {
		object v = Get(key);
		if (v == null)
		{
		  AbstractElement tmp = owner;
		  if (owner != null && owner.GetParent() != null && IsInline() && owner.GetParent().Style().IsInline())
		  {
			owner = tmp;
			v = owner.GetParent().Style().GetOwnColorAttributeValue(key, defaultColor);
			owner = tmp;
			// The parent's result is already a Color or null: null becomes defaultColor, and a
			// Color passes through the type checks below.
			if (v == null)
			{
			  return defaultColor;
			}
		  }
		  else
		  {
			owner = tmp;
			return defaultColor;
		  }
		}
		if (v is Color)
		{
		  return (Color) v;
		}
		else if (v is RallaLix.Awt.Color)
		{
		  RallaLix.Awt.Color javaColor = (RallaLix.Awt.Color) v;
		  return new Color(javaColor.GetRed(), javaColor.GetGreen(), javaColor.GetBlue(), javaColor.GetAlpha());
		}
		else if ((object) CSSName.TRANSPARENT == v)
		{
		  return new Color(0, 0, 0, 0);
		}
		else if ((object) CSSName.NONE == v)
		{
		  return null;
		}
		return defaultColor;
	  }

	  /// <summary>
	  /// Returns values as a string array. A single string, CSSName or quoted string becomes a
	  /// one-element array, and a stored array is returned as the same instance, so writing into it
	  /// changes the style. Other value types give null without climbing.
	  /// </summary>
	  public virtual string[] GetAttributeValues(string key)
	  {
		object v = Get(key);
		bool isInherited = v != null && v == (object) CSSName.INHERIT;
		if (v != null && !isInherited)
		{
		  if (v is string)
		  {
			return new string[]
			{
				(string) v
			};
		  }
		  else if (v is CSSName || v is CSSQuotedString)
		  {
			return new string[]
			{
				v.ToString()
			};
		  }
		  else if (v is string[])
		  {
			return (string[]) v;
		  }
		  return null;
		}
		// A missing or INHERIT value climbs to the parent's style when the key inherits by default
		// or was explicitly INHERIT; each level repeats the check against its own value.
		if (owner == null || owner.GetParent() == null || (!IsInherited(key) && !isInherited))
		{
		  return null;
		}
		return owner.GetParent().Style().GetAttributeValues(key);
	  }

	  /// <summary>
	  /// Only absolute lengths are converted. Relative, percent and calculated lengths, like
	  /// unknown types, return defaultValue, and UNDEFINED is caught by identity before the type
	  /// tests.
	  /// </summary>
	  public virtual int GetIntAttributeValue(string key, int defaultValue)
	  {
		object v = GetAttributeObject(key);
		if (v == null || v == (object) Length.UNDEFINED)
		{
		  return defaultValue;
		}
		if (v is int?)
		{
		  return ((int?) v).Value;
		}
		else if (v is Length)
		{
		  Length length = (Length) v;
		  if (!length.IsRelative() && !length.IsPercentOrCalculated())
		  {
			return Length.ComputeIntValue(length, 1f, (Element) owner);
		  }
		}
		return defaultValue;
	  }

	  /// <summary>
	  /// Accepts boxed int, float and double values, CSSLength, and any non-relative Length, which
	  /// is computed with a factor of 1 against the owner; everything else gives defaultValue.
	  /// </summary>
	  public virtual float GetFloatAttributeValue(string key, float defaultValue)
	  {
		object v = GetAttributeObject(key);
		if (v == null || v == (object) Length.UNDEFINED)
		{
		  return defaultValue;
		}
		if (v is int?)
		{
		  return ((int?) v).Value;
		}
		else if (v is float?)
		{
		  return ((float?) v).Value;
		}
		else if (v is double?)
		{
		  return (float)((double?) v).Value;
		}
		else if (v is CSSLength)
		{
		  return (float) ((CSSLength) v).GetValue();
		}
		else if (v is Length)
		{
		  Length length = (Length) v;
		  if (!length.IsRelative())
		  {
			return length.ComputeValue(1f, (Element) owner);
		  }
		}
		return defaultValue;
	  }

	  // Callers also name keys by their CSSName; these forms look them up by its text.

	  public virtual object GetAttributeObject(CSSName key)
	  {
		return GetAttributeObject(key.ToString());
	  }

	  public virtual object GetAttributeObject(CSSName key, object defValue)
	  {
		return GetAttributeObject(key.ToString(), defValue);
	  }

	  public virtual CSSValue GetAttribute(CSSName key)
	  {
		return GetAttribute(key.ToString());
	  }

	  public virtual CSSName GetOwnAttribute(CSSName key)
	  {
		return GetOwnAttribute(key.ToString());
	  }

	  public virtual string GetOwnAttributeValue(CSSName key, string defaultValue)
	  {
		return GetOwnAttributeValue(key.ToString(), defaultValue);
	  }

	  public virtual string GetAttributeValue(CSSName key, string defaultValue)
	  {
		return GetAttributeValue(key.ToString(), defaultValue);
	  }

	  public virtual string[] GetAttributeValues(CSSName key)
	  {
		return GetAttributeValues(key.ToString());
	  }

	  public virtual Length GetLengthAttributeValue(CSSName key)
	  {
		return GetLengthAttributeValue(key.ToString());
	  }

	  public virtual Color GetColorAttributeValue(CSSName key, Color defaultColor)
	  {
		return GetColorAttributeValue(key.ToString(), defaultColor);
	  }

	  public virtual Color GetColorAttributeValue(CSSName key, Color defaultColor, bool askParent)
	  {
		return GetColorAttributeValue(key.ToString(), defaultColor, askParent);
	  }

	  public virtual Color GetOwnColorAttributeValue(CSSName key, Color defaultColor)
	  {
		return GetOwnColorAttributeValue(key.ToString(), defaultColor);
	  }

	  public virtual int GetIntAttributeValue(CSSName key, int defaultValue)
	  {
		return GetIntAttributeValue(key.ToString(), defaultValue);
	  }

	  public virtual float GetFloatAttributeValue(CSSName key, float defaultValue)
	  {
		return GetFloatAttributeValue(key.ToString(), defaultValue);
	  }

	  public virtual void Set(CSSName key, Length value)
	  {
		Set(key.ToString(), value);
	  }

	  public virtual void Unset(CSSName key)
	  {
		Unset(key.ToString());
	  }

	  /// <summary>
	  /// A missing or INHERIT value takes the parent element's text alignment; the root, an element
	  /// that is its own parent and any table element stop with Unset. Keywords map by identity,
	  /// middle is treated as center, and any unrecognised value also gives Unset.
	  /// </summary>
	  public virtual TextAlign? TextAlign_()
	  {
		object v = Get(PropKeys.TEXT_ALIGN_KEY);
		if (v == null || v == (object) CSSName.INHERIT)
		{
		  if (owner == null || owner.GetParent() == null || owner == owner.GetParent() || owner is TableElement)
		  {
			return RallaLix.Engine.Html.Doc.Style.TextAlign.Unset;
		  }
		  AbstractElement prev = owner;
		  // The parent element's TextAlign result is cast back to this nullable enum.
		  v = owner.GetParent().TextAlign();
		  owner = prev;
		  return (TextAlign?) v;
		}
		else if ((object) CSSName.UNSET == v)
		{
		  return RallaLix.Engine.Html.Doc.Style.TextAlign.Unset;
		}
		else if ((object) CSSName.START == v)
		{
		  return RallaLix.Engine.Html.Doc.Style.TextAlign.Start;
		}
		else if ((object) CSSName.END == v)
		{
		  return RallaLix.Engine.Html.Doc.Style.TextAlign.End;
		}
		else if ((object) CSSName.LEFT == v)
		{
		  return RallaLix.Engine.Html.Doc.Style.TextAlign.Left;
		}
		else if ((object) CSSName.RIGHT == v)
		{
		  return RallaLix.Engine.Html.Doc.Style.TextAlign.Right;
		}
		else if ((object) CSSName.CENTER == v)
		{
		  return RallaLix.Engine.Html.Doc.Style.TextAlign.Center;
		}
		else if ((object) CSSName.MIDDLE == v)
		{
		  return RallaLix.Engine.Html.Doc.Style.TextAlign.Center;
		}
		else if ((object) CSSName.JUSTIFY == v)
		{
		  return RallaLix.Engine.Html.Doc.Style.TextAlign.Justify;
		}
		else if ((object) CSSName.MATCH_PARENT == v)
		{
		  return RallaLix.Engine.Html.Doc.Style.TextAlign.MatchParent;
		}
		return RallaLix.Engine.Html.Doc.Style.TextAlign.Unset;
	  }

	  /// <summary>
	  /// Same inheritance walk as TextAlign_, but it ends in Normal. nowrap is matched by its text
	  /// against NOWRAP_KEY, the other keywords by identity, and unknown values give Normal.
	  /// </summary>
	  public virtual WhiteSpace? WhiteSpace_()
	  {
		object v = Get(PropKeys.WHITE_SPACE_KEY);
		if (v == null || v == (object) CSSName.INHERIT)
		{
		  if (owner == null || owner.GetParent() == null || owner == owner.GetParent() || owner is TableElement)
		  {
			return RallaLix.Engine.Html.Doc.Style.WhiteSpace.Normal;
		  }
		  AbstractElement prev = owner;
		  v = owner.GetParent().WhiteSpace();
		  owner = prev;
		  return (WhiteSpace?) v;
		}
		string valueStr = v.ToString();
		if ((object) CSSName.PRE == v)
		{
		  return RallaLix.Engine.Html.Doc.Style.WhiteSpace.Pre;
		}
		else if (JString.Equals(PropKeys.NOWRAP_KEY, valueStr))
		{
		  return RallaLix.Engine.Html.Doc.Style.WhiteSpace.Nowrap;
		}
		else if ((object) CSSName.PRE_WRAP == v)
		{
		  return RallaLix.Engine.Html.Doc.Style.WhiteSpace.PreWrap;
		}
		else if ((object) CSSName.PRE_LINE == v)
		{
		  return RallaLix.Engine.Html.Doc.Style.WhiteSpace.PreLine;
		}
		else if ((object) CSSName.BREAK_SPACES == v)
		{
		  return RallaLix.Engine.Html.Doc.Style.WhiteSpace.BreakSpaces;
		}
		return RallaLix.Engine.Html.Doc.Style.WhiteSpace.Normal;
	  }

	  /// <summary>
	  /// Unlike the other enum getters, a missing float does not inherit: it gives None, and only
	  /// an explicit INHERIT consults the parent element's float.
	  /// </summary>
	  public virtual Floating? GetFloat()
	  {
		object valueObj = Get(PropKeys.FLOAT_KEY);
		bool floatInherited = valueObj != null && valueObj == (object) CSSName.INHERIT;
		if (valueObj == null || floatInherited)
		{
		  if (owner == null || owner.GetParent() == null || !floatInherited || owner == owner.GetParent() || owner is TableElement)
		  {
			return RallaLix.Engine.Html.Doc.Style.Floating.None;
		  }
		  AbstractElement prev = owner;
		  valueObj = owner.GetParent().GetFloat();
		  owner = prev;
		  return (Floating?) valueObj;
		}
		if ((object) CSSName.NONE == valueObj)
		{
		  return RallaLix.Engine.Html.Doc.Style.Floating.None;
		}
		else if ((object) CSSName.LEFT == valueObj)
		{
		  return RallaLix.Engine.Html.Doc.Style.Floating.Left;
		}
		else if ((object) CSSName.RIGHT == valueObj)
		{
		  return RallaLix.Engine.Html.Doc.Style.Floating.Right;
		}
		else if ((object) CSSName.INLINE_START == valueObj)
		{
		  return RallaLix.Engine.Html.Doc.Style.Floating.InlineStart;
		}
		else if ((object) CSSName.INLINE_END == valueObj)
		{
		  return RallaLix.Engine.Html.Doc.Style.Floating.InlineEnd;
		}
		return RallaLix.Engine.Html.Doc.Style.Floating.None;
	  }

	  /// <summary>
	  /// Reads the float through the owner element rather than through this style's GetFloat, so it
	  /// needs a non-null owner; any side, including the logical ones, counts as floating.
	  /// </summary>
	  public virtual bool IsFloat()
	  {
		switch (owner.GetFloat())
		{
		case RallaLix.Engine.Html.Doc.Style.Floating.Left:
		case RallaLix.Engine.Html.Doc.Style.Floating.Right:
		case RallaLix.Engine.Html.Doc.Style.Floating.InlineStart:
		case RallaLix.Engine.Html.Doc.Style.Floating.InlineEnd:
		  return true;
		}
		return false;
	  }

	  /// <summary>
	  /// Returns a bit mask: 1 for underline, 2 for line-through, 4 for overline. Own keywords are
	  /// ORed onto a starting value, which comes from the parent only when the shorthand is missing
	  /// and at least one longhand is missing or INHERIT. For example, a parent mask of 1 and an
	  /// own overline longhand, with the other longhands missing, give 5.
	  /// </summary>
	  public virtual int GetTextDecorationType()
	  {
		int decoration = 0;
		object vdecoration = Get(PropKeys.TEXT_DECORATION_KEY);
		object vunderline = Get(PropKeys.TEXT_DECORATION_UNDERLINE_KEY);
		object vlinethrough = Get(PropKeys.TEXT_DECORATION_LINE_THROUGH_KEY);
		object voverline = Get(PropKeys.TEXT_DECORATION_OVERLINE_KEY);
		if (vdecoration == null)
		{
		  if (vunderline == null || vunderline == (object) CSSName.INHERIT || vlinethrough == null || vlinethrough == (object) CSSName.INHERIT || voverline == null || voverline == (object) CSSName.INHERIT)
		  {
			// The root, a self-parent and table elements start from 0 instead.
			if (owner != null && owner.GetParent() != null && owner != owner.GetParent() && !(owner is TableElement))
			{
			  AbstractElement prev = owner;
			  decoration = owner.GetParent().GetTextDecorationType();
			  owner = prev;
			}
		  }
		}
		if ((object) CSSName.UNDERLINE == vunderline || (object) CSSName.UNDERLINE == vdecoration)
		{
		  decoration |= 1;
		}
		if ((object) CSSName.LINE_THROUGH == vlinethrough || (object) CSSName.LINE_THROUGH == vdecoration)
		{
		  decoration |= 2;
		}
		if ((object) CSSName.OVERLINE == voverline || (object) CSSName.OVERLINE == vdecoration)
		{
		  decoration |= 4;
		}
		return decoration;
	  }

	  /// <summary>
	  /// Own writing mode only, without inheritance; the text is matched case-insensitively against
	  /// vertical-lr, vertical-rl and the literal tb-rl.
	  /// </summary>
	  public virtual bool IsTBRL()
	  {
		object v = Get(PropKeys.WRITING_MODE_KEY);
		string str = null;
		if (v != null)
		{
		  str = v.ToString();
		}
		if (JString.EqualsIgnoreCase(CSSName.VERTICAL_LR.ToString(), str) || JString.EqualsIgnoreCase(CSSName.VERTICAL_RL.ToString(), str) || JString.EqualsIgnoreCase("tb-rl", str))
		{
		  return true;
		}
		return false;
	  }

	  /// <summary>
	  /// On a missing or INHERIT value, climbs through the parent element's GetTextTransform,
	  /// stopping with null at the root, at a self-parent or at a table element; the result is the
	  /// value's text.
	  /// </summary>
	  public virtual string TextTransform()
	  {
		object v = Get(PropKeys.TEXT_TRANSFORM_KEY);
		if (v == null || v == (object) CSSName.INHERIT)
		{
		  if (owner == null || owner.GetParent() == null || owner == owner.GetParent() || owner is TableElement)
		  {
			return null;
		  }
		  AbstractElement prev = owner;
		  v = owner.GetParent().GetTextTransform();
		  owner = prev;
		}
		if (v != null)
		{
		  return v.ToString();
		}
		return null;
	  }

	  /// <summary>
	  /// An explicit UNSET returns null and stops inheritance; a missing or INHERIT value climbs
	  /// through the parent element's WordBreak, with the same stopping points as TextTransform.
	  /// </summary>
	  public virtual string WordBreak()
	  {
		object v = Get(CssConstants.WORD_BREAK);
		if( v == (object) CSSName.UNSET ){
			return null;
		}
		if (v == null || v == (object) CSSName.INHERIT)
		{
		  if (owner == null || owner.GetParent() == null || owner == owner.GetParent() || owner is TableElement)
		  {
			return null;
		  }
		  AbstractElement prev = owner;
		  v = owner.GetParent().WordBreak();
		  owner = prev;
		}
		if (v != null)
		{
		  return v.ToString();
		}
		return null;
	  }

	  /// <summary>
	  /// Same rule as WordBreak, applied to overflow-wrap.
	  /// </summary>
	  public virtual string OverflowWrap()
	  {
		object v = Get(CssConstants.OVERFLOW_WRAP);
		if (v == (object) CSSName.UNSET)
		{
		  return null;
		}
		if (v == null || v == (object) CSSName.INHERIT)
		{
		  if (owner == null || owner.GetParent() == null || owner == owner.GetParent() || owner is TableElement)
		  {
			return null;
		  }
		  AbstractElement prev = owner;
		  v = owner.GetParent().OverflowWrap();
		  owner = prev;
		}
		if (v != null)
		{
		  return v.ToString();
		}
		return null;
	  }

	  /// <summary>
	  /// Same rule as WordBreak, applied to word-wrap.
	  /// </summary>
	  public virtual string WordWrap()
	  {
		object v = Get(CssConstants.WORD_WRAP);
		if (v == (object) CSSName.UNSET)
		{
		  return null;
		}
		if (v == null || v == (object) CSSName.INHERIT)
		{
		  if (owner == null || owner.GetParent() == null || owner == owner.GetParent() || owner is TableElement)
		  {
			return null;
		  }
		  AbstractElement prev = owner;
		  v = owner.GetParent().WordWrap();
		  owner = prev;
		}
		if (v != null)
		{
		  return v.ToString();
		}
		return null;
	  }

	  /// <summary>
	  /// Returns the line height as a number. The base size is the owner's font size, or
	  /// DEFAULT_FONT_SIZE without an owner. An undefined value uses the font's max ascent plus max
	  /// descent when metrics exist, and otherwise 1.2 times the size. normal also gives 1.2 times
	  /// the size, so a size of 16 gives 19.2. Percent and relative values multiply their Value by
	  /// the size, so a relative 1.5 at 16 gives 24. Physical lengths are computed against the
	  /// owner, and others return their raw Value.
	  /// </summary>
	  public virtual float GetLineHeight()
	  {
		float currentFontSize = owner != null ? owner.GetFontSize() : DEFAULT_FONT_SIZE;
		float defFontSize = currentFontSize * 1.2f;
		Length lh = GetLengthAttributeValue(PropKeys.LINE_HEIGHT_KEY);
		if (lh == null || lh == Length.UNDEFINED)
		{
		  if (owner == null)
		  {
			return defFontSize;
		  }
		  AbstractElement prev = owner;
		  CachedFontMetrics fm = owner.GetFontMetrics();
		  owner = prev;
		  if (fm == null || fm.GetFm() == null)
		  {
			return defFontSize;
		  }
		  int ascent = fm.GetFm().GetMaxAscent();
		  int descent = fm.GetFm().GetMaxDescent();
		  return ascent + descent;
		}
		if (lh == Length.NORMAL)
		{
		  return 1.2f * currentFontSize;
		}
		if (lh.IsPercent())
		{
		  return lh.Value() * currentFontSize;
		}
		if (lh.IsRelative())
		{
		  return lh.Value() * currentFontSize;
		}
		if (lh.IsPhysical())
		{
		  return lh.ComputeValue(1f, (Element) owner);
		}
		return lh.Value();
	  }

	  /// <summary>
	  /// Returns the line height as a Length and needs a non-null owner. Boxed ints become fixed
	  /// lengths, and the normal, max-content and fill-available-inline names become Length
	  /// constants before the inheritance test. A missing, INHERIT or UNDEFINED value then climbs
	  /// through the parent element, with NORMAL at the root or at a self-parent.
	  /// </summary>
	  public virtual Length GetLineHeightObj()
	  {
		object lineHeightValue = Get(PropKeys.LINE_HEIGHT_KEY);
		if (lineHeightValue is int?)
		{
		  lineHeightValue = owner.GetLengthFactory().Instance(Length.Type.Fixed, ((int?) lineHeightValue).Value);
		}
		if (lineHeightValue is CSSName)
		{
		  if (CSSName.NORMAL == (CSSName) lineHeightValue)
		  {
			lineHeightValue = Length.NORMAL;
		  }
		  if (CSSName.MAX_CONTENT == (CSSName) lineHeightValue)
		  {
			lineHeightValue = Length.MAX_CONTENT;
		  }
		  if (CSSName.FILL_AVAILABLE_INLINE == (CSSName) lineHeightValue)
		  {
			lineHeightValue = Length.FILL_AVAILABLE_INLINE;
		  }
		}
		if (lineHeightValue == null || lineHeightValue == (object) CSSName.INHERIT || lineHeightValue == (object) Length.UNDEFINED)
		{
		  if (owner.GetParent() == null || owner == owner.GetParent())
		  {
			return Length.NORMAL;
		  }
		  AbstractElement prev = owner;
		  lineHeightValue = owner.GetParent().GetLineHeightObj();
		  owner = prev;
		}
		// Any other CSSName left after the climb becomes NORMAL, and null, functions and any
		// non-Length become UNDEFINED, so only a Length reaches the cast below.
		if (lineHeightValue is CSSName)
		{
		  lineHeightValue = Length.NORMAL;
		}
		if (lineHeightValue == null)
		{
		  lineHeightValue = Length.UNDEFINED;
		}
		if (lineHeightValue is CSSFunction || !(lineHeightValue is Length))
		{
		  lineHeightValue = Length.UNDEFINED;
		}
		return (Length) lineHeightValue;
	  }

	  /// <summary>
	  /// The parent's size is always resolved first, recursively up to the root, even when this
	  /// element sets its own size. A missing own size returns the parent's. Percent and relative
	  /// sizes multiply their Value by the parent's size, root-relative ones by the owner's rem
	  /// base; physical ones are computed, and others give their raw Value. For example, a parent
	  /// at 16 and a relative 1.5 give 24, and a style without owner or own size gives 16.
	  /// </summary>
	  public virtual float GetFontSize()
	  {
		float fontSize = DEFAULT_FONT_SIZE;
		AbstractElement prev = owner;
		float parentFontSize = owner == null || owner.GetParent() == null ? fontSize : owner.GetParent().GetFontSize();
		owner = prev;
		Length fs = GetOwnLengthAttributeValue(PropKeys.FONT_SIZE_KEY);
		if (fs == null)
		{
		  return parentFontSize;
		}
		if (fs.IsPercent() || fs.IsRelative())
		{
		  fontSize = fs.Value() * parentFontSize;
		}
		else if (fs.IsRootRelative())
		{
		  fontSize = fs.Value() * owner.GetRemBase();
		}
		else if (fs.IsRelative())
		{
		  fontSize = fs.Value() * parentFontSize;
		}
		else if (fs.IsPhysical())
		{
		  fontSize = fs.ComputeValue(1f, (Element) owner);
		}
		else
		{
		  fontSize = fs.Value();
		}
		return fontSize;
	  }

	  /// <summary>
	  /// Maps the resolved border-style text, case-insensitively, to a code: solid 1, dashed 2,
	  /// dotted -1, and anything else or missing 0.
	  /// </summary>
	  protected internal virtual int GetLineStyle(string attrId)
	  {
		string v = GetAttributeValue(attrId, null);
		if (v != null)
		{
		  if (JString.EqualsIgnoreCase(PropKeys.BDSOLID, v))
		  {
			return 1;
		  }
		  else if (JString.EqualsIgnoreCase(PropKeys.BDDASHED, v))
		  {
			return 2;
		  }
		  else if (JString.EqualsIgnoreCase(PropKeys.BDDOTTED, v))
		  {
			return -1;
		  }
		}
		return 0;
	  }

	  /// <summary>
	  /// Absolute, fixed and sticky all count; they are compared by identity after inheritance
	  /// through GetAttribute.
	  /// </summary>
	  public virtual bool IsAbsPositioned()
	  {
		CSSValue valueObj = GetAttribute(PropKeys.POSITION_KEY);
		if ((object) valueObj == (object) CSSName.ABSOLUTE || (object) valueObj == (object) CSSName.FIXED || (object) valueObj == (object) CSSName.STICKY)
		{
		  return true;
		}
		return false;
	  }

	  /// <summary>
	  /// A document that reports no right-to-left content answers false at once, without reading
	  /// the style; with no owner or document this check is skipped. Otherwise a missing or INHERIT
	  /// direction climbs through the parent element, and rtl matches either as the CSSName or as a
	  /// string equal to RTLVALUE.
	  /// </summary>
	  public virtual bool IsRTL()
	  {
		if (owner != null && owner.GetDocument() != null && !owner.GetDocument().HasRTL())
		{
		  return false;
		}
		object direction = Get(PropKeys.DIRECTION_KEY);
		if (direction == null || direction == (object) CSSName.INHERIT)
		{
		  if (owner == null || owner.GetParent() == null || owner == owner.GetParent())
		  {
			return false;
		  }
		  AbstractElement prev = owner;
		  bool parentsIsRTL = owner.GetParent().IsRTL();
		  owner = prev;
		  return parentsIsRTL;
		}
		else if ((object) CSSName.RTL == direction)
		{
		  return true;
		}
		else if (direction is string && JString.Equals(PropKeys.RTLVALUE, direction))
		{
		  return true;
		}
		return false;
	  }

	  /// <summary>
	  /// Only relative counts; the value is resolved with inheritance through GetAttribute.
	  /// </summary>
	  public virtual bool IsRelPositioned()
	  {
		if ((object) CSSName.RELATIVE == (object) this.GetAttribute(PropKeys.POSITION_KEY))
		{
		  return true;
		}
		return false;
	  }

	  /// <summary>
	  /// Returns the resolved align value, with stored text converted to a name.
	  /// </summary>
	  public virtual CSSValue Align()
	  {
		return GetAttribute(PropKeys.ALIGN_KEY);
	  }

	  /// <summary>
	  /// Compares the resolved text-align by identity, so only the center keyword counts here,
	  /// while TextAlign_ also maps middle to center.
	  /// </summary>
	  public virtual bool IsCenterAligned()
	  {
		return (object) CSSName.CENTER == (object) this.GetAttribute(PropKeys.TEXT_ALIGN_KEY);
	  }

	  public virtual bool IsRightAligned()
	  {
		return (object) CSSName.RIGHT == (object) this.GetAttribute(PropKeys.TEXT_ALIGN_KEY);
	  }

	  /// <summary>
	  /// Plain negation of IsRTL, so a document with no right-to-left content is always left to
	  /// right.
	  /// </summary>
	  public virtual bool IsLeftToRightDirection()
	  {
		return !IsRTL();
	  }

	  /// <summary>
	  /// Own display only. A CSSName returns as is and a string becomes a name. A non-empty value
	  /// list is reduced by substring tests on its text, so any keyword containing the inline,
	  /// block or flex text counts. Other types and empty lists give null.
	  /// </summary>
	  public virtual CSSName GetDisplayType()
	  {
		object valueObj = Get(PropKeys.DISPLAY_KEY);
		if (valueObj == null)
		{
		  return null;
		}
		CSSName dsply = null;
		if (valueObj is CSSName)
		{
		  dsply = (CSSName) valueObj;
		}
		else if (valueObj is string)
		{
		  dsply = CSSName.GetCSSName((string) valueObj);
		}
		else if (valueObj is CSSValueList && ((CSSValueList) valueObj).Length() > 0)
		{
		  string valueStr = valueObj.ToString();
		  bool hasInline = JString.Contains(valueStr, PropKeys.INLINE);
		  bool hasBlock = JString.Contains(valueStr, PropKeys.BLOCK_);
		  bool hasFlex = JString.Contains(valueStr, PropKeys.FLEXVALUE);
		  // When the inline outer keyword is present, flex wins over block and block over inline;
		  // without it, the same precedence picks flex, block or inline, and a list matching none
		  // gives null.
		  if (JString.Contains(valueStr, PropKeys.INLINE_OUTER_DISPLAY))
		  {
			if (hasFlex)
			{
			  dsply = CSSName.GetCSSName(PropKeys.INLINE_FLEX);
			}
			else if (hasBlock)
			{
			  dsply = CSSName.GetCSSName(PropKeys.BLOCK_INLINE);
			}
			else if (hasInline)
			{
			  dsply = CSSName.GetCSSName(PropKeys.INLINE_BLOCK);
			}
			else
			{
			  dsply = null;
			}
		  }
		  else if (hasFlex)
		  {
			dsply = CSSName.GetCSSName(PropKeys.FLEXVALUE);
		  }
		  else if (hasBlock)
		  {
			dsply = CSSName.GetCSSName(PropKeys.BLOCK_);
		  }
		  else if (hasInline)
		  {
			dsply = CSSName.GetCSSName(PropKeys.INLINE);
		  }
		  else
		  {
			dsply = null;
		  }
		}
		return dsply;
	  }

	  /// <summary>
	  /// A missing display counts as inline, as do inline, inline-block, inline-table and
	  /// inline-flex; all comparisons are by identity.
	  /// </summary>
	  public virtual bool IsInline()
	  {
		CSSName display = GetDisplayType();
		if (display == null || display == CSSName.INLINE_BLOCK || display == CSSName.INLINE_TABLE || display == CSSName.INLINE_FLEX || display == CSSName.INLINE)
		{
		  return true;
		}
		return false;
	  }

	  /// <summary>
	  /// FlexDirection always returns a value, so reading Value never meets an empty nullable.
	  /// </summary>
	  public virtual bool IsReverseFlexDirection()
	  {
		return this.FlexDirection().Value == EFlexDirection.FlowRowReverse || this.FlexDirection().Value == EFlexDirection.FlowColumnReverse;
	  }

	  /// <summary>
	  /// Height and width return UNDEFINED rather than null when unset.
	  /// </summary>
	  public virtual Length Height()
	  {
		return GetLengthAttributeValue(PropKeys.HEIGHT_KEY);
	  }

	  public virtual Length Width()
	  {
		return GetLengthAttributeValue(PropKeys.WIDTH_KEY);
	  }

	  /// <summary>
	  /// DefaultAlignSelf always gives auto, so this always returns the parent style's align-items
	  /// with normal replaced by normalValueBehaviour; neither the style argument nor this
	  /// element's own align-self is read. It needs an owner with a parent.
	  /// </summary>
	  public virtual ItemPosition? ResolvedAlignSelf(Style style, ItemPosition? normalValueBehaviour)
	  {
		ItemPosition? align = this.DefaultAlignSelf();
		if (align == ItemPosition.ItemPositionAuto)
		{
		  return owner.GetParent().Style().ResolveAlignment(normalValueBehaviour);
		}
		return this.ResolveAlignment(AlignSelf(), normalValueBehaviour);
	  }

	  /// <summary>
	  /// Normal is replaced by the given fallback; every other position passes through unchanged.
	  /// </summary>
	  private ItemPosition? ResolveAlignment(ItemPosition? ofGivenStyle, ItemPosition? normal)
	  {
		if (ofGivenStyle == ItemPosition.ItemPositionNormal)
		{
		  return normal;
		}
		return ofGivenStyle;
	  }

	  private ItemPosition? ResolveAlignment(ItemPosition? normal)
	  {
		return this.ResolveAlignment(AlignItems(), normal);
	  }

	  /// <summary>
	  /// Lowercases with the root locale before matching, so keyword case never matters; a missing
	  /// align-self defaults to auto.
	  /// </summary>
	  public virtual ItemPosition? AlignSelf()
	  {
		string align = JString.ToLowerCase(GetAttributeValue(PropKeys.ALIGN_SELF_KEY, PropKeys.ALIGN_AUTO), Locale.ROOT);
		return resolvePosition(align);
	  }

	  /// <summary>
	  /// A missing align-items, like a missing align-content below, defaults to normal.
	  /// </summary>
	  public virtual ItemPosition? AlignItems()
	  {
		string align = JString.ToLowerCase(GetAttributeValue(PropKeys.ALIGN_ITEMS_KEY, PropKeys.ALIGN_NORMAL), Locale.ROOT);
		return resolvePosition(align);
	  }

	  public virtual ItemPosition? AlignContent()
	  {
		string align = JString.ToLowerCase(GetAttributeValue(PropKeys.ALIGN_CONTENT_KEY, PropKeys.ALIGN_NORMAL), Locale.ROOT);
		return resolvePosition(align);
	  }

	  /// <summary>
	  /// Any non-auto flex-basis answers true, whether or not it is a percentage. Otherwise a
	  /// non-auto width decides by whether it is a percentage, and only an auto width falls through
	  /// to the min-width test.
	  /// </summary>
	  public virtual bool HasPercentualWidthOrFlexBasis()
	  {
		Length flexBasis = FlexBasis();
		if (!flexBasis.IsAuto())
		{
		  return true;
		}
		Length width = GetLengthAttributeValue(PropKeys.WIDTH_KEY);

		if (!width.IsAuto())
		{
		  return width.IsPercent();
		}
		width = GetLengthAttributeValue(PropKeys.MIN_WIDTH_KEY);
		return !width.IsAuto() && width.IsPercent();
	  }

	  /// <summary>
	  /// Matches exact text against the PropKeys alignment keywords in order. Both the baseline
	  /// keyword and ALIGN_ITEM_BASELINE give Baseline, and unknown text falls back to auto.
	  /// </summary>
	  private ItemPosition? resolvePosition(string position)
	  {
		if (JString.Equals(PropKeys.ALIGN_AUTO, position))
		{
		  return ItemPosition.ItemPositionAuto;
		}
		if (JString.Equals(PropKeys.ALIGN_NORMAL, position))
		{
		  return ItemPosition.ItemPositionNormal;
		}
		if (JString.Equals(PropKeys.ALIGN_STRETCH, position))
		{
		  return ItemPosition.ItemPositionStretch;
		}
		if (JString.Equals(PropKeys.ALIGN_BASELINE, position))
		{
		  return ItemPosition.ItemPositionBaseline;
		}
		if (JString.Equals(PropKeys.ALIGN_LAST_BASELINE, position))
		{
		  return ItemPosition.ItemPositionLastBaseline;
		}
		if (JString.Equals(PropKeys.ALIGN_CENTER, position))
		{
		  return ItemPosition.ItemPositionCenter;
		}
		if (JString.Equals(PropKeys.ALIGN_START, position))
		{
		  return ItemPosition.ItemPositionStart;
		}
		if (JString.Equals(PropKeys.ALIGN_END, position))
		{
		  return ItemPosition.ItemPositionEnd;
		}
		if (JString.Equals(PropKeys.ALIGN_SELF_START, position))
		{
		  return ItemPosition.ItemPositionSelfStart;
		}
		if (JString.Equals(PropKeys.ALIGN_SELF_END, position))
		{
		  return ItemPosition.ItemPositionSelfEnd;
		}
		if (JString.Equals(PropKeys.ALIGN_FLEX_START, position))
		{
		  return ItemPosition.ItemPositionFlexStart;
		}
		if (JString.Equals(PropKeys.ALIGN_FLEX_END, position))
		{
		  return ItemPosition.ItemPositionFlexEnd;
		}
		if (JString.Equals(PropKeys.ALIGN_LEFT, position))
		{
		  return ItemPosition.ItemPositionLeft;
		}
		if (JString.Equals(PropKeys.ALIGN_RIGHT, position))
		{
		  return ItemPosition.ItemPositionRight;
		}
		if (JString.Equals(PropKeys.ALIGN_SPACE_AROUND, position))
		{
		  return ItemPosition.ItemPositionSpaceAround;
		}
		if (JString.Equals(PropKeys.ALIGN_SPACE_BETWEEN, position))
		{
		  return ItemPosition.ItemPositionSpaceBetween;
		}
		if (JString.Equals(PropKeys.ALIGN_SPACE_EVENLY, position))
		{
		  return ItemPosition.ItemPositionSpaceEvenly;
		}
		if (JString.Equals(PropKeys.ALIGN_ITEM_BASELINE, position))
		{
		  return ItemPosition.ItemPositionBaseline;
		}
		return ItemPosition.ItemPositionAuto;
	  }

	  private ItemPosition? DefaultAlignSelf()
	  {
		return ItemPosition.ItemPositionAuto;
	  }

	  public virtual Length MaxWidth()
	  {
		return GetLengthAttributeValue(PropKeys.MAX_WIDTH_KEY);
	  }

	  public virtual Length MaxHeight()
	  {
		return GetLengthAttributeValue(PropKeys.MAX_HEIGHT_KEY);
	  }

	  public virtual Length MinHeight()
	  {
		return GetLengthAttributeValue(PropKeys.MIN_HEIGHT_KEY);
	  }

	  public virtual Length MinWidth()
	  {
		return GetLengthAttributeValue(PropKeys.MIN_WIDTH_KEY);
	  }

	  public virtual Length MarginTop()
	  {
		return GetLengthAttributeValue(PropKeys.MARGIN_TOP_KEY);
	  }

	  public virtual Length MarginLeft()
	  {
		return GetLengthAttributeValue(PropKeys.MARGIN_LEFT_KEY);
	  }

	  public virtual Length MarginBottom()
	  {
		return GetLengthAttributeValue(PropKeys.MARGIN_BOTTOM_KEY);
	  }

	  public virtual Length MarginRight()
	  {
		return GetLengthAttributeValue(PropKeys.MARGIN_RIGHT_KEY);
	  }

	  /// <summary>
	  /// Maps to the physical left margin, without regard to direction or writing mode; MarginEnd
	  /// likewise reads the right margin.
	  /// </summary>
	  public virtual Length MarginStart()
	  {
		return GetLengthAttributeValue(PropKeys.MARGIN_LEFT_KEY);
	  }

	  public virtual Length MarginEnd()
	  {
		return GetLengthAttributeValue(PropKeys.MARGIN_RIGHT_KEY);
	  }

	  /// <summary>
	  /// In a vertical writing mode the logical and physical axes swap, so logical width reads
	  /// height; the other logical getters below follow the same swap.
	  /// </summary>
	  public virtual Length LogicalWidth()
	  {
		if (!this.IsHorizontalWritingMode())
		{
		  return this.Height();
		}
		return Width();
	  }

	  public virtual Length LogicalHeight()
	  {
		if (!this.IsHorizontalWritingMode())
		{
		  return this.Width();
		}
		return this.Height();
	  }

	  public virtual Length LogicalMinWidth()
	  {
		if (!this.IsHorizontalWritingMode())
		{
		  return this.MinHeight();
		}
		return MinWidth();
	  }

	  public virtual Length LogicalMaxWidth()
	  {
		if (!this.IsHorizontalWritingMode())
		{
		  return this.MaxHeight();
		}
		return MaxWidth();
	  }

	  public virtual Length LogicalMinHeight()
	  {
		if (!this.IsHorizontalWritingMode())
		{
		  return this.MinWidth();
		}
		return this.MinHeight();
	  }

	  public virtual Length LogicalMaxHeight()
	  {
		if (!this.IsHorizontalWritingMode())
		{
		  return this.MaxWidth();
		}
		return this.MaxHeight();
	  }

	  /// <summary>
	  /// Resolved with inheritance. horizontal-tb, horizontal-bt, vertical-lr and vertical-rl map
	  /// to the four enum members, and anything else, including a missing value, maps to
	  /// top-to-bottom.
	  /// </summary>
	  public virtual WritingMode? WritingMode_()
	  {
		CSSValue writingMode = GetAttribute(PropKeys.WRITING_MODE_KEY);
		if ((object) CSSName.HORIZONTAL_TB == (object) writingMode)
		{
		  return WritingMode.TopToBottomWritingMode;
		}
		else if ((object) CSSName.HORIZONTAL_BT == (object) writingMode)
		{
		  return WritingMode.BottomToTopWritingMode;
		}
		else if ((object) CSSName.VERTICAL_LR == (object) writingMode)
		{
		  return WritingMode.LeftToRightWritingMode;
		}
		else if ((object) CSSName.VERTICAL_RL == (object) writingMode)
		{
		  return WritingMode.RightToLeftWritingMode;
		}
		return WritingMode.TopToBottomWritingMode;
	  }

	  /// <summary>
	  /// Maps justify-content keywords by identity: stretch and the space values become
	  /// distribution members, and unknown or missing values give normal. The baseline members are
	  /// never produced here.
	  /// </summary>
	  public virtual ContentPosition? JustifyContentPosition()
	  {
		CSSValue value = GetAttribute(PropKeys.JUSTIFY_CONTENT_KEY);
		if ((object) CSSName.CENTER == (object) value)
		{
		  return ContentPosition.ContentPositionCenter;
		}
		if ((object) CSSName.START == (object) value)
		{
		  return ContentPosition.ContentPositionStart;
		}
		if ((object) CSSName.END == (object) value)
		{
		  return ContentPosition.ContentPositionEnd;
		}
		if ((object) CSSName.LEFT == (object) value)
		{
		  return ContentPosition.ContentPositionLeft;
		}
		if ((object) CSSName.RIGHT == (object) value)
		{
		  return ContentPosition.ContentPositionRight;
		}
		if ((object) CSSName.FLEX_START == (object) value)
		{
		  return ContentPosition.ContentPositionFlexStart;
		}
		if ((object) CSSName.FLEX_END == (object) value)
		{
		  return ContentPosition.ContentPositionFlexEnd;
		}
		if ((object) CSSName.STRETCH == (object) value)
		{
		  return ContentPosition.ContentDistributionStretch;
		}
		if ((object) CSSName.SPACE_BETWEEN == (object) value)
		{
		  return ContentPosition.ContentDistributionSpaceBetween;
		}
		if ((object) CSSName.SPACE_AROUND == (object) value)
		{
		  return ContentPosition.ContentDistributionSpaceAround;
		}
		if ((object) CSSName.SPACE_EVENLY == (object) value)
		{
		  return ContentPosition.ContentDistributionSpaceEvenly;
		}
		return ContentPosition.ContentPositionNormal;
	  }

	  public virtual Length FlexBasis()
	  {
		return this.GetLengthAttributeValue(PropKeys.FLEX_BASIS_KEY);
	  }

	  /// <summary>
	  /// Missing or unknown wrap values give no-wrap.
	  /// </summary>
	  public virtual EFlexWrap? FlexWrap()
	  {
		CSSValue property = this.GetAttribute(PropKeys.FLEX_WRAP_KEY);
		if ((object) CSSName.NOWRAP == (object) property)
		{
		  return EFlexWrap.FlexNoWrap;
		}
		else if ((object) CSSName.WRAP == (object) property)
		{
		  return EFlexWrap.FlexWrap;
		}
		else if ((object) CSSName.WRAP_REVERSE == (object) property)
		{
		  return EFlexWrap.FlexWrapReverse;
		}
		return EFlexWrap.FlexNoWrap;
	  }

	  /// <summary>
	  /// Missing or unknown directions give row.
	  /// </summary>
	  public virtual EFlexDirection? FlexDirection()
	  {
		CSSValue property = this.GetAttribute(PropKeys.FLEX_DIRECTION_KEY);
		if ((object) CSSName.ROW == (object) property)
		{
		  return EFlexDirection.FlowRow;
		}
		else if ((object) CSSName.ROW_REVERSE == (object) property)
		{
		  return EFlexDirection.FlowRowReverse;
		}
		else if ((object) CSSName.COLUMN == (object) property)
		{
		  return EFlexDirection.FlowColumn;
		}
		else if ((object) CSSName.COLUMN_REVERSE == (object) property)
		{
		  return EFlexDirection.FlowColumnReverse;
		}
		return EFlexDirection.FlowRow;
	  }

	  public virtual bool IsColumnFlexDirection()
	  {
		EFlexDirection? flexDirection = this.FlexDirection();
		return flexDirection == EFlexDirection.FlowColumn || flexDirection == EFlexDirection.FlowColumnReverse;
	  }

	  /// <summary>
	  /// Flex factors are read as lengths. flex-grow has no default and can come back UNDEFINED,
	  /// while flex-shrink falls back to 1 through the owner's factory, which then needs a non-null
	  /// owner.
	  /// </summary>
	  public virtual Length FlexGrow()
	  {
		return this.GetLengthAttributeValue(PropKeys.FLEX_GROW_KEY);
	  }

	  public virtual Length FlexShrink()
	  {
		return this.GetLengthAttributeValue(PropKeys.FLEX_SHRINK_KEY, 1);
	  }

	  /// <summary>
	  /// Both axes read the single overflow property: hidden gives OHIDDEN, and every other value,
	  /// a missing one included, gives OVISIBLE.
	  /// </summary>
	  public virtual EOverflow? OverflowX()
	  {
		string overflow = GetAttributeValue(PropKeys.OVERFLOW_KEY, PropKeys.VISIBLE);
		if (JString.Equals(PropKeys.HIDDEN, overflow))
		{
		  return EOverflow.OHIDDEN;
		}
		return EOverflow.OVISIBLE;
	  }

	  /// <summary>
	  /// Same single-property rule as OverflowX.
	  /// </summary>
	  public virtual EOverflow? OverflowY()
	  {
		string overflow = GetAttributeValue(PropKeys.OVERFLOW_KEY, PropKeys.VISIBLE);
		if (JString.Equals(PropKeys.HIDDEN, overflow))
		{
		  return EOverflow.OHIDDEN;
		}
		return EOverflow.OVISIBLE;
	  }

	  /// <summary>
	  /// Only the two vertical modes count; bottom-to-top is treated as horizontal.
	  /// </summary>
	  public virtual bool IsVerticalWritingMode(WritingMode? writingMode)
	  {
		return writingMode == WritingMode.LeftToRightWritingMode || writingMode == WritingMode.RightToLeftWritingMode;
	  }

	  public virtual bool IsHorizontalWritingMode(WritingMode? writingMode)
	  {
		return !this.IsVerticalWritingMode(writingMode);
	  }

	  public virtual bool IsHorizontalWritingMode()
	  {
		return !this.IsVerticalWritingMode(this.WritingMode_());
	  }

	  public virtual Length Left()
	  {
		return this.GetLengthAttributeValue(PropKeys.LEFT_KEY);
	  }

	  public virtual Length Right()
	  {
		return this.GetLengthAttributeValue(PropKeys.RIGHT_KEY);
	  }

	  public virtual Length Top()
	  {
		return this.GetLengthAttributeValue(PropKeys.TOP_KEY);
	  }

	  public virtual Length Bottom()
	  {
		return this.GetLengthAttributeValue(PropKeys.BOTTOM_KEY);
	  }

	  /// <summary>
	  /// Both sides must be auto here, whereas HasAutoLeftOrRightMargin below needs only one.
	  /// </summary>
	  public virtual bool HasAutoLeftAndRight()
	  {
		return this.Left().IsAuto() && this.Right().IsAuto();
	  }

	  public virtual bool HasAutoTopAndBottom()
	  {
		return this.Top().IsAuto() && this.Bottom().IsAuto();
	  }

	  public virtual bool HasAutoLeftOrRightMargin()
	  {
		return this.MarginLeft().IsAuto() || this.MarginRight().IsAuto();
	  }

	  /// <summary>
	  /// In a horizontal writing mode the inline position is static when left and right are both
	  /// auto; in a vertical one, top and bottom decide. HasStaticBlockPosition below uses the
	  /// opposite pair.
	  /// </summary>
	  public virtual bool HasStaticInlinePosition(bool horizontal)
	  {
		if (!horizontal)
		{
		  return this.HasAutoTopAndBottom();
		}
		return this.HasAutoLeftAndRight();
	  }

	  public virtual bool HasStaticBlockPosition(bool horizontalWritingMode)
	  {
		if (!horizontalWritingMode)
		{
		  return this.HasAutoLeftAndRight();
		}
		return this.HasAutoTopAndBottom();
	  }

	  /// <summary>
	  /// Returns UNDEFINED without reading the parent style; the three margin-using methods that
	  /// follow do the same.
	  /// </summary>
	  public virtual Length MarginBeforeUsing(Style parentStyle)
	  {
		return Length.UNDEFINED;
	  }

	  public virtual Length MarginAfterUsing(Style parentStyle)
	  {
		return Length.UNDEFINED;
	  }

	  public virtual Length MarginStartUsing(Style parentStyle)
	  {
		return Length.UNDEFINED;
	  }

	  public virtual Length MarginEndUsing(Style parentStyle)
	  {
		return Length.UNDEFINED;
	  }

	  /// <summary>
	  /// True as soon as any of the four physical margins is not auto.
	  /// </summary>
	  public virtual bool HasMargin()
	  {
		return !this.MarginLeft().IsAuto() || !this.MarginRight().IsAuto() || !this.MarginTop().IsAuto() || !this.MarginBottom().IsAuto();
	  }

	  public virtual CSSValue BoxSizing()
	  {
		return this.GetAttribute(PropKeys.BOX_SIZING_KEY);
	  }

	  /// <summary>
	  /// A missing or stretch value gives BSTRETCH. An INHERIT result takes the parent style's
	  /// BoxAlign and then needs an owner with a parent, and unknown values give BSTRETCH.
	  /// </summary>
	  public virtual EBoxAlignment? BoxAlign()
	  {
		CSSValue align = this.GetAttribute(CssConstants.BOX_ALIGN);
		if (align == null || (object) CSSName.STRETCH == (object) align)
		{
		  return EBoxAlignment.BSTRETCH;
		}
		if ((object) CSSName.START == (object) align)
		{
		  return EBoxAlignment.BSTART;
		}
		if ((object) CSSName.CENTER == (object) align)
		{
		  return EBoxAlignment.BCENTER;
		}
		if ((object) CSSName.END == (object) align)
		{
		  return EBoxAlignment.BEND;
		}
		if ((object) CSSName.BASELINE == (object) align)
		{
		  return EBoxAlignment.BBASELINE;
		}
		if ((object) CSSName.INHERIT == (object) align)
		{
		  AbstractElement tmp = owner;
		  EBoxAlignment? boxAlign = owner.GetParent().Style().BoxAlign();
		  owner = tmp;
		  return boxAlign;
		}
		return EBoxAlignment.BSTRETCH;
	  }

	  /// <summary>
	  /// A missing or horizontal value gives HORIZONTAL and vertical gives VERTICAL. INHERIT takes
	  /// the parent's orientation and needs an owner with a parent, while inline-axis, block-axis
	  /// and unknown values give HORIZONTAL.
	  /// </summary>
	  public virtual EBoxOrient? BoxOrient()
	  {
		CSSValue orient = this.GetAttribute(CssConstants.BOX_ORIENT);
		if (orient == null || (object) CSSName.HORIZONTAL == (object) orient)
		{
		  return EBoxOrient.HORIZONTAL;
		}
		if ((object) CSSName.VERTICAL == (object) orient)
		{
		  return EBoxOrient.VERTICAL;
		}
		if ((object) CSSName.INLINE_AXIS != (object) orient && (object) CSSName.BLOCK_AXIS != (object) orient && (object) CSSName.INHERIT == (object) orient)
		{
		  AbstractElement tmp = owner;
		  EBoxOrient? boxOrient = owner.GetParent().Style().BoxOrient();
		  owner = tmp;
		  return boxOrient;
		}
		return EBoxOrient.HORIZONTAL;
	  }

	  /// <summary>
	  /// Vertical right-to-left and horizontal bottom-to-top count as flipped.
	  /// </summary>
	  public virtual bool IsFlippedBlocksWritingMode()
	  {
		WritingMode? writingMode = this.WritingMode_();
		return writingMode.Value == WritingMode.RightToLeftWritingMode || writingMode.Value == WritingMode.BottomToTopWritingMode;
	  }

	  public enum GridAxisPosition
	  {
		GridAxisStart,
		GridAxisEnd,
		GridAxisCenter
	  }

	  public enum LogicalBoxSide
	  {
		BeforeSide,
		EndSide,
		AfterSide,
		StartSide
	  }

	  public enum PhysicalBoxSide
	  {
		NilSide,
		TopSide,
		RightSide,
		BottomSide,
		LeftSide
	  }

	  public enum GridSpanType
	  {
		UntranslatedDefinite,
		TranslatedDefinite,
		Indefinite
	  }

	  public enum GridTrackSizingDirection
	  {
		ForColumns,
		ForRows
	  }

	  public enum GridPositionSide
	  {
		ColumnStartSide,
		ColumnEndSide,
		RowStartSide,
		RowEndSide
	  }

	  public enum GridPositionType
	  {
		AutoPosition,
		ExplicitPosition,
		SpanPosition,
		NamedGridAreaPosition
	  }

	  public enum LineDirectionMode
	  {
		HorizontalLine,
		VerticalLine
	  }

	  public enum LinePositionMode
	  {
		PositionOnContainingLine,
		PositionOfInteriorLineBoxes
	  }

	  public enum SizingState
	  {
		ColumnSizingFirstIteration,
		RowSizingFirstIteration,
		ColumnSizingSecondIteration,
		RowSizingSecondIteration
	  }

	  public enum PositionedLayoutMode
	  {
		FlipForRowReverse,
		NoFlipForRowReverse
	  }

	  public enum MarkingBehavior
	  {
		MarkOnlyThis,
		MarkContainingBlockChain
	  }

	  public enum TrackSizeComputationPhase
	  {
		ResolveIntrinsicMinimums,
		ResolveContentBasedMinimums,
		ResolveMaxContentMinimums,
		ResolveIntrinsicMaximums,
		ResolveMaxContentMaximums,
		MaximizeTracks
	  }

	  /// <summary>
	  /// Result type of JustifyContentPosition.
	  /// </summary>
	  public enum ContentPosition
	  {
		ContentPositionNormal,
		ContentPositionBaseline,
		ContentPositionLastBaseline,
		ContentPositionCenter,
		ContentPositionStart,
		ContentPositionEnd,
		ContentPositionFlexStart,
		ContentPositionFlexEnd,
		ContentPositionLeft,
		ContentPositionRight,
		ContentDistributionDefault,
		ContentDistributionSpaceBetween,
		ContentDistributionSpaceAround,
		ContentDistributionSpaceEvenly,
		ContentDistributionStretch
	  }

	  /// <summary>
	  /// Produced by resolvePosition and returned by the align getters.
	  /// </summary>
	  public enum ItemPosition
	  {
		ItemPositionAuto,
		ItemPositionNormal,
		ItemPositionStretch,
		ItemPositionBaseline,
		ItemPositionLastBaseline,
		ItemPositionCenter,
		ItemPositionStart,
		ItemPositionEnd,
		ItemPositionSelfStart,
		ItemPositionSelfEnd,
		ItemPositionFlexStart,
		ItemPositionFlexEnd,
		ItemPositionLeft,
		ItemPositionRight,
		ItemPositionSpaceBetween,
		ItemPositionSpaceAround,
		ItemPositionSpaceEvenly
	  }

	  public enum OverflowAlignment
	  {
		OverflowAlignmentDefault,
		OverflowAlignmentUnsafe,
		OverflowAlignmentSafe
	  }

	  public enum GridLengthType
	  {
		LengthType,
		FlexType
	  }

	  public enum SizingOperation
	  {
		TrackSizing,
		IntrinsicSizeComputation
	  }

	  public enum SizeType
	  {
		MainOrPreferredSize,
		MinSize,
		MaxSize
	  }

	  public enum GridTrackSizeType
	  {
		LengthTrackSizing,
		MinMaxTrackSizing,
		FitContentTrackSizing
	  }

	  public enum TrackSizeRestriction
	  {
		AllowInfinity,
		ForbidInfinity
	  }

	  /// <summary>
	  /// Enum representing CSS 'text-align' property values.
	  /// </summary>
	  public enum TextAlign
	  {
		/// <summary>
		/// Applies when 'text-align' is not specified (unset).
		/// </summary>
		Unset,
		/// <summary>
		/// Aligns text to the start of the line (left for LTR, right for RTL).
		/// </summary>
		Start,
		/// <summary>
		/// Aligns text to the end of the line (right for LTR, left for RTL).
		/// </summary>
		End,
		/// <summary>
		/// Aligns text to the left side of the container.
		/// </summary>
		Left,
		/// <summary>
		/// Aligns text to the right side of the container.
		/// </summary>
		Right,
		/// <summary>
		/// Centers text horizontally within the container.
		/// </summary>
		Center,
		/// <summary>
		/// Stretches lines so that each line has equal width.
		/// </summary>
		Justify,
		/// <summary>
		/// Inherits 'text-align' from parent element.
		/// </summary>
		MatchParent
	  }

	  /// <summary>
	  /// Enum representing CSS 'white-space' property values.
	  /// </summary>
	  public enum WhiteSpace
	  {
		/// <summary>
		/// Collapses whitespace and wraps text normally.
		/// </summary>
		Normal,
		/// <summary>
		/// Also collapses whitespace but disables line wraps (no-wrap).
		/// </summary>
		Nowrap,
		/// <summary>
		/// Preserves spaces and line breaks, but no automatic wraps.
		/// </summary>
		Pre,
		/// <summary>
		/// Preserves spaces and line breaks, also wraps lines normally.
		/// </summary>
		PreWrap,
		/// <summary>
		/// Preserves line breaks but still collapses regular spaces.
		/// </summary>
		PreLine,
		/// <summary>
		/// Preserves breaks and spaces, plus allows line wraps.
		/// </summary>
		BreakSpaces
	  }

	  /// <summary>
	  /// Enum representing CSS 'float' property values.
	  /// </summary>
	  public enum Floating
	  {
		/// <summary>
		/// Element is not floated, positioned in normal document flow.
		/// </summary>
		None,
		/// <summary>
		/// Element floats to the left, content wraps around its right side.
		/// </summary>
		Left,
		/// <summary>
		/// Element floats to the right, content wraps around its left side.
		/// </summary>
		Right,
		/// <summary>
		/// Floats to the inline-start: left or right depending on text direction.
		/// </summary>
		InlineStart,
		/// <summary>
		/// Floats to the inline-end: opposite of inline-start floating.
		/// </summary>
		InlineEnd
	  }

	  /// <summary>
	  /// WritingMode_ maps the four CSS writing-mode keywords onto these members, with vertical-lr
	  /// going to LeftToRight and vertical-rl to RightToLeft.
	  /// </summary>
	  public enum WritingMode
	  {
		TopToBottomWritingMode,
		BottomToTopWritingMode,
		LeftToRightWritingMode,
		RightToLeftWritingMode
	  }

	  public enum TextDirection
	  {
		LTR,
		RTL
	  }

	  public enum EFlexWrap
	  {
		FlexNoWrap,
		FlexWrap,
		FlexWrapReverse
	  }

	  public enum EFlexDirection
	  {
		FlowRow,
		FlowRowReverse,
		FlowColumn,
		FlowColumnReverse
	  }

	  public enum FlexSign
	  {
		PositiveFlexibility,
		NegativeFlexibility
	  }

	  /// <summary>
	  /// OverflowX and OverflowY produce only OVISIBLE and OHIDDEN.
	  /// </summary>
	  public enum EOverflow
	  {
		OVISIBLE,
		OHIDDEN,
		OSCROLL,
		OAUTO,
		OOVERLAY,
		OPAGEDX,
		OPAGEDY
	  }

	  /// <summary>
	  /// Result type of BoxAlign, with BSTRETCH as its fallback.
	  /// </summary>
	  public enum EBoxAlignment
	  {
		BSTRETCH,
		BSTART,
		BCENTER,
		BEND,
		BBASELINE
	  }

	  public enum EBoxOrient
	  {
		HORIZONTAL,
		VERTICAL
	  }
	}
}
