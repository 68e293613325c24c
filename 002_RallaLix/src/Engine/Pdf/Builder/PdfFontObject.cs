/*
 * Font dictionaries whose entries are derived from the constructor arguments. One constructor only
 * stores an alias and sets no entries. Another uses a fixed alias and fixed names plus a supplied
 * encoding reference. The last derives the base font name from the cached metrics' family and
 * style. GetAlias returns the stored alias or, when it is null, the metrics' alias.
 */
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Pdf.Parser;
using RallaLix.Engine.Pdf.Parser.Obj;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using System;
using Objects = RallaLix.Engine.Pdf.Parser.Objects;

namespace RallaLix.Engine.Pdf.Builder
{
	public class PdfFontObject:DictObject
	{
		protected internal StringBuilder body;

		protected internal CachedFontMetrics cfm;

		private string alias;
		
		protected internal PdfFontObject(Objects xref, System.String alias, bool own):base(xref)
		{
			// Each constructor starts body empty.
			body = new StringBuilder();
			this.alias = alias;
		}

		public PdfFontObject(Objects xref, Ref formEncodingRef):base(xref)
		{
			body = new StringBuilder();
			this.alias = baa.bgq.BUs();
			Set(baa.bgq.pI(), new Name(baa.bgq.SP()));
			Set(baa.bgq.Rl(), new Name(baa.bgq.So()));
			Set(baa.bgq.Sp(), new Name(baa.bgq.SQ()));
			Set(baa.bgq.BQM(), formEncodingRef);
		}

		public PdfFontObject(Objects xref, CachedFontMetrics cfm):base(xref)
		{
			body = new StringBuilder();
			this.cfm = cfm;
			System.String baseFont = baa.bgq.BUT();
			RallaLix.Engine.Fonts.FontCache.Family? family = cfm.family;
			RallaLix.Engine.Fonts.FontCache.Family sans = FontCache.Family.SANS;
			// baseFont starts as the serif or no-family default; SANS and MONO replace it.
			if (family.GetValueOrDefault() == sans && family != null)
			{
				baseFont = baa.bgq.SQ();
			}
			else if (cfm.family == FontCache.Family.MONO)
			{
				baseFont = baa.bgq.BKC();
			}
			// Styles 1, 2 and 3 each pick a variant. For serif or no family, a fixed name replaces
			// baseFont; for other families, a suffix is appended. MONO with style 2 becomes BKC()
			// + BUV(). Any other style keeps the base name.
			if (cfm.style == 1)
			{
				if (cfm.family == null || cfm.family == FontCache.Family.SERIF)
				{
					baseFont = baa.bgq.BUt();
				}
				else
				{
					baseFont += baa.bgq.BUU();
				}
			}
			else if (cfm.style == 2)
			{
				if (cfm.family == null || cfm.family == FontCache.Family.SERIF)
				{
					baseFont = baa.bgq.BUu();
				}
				else
				{
					baseFont += baa.bgq.BUV();
				}
			}
			else if (cfm.style == 3)
			{
				if (cfm.family == null || cfm.family == FontCache.Family.SERIF)
				{
					baseFont = baa.bgq.BUv();
				}
				else
				{
					baseFont += baa.bgq.BUW();
				}
			}
			Set(baa.bgq.pI(), new Name(baa.bgq.SP()));
			Set(baa.bgq.Rl(), new Name(baa.bgq.So()));
			Set(baa.bgq.Sp(), new Name(baseFont));
			Set(baa.bgq.BQM(), new Name(baa.bgq.BUw()));
		}

		/// <summary>
		/// The metrics-based constructor leaves alias null, so for those objects the alias comes
		/// from cfm.
		/// </summary>
		public virtual System.String GetAlias()
		{
			if (this.alias != null)
			{
				return this.alias;
			}
			return cfm.GetAlias();
		}
		
		public  override bool Equals(System.Object o)
		{
			return base.Equals(o);
		}
		
		public  override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
