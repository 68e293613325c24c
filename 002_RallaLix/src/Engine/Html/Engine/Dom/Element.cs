/*
 * Represents a DOM element. Its tag name is lower-cased once, when the element is built. Its
 * attributes live in one flat array of alternating keys and values, kept in order of first
 * insertion. Public attribute paths lower-case the name. Setting or removing the key that GetId
 * reads calls IdsChanged, so the owner document drops its id index. Class names are split lazily
 * from the attribute that GetClassNames reads. They are memoised per element and shared through a
 * static cache capped at 4096 entries. Child-element queries walk the children list inherited from
 * Node, or use its Traverse visitor.
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using JavaString = RallaLix.Java.Lang.JString;
using Tokens = baa.bgq;
namespace RallaLix.Engine.Html.Engine.Dom
{
    public class Element : Node
	{
		/// <summary>
		/// Shared by every Element and wrapped for synchronized access; it maps a class attribute
		/// string to its split names. The true third argument orders the map by access, as in
		/// Java's LinkedHashMap. Together with RemoveEldestEntry below, this keeps at most the 4096
		/// most recently used strings.
		/// </summary>
		private static readonly Map<string, string[]> ClassNameCache = Collections.SynchronizedMap<string, string[]>(new Anon_LinkedHashMap_1(256, 0.75f
			, true));

		/// <summary>
		/// Shared empty array, used as the starting attribute storage and as the class-name result
		/// when the attribute is absent, so nothing may write into it.
		/// </summary>
		private static readonly string[] NoStrings = new string[] { };

		private readonly string tagName;

		/// <summary>
		/// Flat pairs: key at 2*i and value at 2*i+1 for i below attributeCount; slots past that
		/// are spare capacity or null.
		/// </summary>
		private string[] attributes;

		private int attributeCount;

		/// <summary>
		/// Memoised split of the class attribute, valid only while classNamesSource still equals
		/// the attribute's current text.
		/// </summary>
		private string[] classNames;

		private string classNamesSource;

		/// <summary>
		/// Opaque here: stored and returned as given, and not carried over by ShallowCopy.
		/// </summary>
		private object computedStyle;

		public Element(string tagName)
		{
			this.attributes = Element.NoStrings;
			// A null tag becomes Tokens.M(); any other is lower-cased with the English locale, so
			// Is_ and IsAny only match lower-case arguments.
			this.tagName = tagName == null ? Tokens.M() : JavaString.ToLowerCase(tagName, Locale.ENGLISH
				);
		}
	
		/// <summary>
		/// Linear exact-match scan; callers pass an already lower-cased key. Returns the pair
		/// index, not the array slot, or -1.
		/// </summary>
		private int IndexOfAttribute(string key)
		{
			for (int i = 0; i < this.attributeCount; i++)
			{
				if (JavaString.Equals(this.attributes[2 * i], key))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// An existing key has its value overwritten in place, so attribute order stays that of
		/// first insertion. Otherwise the array grows to max(4, twice its length) when full: from
		/// empty, the first attribute gives length 4 and the third gives 8.
		/// </summary>
		private void PutAttribute(string key, string value)
		{
			int index = this.IndexOfAttribute(key);
			if (index >= 0)
			{
				this.attributes[2 * index + 1] = value;
				return;
			}
			if (2 * this.attributeCount + 2 > this.attributes.Length)
			{
				this.attributes = Arrays.CopyOf(this.attributes, JMath.Max(4, this.attributes.Length * 2));
			}
			this.attributes[2 * this.attributeCount] = key;
			this.attributes[2 * this.attributeCount + 1] = value;
			this.attributeCount++;
		}

		public virtual string GetTagName()
		{
			return this.tagName;
		}
		public virtual bool Is_(string name)
		{
			return JavaString.Equals(this.tagName, name);
		}

		public virtual bool IsAny(params string[] names)
		{
			for (int i = 0; i < names.Length; i++)
			{
				if (JavaString.Equals(this.tagName, names[i]))
				{
					return true;
				}
			}
			return false;
		}

		public virtual Map<string, string> GetAttributes()
		{
			if (this.attributeCount == 0)
			{
				return Collections.EmptyMap<string, string>();
			}
			// Builds a fresh insertion-ordered copy and wraps it read-only, so later changes to
			// the element do not show in the returned map.
			Map<string, string> result = new LinkedHashMap<string, string>(this.attributeCount * 2);
			for (int i = 0; i < this.attributeCount; i++)
			{
				result.Put(this.attributes[2 * i], this.attributes[2 * i + 1]);
			}
			return Collections.UnmodifiableMap(result);
		}

		public virtual string GetAttribute(string name)
		{
			// Case-insensitive because the name is lower-cased like the stored keys. Null means
			// absent; the setters store Tokens.M() in place of a null value.
			int index = this.IndexOfAttribute(JavaString.ToLowerCase(name, Locale.ENGLISH));
			if (index >= 0)
			{
				return this.attributes[2 * index + 1];
			}
			return null;
		}

		public virtual string GetAttribute(string name, string fallback)
		{
			string value = this.GetAttribute(name);
			if (value != null)
			{
				return value;
			}
			return fallback;
		}

		public virtual bool HasAttribute(string name)
		{
			return this.IndexOfAttribute(JavaString.ToLowerCase(name, Locale.ENGLISH)) >= 0;
		}

		public virtual void SetAttribute(string name, string value)
		{
			string key = JavaString.ToLowerCase(name, Locale.ENGLISH);
			// Changing the key that GetId reads invalidates the document's id index before the
			// value is written.
			if (JavaString.Equals(key, Tokens.jl()))
			{
				this.IdsChanged();
			}
			this.PutAttribute(key, value == null ? Tokens.M() : value);
		}

		public virtual void SetAttributeIfAbsent(string name, string value)
		{
			string key = JavaString.ToLowerCase(name, Locale.ENGLISH);
			// An existing value is left untouched; only a missing attribute is added.
			if (this.IndexOfAttribute(key) < 0)
			{
				this.PutAttribute(key, value == null ? Tokens.M() : value);
			}
		}

		public virtual void RemoveAttribute(string name)
		{
			int index = this.IndexOfAttribute(JavaString.ToLowerCase(name, Locale.ENGLISH));
			if (index < 0)
			{
				return;
			}
			// Removing the key that GetId reads also invalidates the document's id index.
			if (JavaString.Equals(this.attributes[2 * index], Tokens.jl()))
			{
				this.IdsChanged();
			}
			// Shifts later pairs down by one pair, then nulls the freed last pair. For example,
			// with three attributes, removing index 0 copies four slots from 2 to 0 and clears
			// slots 4 and 5.
			JSystem.Arraycopy(this.attributes, 2 * index + 2, this.attributes, 2 * index, 2 * (this.attributeCount - index - 1));
			this.attributeCount--;
			this.attributes[2 * this.attributeCount] = null;
			this.attributes[2 * this.attributeCount + 1] = null;
		}
		public virtual string GetId()
		{
			return this.GetAttribute(Tokens.jl(), Tokens.M());
		}

		public virtual string[] GetClassNames()
		{
			string value = this.GetAttribute(Tokens.aII());
			if (value == null)
			{
				return Element.NoStrings;
			}
			// The memo is reused only while the attribute text is unchanged; any edit forces a
			// cache lookup or a fresh split.
			if (this.classNames == null || this.classNamesSource == null || !JavaString.Equals(this.classNamesSource, value))
			{
				string[] cached = Element.ClassNameCache.Get(value);
				if (cached != null)
				{
					// This array is shared with the cache and with every element whose attribute
					// has the same text, so callers must treat it as read-only.
					this.classNames = cached;
					this.classNamesSource = value;
					return cached;
				}
				List<string> names = new ArrayList<string>(2);
				int length = JavaString.Length(value);
				int pos = 0;
				// Splits on runs of separators. For "  a b\t" it skips two, takes "a" from 2 to 3,
				// skips one, takes "b" from 4 to 5, then skips the tab and stops, giving [a, b]. A
				// value made only of separators yields an empty array.
				while (pos < length)
				{
					while (pos < length && Element.IsClassSeparator(JavaString.CharAt(value, pos)))
					{
						pos++;
					}
					int start = pos;
					while (pos < length && !Element.IsClassSeparator(JavaString.CharAt(value, pos)))
					{
						pos++;
					}
					if (pos > start)
					{
						// Names are interned, so equal names from different elements share one
						// string instance.
						names.Add(JavaString.Intern(JavaString.Substring(value, start, pos)));
					}
				}
				this.classNames = names.ToArray(new string[names.Size()]);
				this.classNamesSource = value;
				Element.ClassNameCache.Put(value, this.classNames);
			}
			return this.classNames;
		}

		public virtual bool HasClass(string name)
		{
			// Exact, case-sensitive comparison against the split names.
			foreach (string className in this.GetClassNames())
			{
				if (JavaString.Equals(className, name))
				{
					return true;
				}
			}
			return false;
		}

		private static bool IsClassSeparator(char ch)
		{
			// Separators are space, tab, line feed, carriage return and character code 12.
			return ch == ' ' || ch == '\t' || ch == '\n' || ch == '\r' || ch == 12;
		}

		public virtual List<Element> GetChildElements()
		{
			// Returns a new list of only the element children, in order; changing it does not
			// affect the tree.
			List<Element> result = new ArrayList<Element>(this.children.Size());
			for (int i = 0; i < this.children.Size(); i++)
			{
				Node child = this.children.Get(i);
				if (child is Element)
				{
					result.Add((Element)child);
				}
			}
			return result;
		}

		public virtual Element GetFirstChildElement()
		{
			for (int i = 0; i < this.children.Size(); i++)
			{
				if (this.children.Get(i) is Element)
				{
					return (Element)this.children.Get(i);
				}
			}
			return null;
		}

		public virtual List<Element> GetElementsByTagName(string name)
		{
			string want = JavaString.ToLowerCase(name, Locale.ENGLISH);
			List<Element> result = new ArrayList<Element>();
			// Head sees this element first, so the element itself is included when its tag
			// matches. Results come in document pre-order, and matching ignores case because both
			// sides are lower-cased.
			this.Traverse(new Anon_NodeVisitor_2(this, want, result));
			return result;
		}

		public virtual object GetComputedStyle()
		{
			return this.computedStyle;
		}

		public virtual void SetComputedStyle(object style)
		{
			this.computedStyle = style;
		}

		protected internal override Node ShallowCopy()
		{
			// The copy gets its own attribute array, so later edits do not leak between the two.
			// The class-name memo, computed style, parent and children are not copied.
			Element copy = new Element(this.tagName);
			copy.attributes = Arrays.CopyOf(this.attributes, this.attributes.Length);
			copy.attributeCount = this.attributeCount;
			return copy;
		}

		public override string GetNodeName()
		{
			return this.tagName;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(Tokens.hS()).Append(this.tagName);
			for (int i = 0; i < this.attributeCount; i++)
			{
				// Values are written as stored, without the escaping that HtmlSerializer.Escape
				// applies.
				sb.Append(' ').Append(this.attributes[2 * i]).Append(Tokens.Kv()).Append(this.attributes[2 * i + 1]).Append('"');
			}
			return sb.Append('>').ToString();
		}
		public sealed class Anon_LinkedHashMap_1 : LinkedHashMap<string, string[]>
		{
			public Anon_LinkedHashMap_1(int arg0__, float arg1__, bool arg2__) : base(arg0__, arg1__, arg2__)
			{
			}

			protected override bool RemoveEldestEntry(Map.Entry<string, string[]> eldest)
			{
				// Evicts the eldest entry once an insert pushes the size past 4096.
				return this.Size() > 4096;
			}

		}

		public sealed class Anon_NodeVisitor_2 : NodeVisitor
		{
			public readonly Element outer__;
			public readonly string want;
			public readonly List<Element> out_;

			public Anon_NodeVisitor_2(Element outer__, string want, List<Element> out_)
			{
				this.outer__ = outer__;
				this.want = want;
				this.out_ = out_;
			}

			public void Head(Node node)
			{
				// Compares the element's lower-case tag with the already lower-cased wanted name.
				if (node is Element && JavaString.Equals(((Element)node).tagName, this.want))
				{
					this.out_.Add((Element)node);
				}
			}

			public void Tail(Node node)
			{
			}
    }
}
}
