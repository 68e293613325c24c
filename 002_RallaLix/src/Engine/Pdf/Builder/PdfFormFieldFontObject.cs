/*
 * A font dictionary for form fields covering character codes 32 through 255, with the descriptor
 * taken from a TrueType font object. A static table maps each code to a character by decoding the
 * bytes through a named charset. Touch fills in the code range, a widths array and the descriptor
 * reference on its first call only, then calls the base Touch.
 */
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Pdf.Parser;
using RallaLix.Engine.Pdf.Parser.Obj;
using RallaLix.Java.Lang;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Util;
using System;
using Array = RallaLix.Engine.Pdf.Parser.Obj.Array;
using Objects = RallaLix.Engine.Pdf.Parser.Objects;

namespace RallaLix.Engine.Pdf.Builder
{
	public sealed class PdfFormFieldFontObject:DictObject
	{
		public const int FIRST_CHAR = 32;
		
		public const int LAST_CHAR = 255;
		
		private static readonly System.String Characters;
		
		private readonly PdfTrueTypeFontObject type0Font;
		
		private readonly CachedFontMetrics metrics;
		
		private readonly System.String fontName;
		
		static PdfFormFieldFontObject()
		{
			// 224 entries are the codes 32 through 255. The sbyte cast wraps codes above 127, so
			// 200 is stored as -56, but the decoder still sees byte 200.
			sbyte[] codes = new sbyte[224];
			for (int index = 0; index < codes.Length; index++)
			{
				codes[index] = (sbyte) (FIRST_CHAR + index);
			}
			char[] chars = JString.ToCharArray(JString.NewString(codes, RallaLix.Java.Nio.Charset.Charset.ForName(baa.bgq.DP())));
			for (int index = 0; index < chars.Length; index++)
			{
				if (chars[index] == '\uFFFD' || JCharacter.IsISOControl(chars[index]))
				{
					chars[index] = '\u0000';
				}
			}
			Characters = JString.NewString(chars);
		}
		
		public PdfFormFieldFontObject(Objects xref, PdfTrueTypeFontObject type0, CachedFontMetrics cfm, System.String name):base(xref)
		{
			type0Font = type0;
			metrics = cfm;
			fontName = name;
			Set(baa.bgq.Rl(), new Name(baa.bgq.So()));
			Set(baa.bgq.pI(), new Name(baa.bgq.BUX()));
			Set(baa.bgq.Sp(), new Name(name));
			Set(baa.bgq.BQM(), new Name(baa.bgq.BUw()));
		}
		
		public override void  Touch(HashMap<Id, Ref> duplicates)
		{
			// Guards against repeating the entries and re-adding the descriptor to xref.
			if (touched)
			{
				return ;
			}
			
			Set(baa.bgq.BUx(), new Int(FIRST_CHAR));
			Set(baa.bgq.BUY(), new Int(LAST_CHAR));
			
			Array widths = new Array(xref);
			for (int index = 0; index < JString.Length(Characters); index++)
			{
				char ch = JString.CharAt(Characters, index);
				// Widths are in thousandths of the font size: a width of 6 at size 12 gives 500. A
				// zero character or a non-positive size gives 0, which also avoids dividing by
				// zero.
				widths.Add(new Int(ch == 0 || metrics.size <= 0f?0:JMath.Round(metrics.GetStringWidth(JString.ValueOf(ch), false) * 1000 / metrics.size)));
			}
			Set(baa.bgq.BUy(), widths);
			
			// The descriptor gets fontName under baa.bgq.BUZ(), is added to xref, and is
			// referenced by id.
			DictObject fontDescriptor = type0Font.GetFontDescriptor(xref, null);
			fontDescriptor.Set(baa.bgq.BUZ(), new Name(fontName));
			xref.Add(fontDescriptor);
			Set(baa.bgq.BUz(), new Ref(fontDescriptor.id, xref));
			
			base.Touch(duplicates);
		}
	}
}
