/*
 * Carries one lexical unit from the tokenizer to its consumer, and which fields matter depends on
 * type. A name is set for tags and doctypes, data for text and comments, and the raw-capture
 * fields for start tags whose content was taken. The ids and forceQuirks apply to doctypes.
 */
using System;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Html
{
	public class Token
	{
		public enum Type
		{
			DOCTYPE,
			START_TAG,
			END_TAG,
			CHARACTERS,
			COMMENT,
			EOF
		}

		public readonly Token.Type? type;
		public string name;
		public string data;
		public bool selfClosing;
		public string svgRaw;
		public string customTagRaw;

		public string publicId;
		public string systemId;
		public bool forceQuirks;

		/// <summary>
		/// Names and values alternate in one list, so attribute i sits at indexes 2i and 2i+1 and
		/// the count is half the list size.
		/// </summary>
		public readonly List<string> attributes;

		public Token(Token.Type? type)
		{
			attributes = new ArrayList<string>(0);
			this.type = type;
		}

		public static Token Characters(string s)
		{
			return new Token(Token.Type.CHARACTERS){data = s};
		}

		public static Token Comment(string s)
		{
			return new Token(Token.Type.COMMENT){data = s};
		}

		public static Token StartTag(string name)
		{
			return new Token(Token.Type.START_TAG){name = name};
		}

		public static Token EndTag(string name)
		{
			return new Token(Token.Type.END_TAG){name = name};
		}

		public virtual void AddAttribute(string n, string v)
		{
			attributes.Add(n);
			attributes.Add(v);
		}

		public virtual int AttributeCount()
		{
			return attributes.Size() / 2;
		}

		public virtual string AttributeName(int i)
		{
			return attributes.Get(i * 2);
		}

		public virtual string AttributeValue(int i)
		{
			return attributes.Get(i * 2 + 1);
		}

		/// <summary>
		/// Gives a short form without attributes, ids or captured raw content; EOF and a null type
		/// give UNKNOWN.
		/// </summary>
		public override string ToString()
		{
			switch (type)
			{
				case Token.Type.START_TAG:
				{
					return "<" + name + (selfClosing ? " />" : ">");
				}

				case Token.Type.END_TAG:
				{
					return "</" + name + ">";
				}

				case Token.Type.CHARACTERS:
				{
					return "\"" + data + "\"";
				}

				case Token.Type.COMMENT:
				{
					return "<!--" + data + "-->";
				}

				case Token.Type.DOCTYPE:
				{
					return "<!DOCTYPE " + name + ">";
				}
			}

			return "UNKNOWN";
		}
	}
}
