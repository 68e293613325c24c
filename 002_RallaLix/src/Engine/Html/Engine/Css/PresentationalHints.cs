/*
 * Turns an element's legacy HTML attributes into a list of Declaration objects. ForElement runs a
 * fixed sequence of tag-gated blocks; each reads attributes from the element, or for aIa() and
 * agr() elements from the nearest alJ() ancestor, and appends to one list in that order. The
 * parsing helpers divide the work: ParseDim takes a bare numeric prefix as pixels, ParseDiscrete
 * also recognises a trailing percent, ParseDimRaw tries the CSS parser first, ParseDiscreteType
 * maps a size level through a pixel table, and ParseLegacyColor splits hex digits into channels.
 * The table helpers derive per-side widths, keywords and colours, and the static Sides array fixes
 * the side order they all share.
 */
using System;
using RallaLix.Java.Util;
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Html.Engine.Css
{
	using RallaLix.Engine.Html.Engine.Dom;

	/// <summary>
	/// Surfaces presentational and legacy tag-specific mappings as low priority
	/// synthetic <see cref="Declaration"/> entries.
	/// </summary>
	public sealed class PresentationalHints
	{
		/// <summary>
		/// Private so the class cannot be instantiated; every member is static.
		/// </summary>
		private PresentationalHints()
		{
		}

		/// <summary>
		/// Presentational hint declarations for an element, derived from its legacy attributes.
		/// </summary>
		public static List<Declaration> ForElement(Element e)
		{
			// Blocks below append in a fixed order, so when two blocks write the same property
			// name, such as ahO() from both align and valign, the later one sits later in the
			// list; the list is returned as is, possibly empty.
			List<Declaration> decls = new ArrayList<Declaration>(0);
			// Every tag test below is an exact, case-sensitive JString.Equals against this value.
			string tag = e.GetTagName();

			// Applies to every element; empty values are skipped, and any value ParseLegacyColor
			// rejects adds nothing.
			string bgcolor = e.GetAttribute(baa.bgq.aSt());
			if (bgcolor != null && JString.Length(bgcolor) > 0)
			{
				CssValue color = ParseLegacyColor(bgcolor);
				if (color != null)
				{
					decls.Add(new Declaration(baa.bgq.aar(), color, false));
				}
			}

			// Only hn() elements use this attribute; an empty value needs no check here because
			// ParseLegacyColor returns null for it.
			string fontColor = e.GetAttribute(baa.bgq.KF());
			if (fontColor != null && JString.Equals(tag, baa.bgq.hn()))
			{
				CssValue color = ParseLegacyColor(fontColor);
				if (color != null)
				{
					decls.Add(new Declaration(baa.bgq.qf(), color, false));
				}
			}

            // The same string qf() names both the attribute read here and the property written,
            // and only aqD() and aQt() elements honour it.
            string color_table_body = e.GetAttribute(baa.bgq.qf());
			if (color_table_body != null)
			{
				if (JString.Equals(tag, baa.bgq.aqD()) || JString.Equals(tag, baa.bgq.aQt()))
				{
					CssValue color = ParseLegacyColor(color_table_body);
					if (color != null)
					{
						decls.Add(new Declaration(baa.bgq.qf(), color, false));
					}
				}
			}

			if (JString.Equals(tag, baa.bgq.hn()))
			{
				// Attributes aSU() and aSv() each feed two properties, and each property has its
				// own fallback attribute, used only when the primary one is absent; the
				// five-argument AddDim keeps only non-negative lengths.
				AddDim(e, baa.bgq.aSU(), baa.bgq.aSu(), baa.bgq.aLc(), decls);
				AddDim(e, baa.bgq.aSU(), baa.bgq.aSV(), baa.bgq.aLd(), decls);
				AddDim(e, baa.bgq.aSv(), baa.bgq.aSW(), baa.bgq.aLE(), decls);
				AddDim(e, baa.bgq.aSv(), baa.bgq.aSw(), baa.bgq.aLD(), decls);
			}

			if (JString.Equals(tag, baa.bgq.aqD()))
			{
				string width_body = e.GetAttribute(baa.bgq.aSX());
				if (width_body != null && JString.Length(width_body) > 0)
				{
					CssValue width_value;
					try
					{
						// Any single value the CSS parser accepts is taken without a type check; a
						// parse exception is swallowed, so the attribute simply adds nothing.
						width_value = CssParser.ParseSingleValue(width_body);
					}
					catch (RuntimeException)
					{
						width_value = null;
					}
					if (width_value != null)
					{
						decls.Add(new Declaration(baa.bgq.jH(), width_value, false));
					}
				}
				string height_body = e.GetAttribute(baa.bgq.RL());
				if (height_body != null && JString.Length(height_body) > 0)
				{
					// height_body goes through ParseDiscreteType's seven-step table rather than a
					// length parser, so a value of '2' yields 13px.
					CssValue height = ParseDiscreteType(height_body);
					if (height != null)
					{
						decls.Add(new Declaration(baa.bgq.jh(), height, false));
					}
				}
			}

			if (JString.Equals(tag, baa.bgq.aak()) ||
				JString.Equals(tag, baa.bgq.aKk()) ||
				JString.Equals(tag, baa.bgq.aKL()) ||
				JString.Equals(tag, baa.bgq.alE()) ||
				JString.Equals(tag, baa.bgq.aKK()) ||
				JString.Equals(tag, baa.bgq.aKj()) ||
				JString.Equals(tag, baa.bgq.aaL()) ||
				JString.Equals(tag, baa.bgq.alJ()) ||
				JString.Equals(tag, baa.bgq.aIa()) ||
				JString.Equals(tag, baa.bgq.agr()) ||
				JString.Equals(tag, baa.bgq.ajr()) ||
				JString.Equals(tag, baa.bgq.ajS()) ||
				JString.Equals(tag, baa.bgq.aCN()) ||
				JString.Equals(tag, baa.bgq.ale()))
			{
				// For these tags both attributes map onto the property of the same name through
				// ParseDiscrete, so '50%' becomes a percentage and '50px' becomes 50px.
				AddDim(e, baa.bgq.jX(), baa.bgq.jX(), decls);
				AddDim(e, baa.bgq.jx(), baa.bgq.jx(), decls);
			}

			if (JString.Equals(tag, baa.bgq.jY()))
			{
				// jY() elements go through the CSS parser first, so unit-bearing values keep their
				// unit; ParseDiscrete is the fallback only for text the parser rejects or turns
				// into neither a length nor a number.
				AddDimRaw(e, baa.bgq.jX(), baa.bgq.jX(), decls);
				AddDimRaw(e, baa.bgq.jx(), baa.bgq.jx(), decls);
			}

			if (JString.Equals(tag, baa.bgq.aIo()))
			{
				// The aal() attribute is read with M() as the second argument, then trimmed and
				// lower-cased so the tests below ignore case and surrounding spaces; a value equal
				// to aIp() or starting with aIQ() or aIq() skips the width and height hints.
				string width_hr = JString.ToLowerCase(JString.Trim(e.GetAttribute(baa.bgq.aal(), baa.bgq.M())), Locale.ENGLISH);
				if (!JString.Equals(width_hr, baa.bgq.aIp()) &&
					!JString.StartsWith(width_hr, baa.bgq.aIQ()) &&
					!JString.StartsWith(width_hr, baa.bgq.aIq()))
				{
					AddDim(e, baa.bgq.jX(), baa.bgq.jX(), decls);
					AddDim(e, baa.bgq.jx(), baa.bgq.jx(), decls);
				}
			}

			if (JString.Equals(tag, baa.bgq.aak()) ||
				JString.Equals(tag, baa.bgq.aKk()) ||
				JString.Equals(tag, baa.bgq.aaL()))
			{
				string aligncell = e.GetAttribute(baa.bgq.aSx());
				if (aligncell != null)
				{
					// ParseDim keeps only the numeric prefix and always yields pixels, so '5%'
					// becomes 5px here; one parsed value is written to both properties of the
					// pair.
					CssValue char_cell = ParseDim(aligncell);
					if (char_cell != null)
					{
						decls.Add(new Declaration(baa.bgq.aLE(), char_cell, false));
						decls.Add(new Declaration(baa.bgq.aLD(), char_cell, false));
					}
				}
				string aligncell_charoff = e.GetAttribute(baa.bgq.aSY());
				if (aligncell_charoff != null)
				{
					CssValue offset_charoff = ParseDim(aligncell_charoff);
					if (offset_charoff != null)
					{
						decls.Add(new Declaration(baa.bgq.aLc(), offset_charoff, false));
						decls.Add(new Declaration(baa.bgq.aLd(), offset_charoff, false));
					}
				}
				string valigncell = e.GetAttribute(baa.bgq.arX());
				if (valigncell != null)
				{
					// The arX() value is parsed only as a number; a usable value expands the arw()
					// shorthand and, whatever its size, also the aSy() shorthand with keyword
					// qU().
					CssValue cellVA = ParseDim(valigncell);
					if (cellVA != null)
					{
						ShorthandExpander.Expand(baa.bgq.arw(), cellVA, false, decls);
						ShorthandExpander.Expand(baa.bgq.aSy(), CssValue.Keyword_(baa.bgq.qU()), false, decls);
					}
				}
			}

			if (JString.Equals(tag, baa.bgq.alJ()))
			{
				// Table-level borders come from AddFrameRuleSide before the aSZ() attribute is
				// handled.
				AddFrameRuleSide(e, decls);

				string tableBorderColor = e.GetAttribute(baa.bgq.aSZ());
				if (tableBorderColor != null)
				{
					// ParseDim accepts only a numeric prefix here, so ahT() and apt() receive a
					// pixel length: '3' gives 3px and a non-numeric value gives nothing.
					CssValue tableBorderColor_color = ParseDim(tableBorderColor);
					if (tableBorderColor_color != null)
					{
						decls.Add(new Declaration(baa.bgq.ahT(), tableBorderColor_color, false));
						decls.Add(new Declaration(baa.bgq.apt(), tableBorderColor_color, false));
					}
				}
			}

			if (JString.Equals(tag, baa.bgq.aIa()) || JString.Equals(tag, baa.bgq.agr()))
			{
				// The search starts at the parent and stops at the first alJ() ancestor, so nested
				// tables use their innermost enclosing table.
				Element table = FindAncestor(e, baa.bgq.alJ());

				if (table != null)
				{
					string cellPaddingAttr = table.GetAttribute(baa.bgq.aSz());
					if (cellPaddingAttr != null)
					{
						CssValue cellpadding_dim = ParseDim(cellPaddingAttr);
						if (cellpadding_dim != null)
						{
							ShorthandExpander.Expand(baa.bgq.aSA(), cellpadding_dim, false, decls);
						}
					}

					// A recognised rules value takes precedence: the default four-side edges below
					// are added only when rules is null, the table border width is positive and
					// CollapsesWithExplicitBorder is false, the same test
					// CellDefaultBorderWithheld exposes to callers.
					string rules = FrameRuleRules(table.GetAttribute(baa.bgq.asA()));
					if (rules != null)
					{
						AddRuleBorders(rules, decls);
					}
					else if (TableBorderWidth(table) > 0 && !CollapsesWithExplicitBorder(table))
					{
						// The keyword is qU() when the table has a parseable border colour and
						// qV() otherwise; each side then gets a 1px width, this keyword and an
						// inherited colour.
						string tableBorderSpec = HasBorderColor(table) ? baa.bgq.qU() : baa.bgq.qV();
						foreach (string tableBorderEdge in Sides)
						{
							AddFrameRuleSideEdge(tableBorderEdge, tableBorderSpec, decls);
						}
					}
				}

				// Only the presence of the attribute matters; its value is ignored.
				if (e.GetAttribute(baa.bgq.amC()) != null)
				{
					decls.Add(new Declaration(baa.bgq.aMt(), (CssValue)CssValue.Keyword_(baa.bgq.amC()), false));
				}
			}

			string align = e.GetAttribute(baa.bgq.asa());
			if (align != null && JString.Length(align) > 0)
			{
				// Lower-cased but not trimmed, so a value with surrounding spaces matches no
				// branch below.
				string al = JString.ToLowerCase(align, Locale.ENGLISH);
				if (JString.Equals(tag, baa.bgq.alJ()))
				{
                    if (JString.Equals(al, baa.bgq.mb()) || JString.Equals(al, baa.bgq.Lg()))
					{
						decls.Add(new Declaration(baa.bgq.akf(), (CssValue)CssValue.Keyword_(al), false));
					}
					else if (JString.Equals(al, baa.bgq.Lf()) || JString.Equals(al, baa.bgq.Kt()))
					{
						decls.Add(new Declaration(baa.bgq.aLE(), (CssValue)CssValue.Keyword_(baa.bgq.mf()), false));
						decls.Add(new Declaration(baa.bgq.aLD(), (CssValue)CssValue.Keyword_(baa.bgq.mf()), false));
					}
				}
				else if (JString.Equals(tag, baa.bgq.Rc()))
				{
					if (JString.Equals(al, baa.bgq.Mm()) || JString.Equals(al, baa.bgq.Mn()))
					{
						decls.Add(new Declaration(baa.bgq.ajU(), (CssValue)CssValue.Keyword_(al), false));
					}
				}
				else if (JString.Equals(tag, baa.bgq.aak()) ||
					JString.Equals(tag, baa.bgq.aaL()) ||
					JString.Equals(tag, baa.bgq.aKk()) ||
					JString.Equals(tag, baa.bgq.aKL()) ||
					JString.Equals(tag, baa.bgq.alE()))
				{
					// cellAlign collects the translated keyword, for example Lf() maps to Kt() and
					// Kt() to apd(); values matching no branch leave it null and add nothing,
					// while mb() and Lg() go to akf() directly instead.
					string cellAlign = null;

					if (JString.Equals(al, baa.bgq.mb()) || JString.Equals(al, baa.bgq.Lg()))
					{
						decls.Add(new Declaration(baa.bgq.akf(), (CssValue)CssValue.Keyword_(al), false));
					}
					else if (JString.Equals(al, baa.bgq.asB()) ||
						JString.Equals(al, baa.bgq.asb()) ||
						JString.Equals(al, baa.bgq.Lf()))
					{
						cellAlign = baa.bgq.Kt();
					}
					else if (JString.Equals(al, baa.bgq.Kt()))
					{
						cellAlign = baa.bgq.apd();
					}
					else if (JString.Equals(al, baa.bgq.asC()))
					{
						cellAlign = baa.bgq.Mn();
					}
					else if (JString.Equals(al, baa.bgq.Mn()) ||
						JString.Equals(al, baa.bgq.amf()))
					{
						cellAlign = baa.bgq.amf();
					}
					else if (JString.Equals(al, baa.bgq.Mm()))
					{
						cellAlign = baa.bgq.Mm();
					}
					else if (JString.Equals(al, baa.bgq.asc()))
					{
						cellAlign = baa.bgq.apE();
					}

					if (cellAlign != null)
					{
						decls.Add(new Declaration(baa.bgq.ahO(), (CssValue)CssValue.Keyword_(cellAlign), false));
					}
				}
				else if (JString.Equals(tag, baa.bgq.ale()))
				{
					// mb() and Lg() pair a 0px value with mf() on opposite properties, while Lf()
					// or Kt() set both aLE() and aLD() to mf().
					if (JString.Equals(al, baa.bgq.mb()))
					{
						decls.Add(new Declaration(baa.bgq.aLE(), (CssValue)CssValue.Px(0), false));
						decls.Add(new Declaration(baa.bgq.aLD(), (CssValue)CssValue.Keyword_(baa.bgq.mf()), false));
					}
					else if (JString.Equals(al, baa.bgq.Lg()))
					{
						decls.Add(new Declaration(baa.bgq.aLE(), (CssValue)CssValue.Keyword_(baa.bgq.mf()), false));
						decls.Add(new Declaration(baa.bgq.aLD(), (CssValue)CssValue.Px(0), false));
					}
					else if (JString.Equals(al, baa.bgq.Lf()) || JString.Equals(al, baa.bgq.Kt()))
					{
						decls.Add(new Declaration(baa.bgq.aLE(), (CssValue)CssValue.Keyword_(baa.bgq.mf()), false));
						decls.Add(new Declaration(baa.bgq.aLD(), (CssValue)CssValue.Keyword_(baa.bgq.mf()), false));
					}
				}
				else
				{
					// For any other tag, HasLegacyTextAlign chooses between the prefixed keywords
					// (aLz(), or aJV() concatenated with the value) and the plain ones; mb() or
					// Lg() on a tag outside that set falls through to the last branch and is
					// written as is.
					if (JString.Equals(al, baa.bgq.Lf()) || JString.Equals(al, baa.bgq.Kt()))
					{
						if (HasLegacyTextAlign(tag))
						{
							decls.Add(new Declaration(baa.bgq.aHA(), (CssValue)CssValue.Keyword_(baa.bgq.aLz()), false));
						}
						else
						{
							decls.Add(new Declaration(baa.bgq.aHA(), (CssValue)CssValue.Keyword_(baa.bgq.Lf()), false));
						}
					}
					else if ((JString.Equals(al, baa.bgq.mb()) || JString.Equals(al, baa.bgq.Lg())) && HasLegacyTextAlign(tag))
					{
						decls.Add(new Declaration(baa.bgq.aHA(), (CssValue)CssValue.Keyword_(baa.bgq.aJV() + al), false));
					}
					else if (JString.Equals(al, baa.bgq.mb()) || JString.Equals(al, baa.bgq.Lg()) || JString.Equals(al, baa.bgq.aHg()))
					{
						decls.Add(new Declaration(baa.bgq.aHA(), (CssValue)CssValue.Keyword_(al), false));
					}
				}
			}

			string valign = e.GetAttribute(baa.bgq.asD());
			if (valign != null && JString.Length(valign) > 0)
			{
				// Any non-empty value passes through lower-cased without validation, except that
				// Lf() is rewritten to Kt(); it lands on ahO(), after any ahO() declaration the
				// align block added.
				string val = JString.ToLowerCase(valign, Locale.ENGLISH);
				if (JString.Equals(val, baa.bgq.Lf()))
				{
					val = baa.bgq.Kt();
				}
				decls.Add(new Declaration(baa.bgq.ahO(), (CssValue)CssValue.Keyword_(val), false));
			}

			string clear = e.GetAttribute(baa.bgq.akf());
			if (clear != null)
			{
				// The attribute name equals the akf() property it feeds; the value is trimmed and
				// lower-cased, and only mb(), Lg() or jB() are kept.
				string clear_val = JString.ToLowerCase(JString.Trim(clear), Locale.ENGLISH);
				if (JString.Equals(clear_val, baa.bgq.mb()) || JString.Equals(clear_val, baa.bgq.Lg()) || JString.Equals(clear_val, baa.bgq.jB()))
				{
					decls.Add(new Declaration(baa.bgq.akf(), (CssValue)CssValue.Keyword_(clear_val), false));
				}
			}

			// Runs after the align and clear blocks and before scope, so its ajo() declaration
			// precedes any ajo() from the scope block.
			AddFirstChildHints(e, tag, decls);

			if (JString.Equals(tag, baa.bgq.ajG()) || JString.Equals(tag, baa.bgq.ajf()) || JString.Equals(tag, baa.bgq.aMT()))
			{
				string scope = e.GetAttribute(baa.bgq.aal());
				if (scope != null && JString.Length(scope) > 0)
				{
					// The aal() attribute, the same one the aIo() block reads, goes through
					// CanonicalScope; unrecognised values add nothing.
					string normScope = CanonicalScope(scope);
					if (normScope != null)
					{
						decls.Add(new Declaration(baa.bgq.ajo(), (CssValue)CssValue.Keyword_(normScope), false));
					}
				}
			}

			if (JString.Equals(tag, baa.bgq.hn()) ||
				JString.Equals(tag, baa.bgq.alJ()) ||
				JString.Equals(tag, baa.bgq.agR()) ||
				JString.Equals(tag, baa.bgq.aMF()) ||
				JString.Equals(tag, baa.bgq.ajO()) ||
				JString.Equals(tag, baa.bgq.aCN()) ||
				JString.Equals(tag, baa.bgq.aIa()) ||
				JString.Equals(tag, baa.bgq.agr()))
			{
				string background = e.GetAttribute(baa.bgq.asd());
				// Only values blank after trimming are skipped; the trimmed text is wrapped in a
				// Url value without further checking.
				if (background != null && JString.Length(JString.Trim(background)) > 0)
				{
					decls.Add(new Declaration(baa.bgq.aHa(), (CssValue)new CssValue.Url(JString.Trim(background)), false));
				}
			}

			if (JString.Equals(tag, baa.bgq.hn()))
			{
				// Three colour attributes of hn() map one-to-one onto three properties; AddColor
				// drops missing or unparseable values.
				AddColor(e.GetAttribute(baa.bgq.hr()), baa.bgq.asE(), decls);
				AddColor(e.GetAttribute(baa.bgq.ase()), baa.bgq.asF(), decls);
				AddColor(e.GetAttribute(baa.bgq.asf()), baa.bgq.asG(), decls);
			}

			if (JString.Equals(tag, baa.bgq.ale()))
			{
				string width = e.GetAttribute(baa.bgq.RL());
				if (width != null && JString.Length(width) > 0)
				{
					// The RL() attribute is parsed with ParseDim here, so any unit is ignored and
					// '2em' gives 2px for jx().
					CssValue hrWidth = ParseDim(width);
					if (hrWidth != null)
					{
						decls.Add(new Declaration(baa.bgq.jx(), hrWidth, false));
					}
				}
				// Only presence matters; this is the same aSy() expansion with qU() used when an
				// arX() value is numeric.
				if (e.GetAttribute(baa.bgq.asg()) != null)
				{
					ShorthandExpander.Expand(baa.bgq.aSy(), CssValue.Keyword_(baa.bgq.qU()), false, decls);
				}
			}

			if (JString.Equals(tag, baa.bgq.akX()))
			{
				string inputBorderColor = e.GetAttribute(baa.bgq.ald());
				if (inputBorderColor != null && JString.Length(inputBorderColor) > 0)
				{
					// Lower-cased but not trimmed; the single value aHW() is replaced by mC(), and
					// anything else passes through as a keyword for the same-named property ald().
					string iOwnerval = JString.ToLowerCase(inputBorderColor, Locale.ENGLISH);
					if (JString.Equals(iOwnerval, baa.bgq.aHW()))
					{
						iOwnerval = baa.bgq.mC();
					}
					decls.Add(new Declaration(baa.bgq.ald(), (CssValue)CssValue.Keyword_(iOwnerval), false));
				}
			}

			return decls;
		}
      
		// ---------- helpers ----------

		/// <summary>
		/// Emits the border declarations of a table from its legacy frame, rules,
		/// border width and border colour attributes.
		/// </summary>
		private static void AddFrameRuleSide(Element v, List<Declaration> decls)
		{
			// spec holds one flag per side in Sides order, rules is a recognised rules value or
			// null, and border is -1 when the table has no arX() attribute.
			bool[] spec = FrameRuleSides(v.GetAttribute(baa.bgq.aQu()));
			string rules = FrameRuleRules(v.GetAttribute(baa.bgq.asA()));
			int border = TableBorderWidth(v);
			CssValue color = null;
			// The colour is used only when HasBorderColor confirms that the asH() value is
			// non-blank and parseable.
			if (HasBorderColor(v))
			{
				color = ParseLegacyColor(v.GetAttribute(baa.bgq.asH()));
			}
			CssValue dim = null;
			// The width comes from whichever of arX() and aQu() the key set yields last: arX()
			// gives the rounded border width, and aQu() gives 1px only when it parsed to a side
			// set.
			foreach (string header in v.GetAttributes().KeySet())
			{
				if (JString.Equals(header, baa.bgq.arX()) && border >= 0)
				{
					dim = CssValue.Px(border);
				}
				else if (JString.Equals(header, baa.bgq.aQu()) && spec != null)
				{
					dim = CssValue.Px(1);
				}
			}

			string[] borders = null;
			// A frame spec gives qU() for the flagged sides and KM() for the rest; otherwise a
			// positive border or a colour gives four equal keywords, qU() with a colour and ahq()
			// without; otherwise a rules value alone gives KM() on all four.
			if (spec != null)
			{
				borders = new string[4];
				for (int j = 0; j < 4; j++)
				{
					borders[j] = spec[j] ? baa.bgq.qU() : baa.bgq.KM();
				}
			}
			else if (border > 0 || color != null)
			{
				string keyword = color != null ? baa.bgq.qU() : baa.bgq.ahq();
				borders = new string[] { keyword, keyword, keyword, keyword };
			}
			else if (rules != null)
			{
				borders = new string[] { baa.bgq.KM(), baa.bgq.KM(), baa.bgq.KM(), baa.bgq.KM() };
			}

			CssValue colour_current = null;
			// Without a parseable colour, a frame or rules value falls back to a fixed colour
			// constant, and a positive border alone falls back to the keyword arC().
			if (color != null)
			{
				colour_current = color;
			}
			else if (spec != null || rules != null)
			{
				colour_current = CssValue.Color_(unchecked((int)0xFF000000));
			}
			else if (border > 0)
			{
				colour_current = CssValue.Keyword_(baa.bgq.arC());
			}

			if (dim != null)
			{
				// Widths are written only when the table has a non-zero border, a frame spec or a
				// colour; for example border='0' alone gives dim 0px but no widths, no keywords
				// and no colour.
				if (border != 0 || spec != null || color != null)
				{
					foreach (string header in Sides)
					{
						decls.Add(new Declaration(baa.bgq.aho() + header + baa.bgq.ajT(), dim, false));
					}
				}
			}

			if (borders != null)
			{
				for (int j = 0; j < 4; j++)
				{
					// Property names are built as aho() + side + suffix, so borders[j] and spec[j]
					// line up with Sides[j].
					decls.Add(new Declaration(baa.bgq.aho() + Sides[j] + baa.bgq.ahP(), (CssValue)CssValue.Keyword_(borders[j]), false));
				}
			}

			if (colour_current != null)
			{
				foreach (string header in Sides)
				{
					decls.Add(new Declaration(baa.bgq.aho() + header + baa.bgq.ahp(), colour_current, false));
				}
			}

			if (rules != null)
			{
				// A recognised rules value also adds ahS() with ahs(), the same name and value
				// pair IsBorderCollapse looks for in inline style.
				decls.Add(new Declaration(baa.bgq.ahS(), (CssValue)CssValue.Keyword_(baa.bgq.ahs()), false));
			}
		}

		/// <summary>
		/// Pixel width given by the table's legacy border attribute: -1 when it is absent,
		/// 1 when it is present but not a number.
		/// </summary>
		public static int TableBorderWidth(Element table)
		{
			string border = table.GetAttribute(baa.bgq.arX());
			if (border == null)
			{
				return -1;
			}
			// '3.6' rounds to 4 and '-2' clamps to 0; an empty or non-numeric value has no usable
			// prefix, so ParseDim yields null and the width counts as 1.
			CssValue borderpixels = ParseDim(border);
			if (!(borderpixels is CssValue.Length))
			{
				return 1;
			}
			return JMath.Max(0, JMath.Round(((CssValue.Length)borderpixels).value));
		}

		private static bool HasLegacyTextAlign(string header)
		{
			// Tags that take the prefixed alignment keywords in ForElement's fallback align
			// branch.
			return JString.Equals(header, baa.bgq.cs()) ||
				JString.Equals(header, baa.bgq.UZ()) ||
				JString.Equals(header, baa.bgq.aIa()) ||
				JString.Equals(header, baa.bgq.agr()) ||
				JString.Equals(header, baa.bgq.aCN()) ||
				JString.Equals(header, baa.bgq.aMF()) ||
				JString.Equals(header, baa.bgq.agR()) ||
				JString.Equals(header, baa.bgq.ajO());
		}

		private static bool HasBorderColor(Element header)
		{
			string bordercolor = header.GetAttribute(baa.bgq.asH());
			// Trims only to test for blank input; ParseLegacyColor does its own HTML-whitespace
			// trimming before parsing.
			return bordercolor != null && JString.Length(JString.Trim(bordercolor)) > 0 && ParseLegacyColor(bordercolor) != null;
		}

		private static bool[] FrameRuleSides(string value)
		{
			if (value == null)
			{
				return null;
			}
			// Trimmed and lower-cased; the index order follows Sides, ash() yields all false,
			// asL() and arX() all true, and unrecognised text null, which AddFrameRuleSide treats
			// as having no frame.
			string v = JString.ToLowerCase(JString.Trim(value), Locale.ENGLISH);
			if (JString.Equals(v, baa.bgq.ash()))
			{
				return new bool[4];
			}
			if (JString.Equals(v, baa.bgq.asI()))
			{
				return new bool[] { true, false, false, false };
			}
			if (JString.Equals(v, baa.bgq.asi()))
			{
				return new bool[] { false, false, true, false };
			}
			if (JString.Equals(v, baa.bgq.asJ()))
			{
				return new bool[] { true, false, true, false };
			}
			if (JString.Equals(v, baa.bgq.asj()))
			{
				return new bool[] { false, true, false, true };
			}
			if (JString.Equals(v, baa.bgq.asK()))
			{
				return new bool[] { false, false, false, true };
			}
			if (JString.Equals(v, baa.bgq.ask()))
			{
				return new bool[] { false, true, false, false };
			}
			if (JString.Equals(v, baa.bgq.asL()) || JString.Equals(v, baa.bgq.arX()))
			{
				return new bool[] { true, true, true, true };
			}
			return null;
		}

		private static string FrameRuleRules(string value)
		{
			if (value == null)
			{
				return null;
			}
			// Returns the normalised value only for five recognised words; AddRuleBorders acts
			// only on aHW(), alw() and alW(), so jB() and asl() add no edges but still count as
			// rules present.
			string v = JString.ToLowerCase(JString.Trim(value), Locale.ENGLISH);
			if (JString.Equals(v, baa.bgq.jB()) ||
				JString.Equals(v, baa.bgq.asl()) ||
				JString.Equals(v, baa.bgq.alw()) ||
				JString.Equals(v, baa.bgq.alW()) ||
				JString.Equals(v, baa.bgq.aHW()))
			{
				return v;
			}
			return null;
		}

		private static void AddRuleBorders(string attr, List<Declaration> decls)
		{
			// aHW() edges all four sides, alw() the Mm() and Mn() sides, and alW() the mb() and
			// Lg() sides, each with keyword qU().
			if (JString.Equals(attr, baa.bgq.aHW()))
			{
				foreach (string header in Sides)
				{
					AddFrameRuleSideEdge(header, baa.bgq.qU(), decls);
				}
				return;
			}
			if (JString.Equals(attr, baa.bgq.alw()))
			{
				AddFrameRuleSideEdge(baa.bgq.Mm(), baa.bgq.qU(), decls);
				AddFrameRuleSideEdge(baa.bgq.Mn(), baa.bgq.qU(), decls);
				return;
			}
			if (JString.Equals(attr, baa.bgq.alW()))
			{
				AddFrameRuleSideEdge(baa.bgq.mb(), baa.bgq.qU(), decls);
				AddFrameRuleSideEdge(baa.bgq.Lg(), baa.bgq.qU(), decls);
			}
		}

		private static void AddFrameRuleSideEdge(string attr, string value, List<Declaration> decls)
		{
			// Each edge is three declarations with the suffixes AddFrameRuleSide uses: 1px under
			// ajT(), the keyword under ahP() and INHERIT under ahp().
			decls.Add(new Declaration(baa.bgq.aho() + attr + baa.bgq.ajT(), (CssValue)CssValue.Px(1), false));
			decls.Add(new Declaration(baa.bgq.aho() + attr + baa.bgq.ahP(), (CssValue)CssValue.Keyword_(value), false));
			decls.Add(new Declaration(baa.bgq.aho() + attr + baa.bgq.ahp(), (CssValue)CssValue.INHERIT, false));
		}

		private static Element FindAncestor(Element descendant, string desiredTag)
		{
			// Starts at the parent, so an element never matches itself; returns null when no
			// ancestor has the tag.
			for (Element p = descendant.GetParentElement(); p != null; p = p.GetParentElement())
			{
				if (p.Is_(desiredTag))
				{
					return p;
				}
			}
			return null;
		}

		private static bool CollapsesWithExplicitBorder(Element table)
		{
			// Both tests read the table's inline style attribute hR(); with no such attribute the
			// result is false.
			return IsBorderCollapse(table) && HasExplicitBorderDeclaration(table);
		}

		/// <summary>
		/// Whether a bordered table without rules collapses its borders and declares
		/// its own border in inline style, so that its cells get no default border.
		/// </summary>
		public static bool CellDefaultBorderWithheld(Element table)
		{
			// Short-circuits on null; true exactly when the bordered-table else-if branch in
			// ForElement's aIa()/agr() block is skipped because of CollapsesWithExplicitBorder.
			return table != null
				&& FrameRuleRules(table.GetAttribute(baa.bgq.asA())) == null
				&& TableBorderWidth(table) > 0
				&& CollapsesWithExplicitBorder(table);
		}

		private static bool IsBorderCollapse(Element table)
		{
			string style = table.GetAttribute(baa.bgq.hR());
			if (style == null)
			{
				return false;
			}
			// Splits the lower-cased style on cP() and lets the first item named ahS() decide;
			// later repeats of that name are never seen, and items without ':' are skipped.
			foreach (string kv in JString.Split(JString.ToLowerCase(style, Locale.ENGLISH), baa.bgq.cP()))
			{
				int idx = JString.IndexOf(kv, ':');
				if (idx < 0)
				{
					continue;
				}
				string name = JString.Trim(JString.Substring(kv, 0, idx));
				string value = JString.Trim(JString.Substring(kv, idx + 1));
				if (JString.Equals(name, baa.bgq.ahS()))
				{
					return JString.Equals(value, baa.bgq.ahs());
				}
			}
			return false;
		}

		public static bool HasExplicitBorderDeclaration(Element table)
		{
			string style = table.GetAttribute(baa.bgq.hR());
			if (style == null)
			{
				return false;
			}
			foreach (string kv in JString.Split(JString.ToLowerCase(style, Locale.ENGLISH), baa.bgq.cP()))
			{
				int idx = JString.IndexOf(kv, ':');
				if (idx < 0)
				{
					continue;
				}
				string name = JString.Trim(JString.Substring(kv, 0, idx));
				// Matches the name arX() itself, or any name starting with aho() other than ahS()
				// and names starting with arW(); the first match returns true.
				if (JString.Equals(name, baa.bgq.arX()) ||
					(JString.StartsWith(name, baa.bgq.aho()) &&
					 !JString.Equals(name, baa.bgq.ahS()) &&
					 !JString.StartsWith(name, baa.bgq.arW())))
				{
					return true;
				}
			}
			return false;
		}

		private static void AddDim(Element e, string attr, string css, List<Declaration> decls)
		{
			string raw = e.GetAttribute(attr);
			if (raw == null || JString.Length(raw) == 0)
			{
				return;
			}
			// ParseDiscrete allows percentages and negative numbers; a whitespace-only value gets
			// past the length check above and yields null after trimming.
			CssValue dim = ParseDiscrete(raw);
			if (dim != null)
			{
				decls.Add(new Declaration(css, dim, false));
			}
		}

		private static void AddDimRaw(Element e, string attr, string css, List<Declaration> decls)
		{
			string raw = e.GetAttribute(attr);
			if (raw == null || JString.Length(raw) == 0)
			{
				return;
			}
			// Trimmed here because ParseDimRaw's empty check sees only the text it is given.
			CssValue dim = ParseDimRaw(JString.Trim(raw));
			if (dim != null)
			{
				decls.Add(new Declaration(css, dim, false));
			}
		}

        private static CssValue ParseDimRaw(string value)
        {
            if (JString.Length(value) == 0)
            {
                return null;
            }
            CssValue cssValue;
            try
            {
                // A Length result keeps its unit, a plain Num becomes pixels, and anything else,
                // including a parse exception, falls back to ParseDiscrete on the same text.
                cssValue = CssParser.ParseSingleValue(value);
            }
            catch (RuntimeException)
            {
                cssValue = null;
            }
            if (cssValue is CssValue.Length)
            {
                return cssValue;
            }
            if (cssValue is CssValue.Num)
            {
                return CssValue.Px(((CssValue.Num)cssValue).value);
            }
            return ParseDiscrete(value);
        }

        private static int DimensionEnd(string value)
        {
            int length = JString.Length(value);
            int i = 0;
            // Returns the index just past a leading number made of any run of '+' and '-', integer
            // digits, and a '.' only when digits follow it: '12.5px' gives 4, '12.px' gives 2,
            // '.5' gives 2 and 'px' gives -1. '+-3' passes here and then fails in ParseFloat.
            while (i < length && (JString.CharAt(value, i) == '+' || JString.CharAt(value, i) == '-'))
            {
                i++;
            }
            int start = i;
            while (i < length && JCharacter.IsDigit(JString.CharAt(value, i)))
            {
                i++;
            }
            if (i < length && JString.CharAt(value, i) == '.')
            {
                int frac = i + 1;
                int k = frac;
                while (k < length && JCharacter.IsDigit(JString.CharAt(value, k)))
                {
                    k++;
                }
                if (k > frac)
                {
                    i = k;
                }
            }
            // At least one digit is required before or after the point; with neither, i never
            // moves past start.
            if (i <= start)
            {
                return -1;
            }
            return i;
        }

        private static void AddDim(Element e, string attr, string altAttr, string css, List<Declaration> decls)
        {
            string raw = e.GetAttribute(attr);
            // The fallback attribute is used only when the first is absent, not when it is empty;
            // negative and non-length results are dropped.
            if (raw == null)
            {
                raw = e.GetAttribute(altAttr);
            }
            if (raw == null)
            {
                return;
            }
            CssValue cssValue = ParseDim(raw);
            if (!(cssValue is CssValue.Length) || ((CssValue.Length)cssValue).value < 0f)
            {
                return;
            }
            decls.Add(new Declaration(css, cssValue, false));
        }

        private static bool IsOutOfRange(float dim)
        {
            // ParseDim and ParseDiscrete reject magnitudes beyond this bound before building a
            // value.
            return JMath.Abs(dim) > 2.1474836e+09f;
        }

        private static CssValue ParseDim(string value)
        {
            // Only the numeric prefix is used and any suffix, '%' included, is ignored, so '50%'
            // and '50px' both give 50px; a prefix ParseFloat rejects yields null.
            string trim = JString.Trim(value);
            int end = DimensionEnd(trim);
            if (end < 0)
            {
                return null;
            }
            try
            {
                float f = JFloat.ParseFloat(JString.Substring(trim, 0, end));
                return IsOutOfRange(f) ? null : CssValue.Px(f);
            }
            catch (NumberFormatException)
            {
                return null;
            }
        }

        private static CssValue ParseDiscrete(string value)
        {
            string text = JString.Trim(value);
            // Text ending with YH() is rejected outright.
            if (JString.EndsWith(text, baa.bgq.YH()))
            {
                return null;
            }
            int end = DimensionEnd(text);
            if (end < 0)
            {
                return null;
            }
            try
            {
                float number = JFloat.ParseFloat(JString.Substring(text, 0, end));
                if (IsOutOfRange(number))
                {
                    return null;
                }
                // Only a '%' directly after the number makes a percentage: '50%' gives 50 percent,
                // while '50 %' and '50em' give 50px.
                if (end < JString.Length(text) && JString.CharAt(text, end) == '%')
                {
                    return CssValue.Percent(number);
                }
                return CssValue.Px(number);
            }
            catch (NumberFormatException)
            {
                return null;
            }
        }

        private static CssValue ParseDiscreteType(string value)
        {
            string text = JString.Trim(value);
            try
            {
                int start = 3;
                int level;
                // Text starting with eY() or bX() is an offset from level 3 read from the integer
                // after its first character; anything else is an absolute level. Clamping to 1..7
                // then indexes the table, so '5' gives 24px, '9' gives 48px and '0' gives 10px.
                if (JString.StartsWith(text, baa.bgq.eY()))
                {
                    level = start + JInteger.ParseInt(JString.Substring(text, 1));
                }
                else if (JString.StartsWith(text, baa.bgq.bX()))
                {
                    level = start - JInteger.ParseInt(JString.Substring(text, 1));
                }
                else
                {
                    level = JInteger.ParseInt(text);
                }
                level = JMath.Max(1, JMath.Min(7, level));
                return CssValue.Px(new float[] { 10f, 13f, 16f, 18f, 24f, 32f, 48f }[level - 1]);
            }
            catch (NumberFormatException)
            {
                return null;
            }
        }

        private static void AddFirstChildHints(Element e, string tag, List<Declaration> decls)
        {
            // Only an aMD() element that is the first aMD() element child of an aMc() parent
            // receives these hints.
            if (!JString.Equals(tag, baa.bgq.aMD()))
            {
                return;
            }
            Element node_Parent = e.GetParentElement();
            if (node_Parent == null || !JString.Equals(node_Parent.GetTagName(), baa.bgq.aMc()) || !IsFirstMatchingChild(node_Parent, e))
            {
                return;
            }
            decls.Add(new Declaration(baa.bgq.jb(), (CssValue)CssValue.Keyword_(baa.bgq.alR()), false));
            // The ajo() keyword depends only on whether the parent has the qm() attribute,
            // whatever its value.
            string float_Horizontal = node_Parent.HasAttribute(baa.bgq.qm()) ? baa.bgq.apm() : baa.bgq.apM();
            decls.Add(new Declaration(baa.bgq.ajo(), (CssValue)CssValue.Keyword_(float_Horizontal), false));
            decls.Add(new Declaration(baa.bgq.aKi(), (CssValue)CssValue.Keyword_(baa.bgq.aKJ()), false));
        }

        private static bool IsFirstMatchingChild(Element node, Element optsPlace)
        {
            // Non-element children and elements with other tags are skipped; the first aMD() child
            // decides by reference comparison, so any later aMD() child gets false.
            for (int i = 0; i < node.GetChildCount(); i++)
            {
                Node child = node.GetChild(i);
                if (!(child is Element) || !JString.Equals(((Element)child).GetTagName(), baa.bgq.aMD()))
                {
                    continue;
                }
                return child == optsPlace;
            }
            return false;
        }

        private static string CanonicalScope(string value)
        {
            string trimmedScope = JString.Trim(value);
            // The first five checks are exact and case-sensitive on the trimmed value and rename
            // it; only then is the value lower-cased and kept as is when it is one of four words,
            // otherwise null.
            if (JString.Equals(trimmedScope, baa.bgq.lO()))
            {
                return baa.bgq.akC();
            }
            if (JString.Equals(trimmedScope, baa.bgq.Ut()))
            {
                return baa.bgq.api();
            }
            if (JString.Equals(trimmedScope, baa.bgq.UO()))
            {
                return baa.bgq.apj();
            }
            if (JString.Equals(trimmedScope, baa.bgq.UW()))
            {
                return baa.bgq.apk();
            }
            if (JString.Equals(trimmedScope, baa.bgq.qq()))
            {
                return baa.bgq.apL();
            }
            string lowerScope = JString.ToLowerCase(trimmedScope, Locale.ENGLISH);
            if (JString.Equals(lowerScope, baa.bgq.aMr()) ||
                JString.Equals(lowerScope, baa.bgq.jT()) ||
                JString.Equals(lowerScope, baa.bgq.je()) ||
                JString.Equals(lowerScope, baa.bgq.jB()))
            {
                return lowerScope;
            }
            return null;
        }

        private static void AddColor(string color, string target, List<Declaration> decls)
        {
            // Missing attributes are skipped; ParseLegacyColor decides whether the value adds a
            // declaration.
            if (color == null)
            {
                return;
            }
            CssValue parsed = ParseLegacyColor(color);
            if (parsed != null)
            {
                decls.Add(new Declaration(target, parsed, false));
            }
        }

        /// <summary>
        /// Parses a legacy HTML colour attribute value into a colour value.
        /// Returns <c>null</c> for an empty value or for the keyword that means no colour.
        /// </summary>
        public static CssValue ParseLegacyColor(string s)
        {
            if (s == null || JString.Length(s) == 0)
            {
                return null;
            }
            // Named colours are tried on the HTML-whitespace-trimmed text before any hex handling,
            // and a non-null lookup result wins.
            string colorcode = NormalizeColorCode(s);
            if (JString.EqualsIgnoreCase(colorcode, baa.bgq.ajb()))
            {
                return null;
            }
            int? namedColour = CssColors.ByName(colorcode);
            if (namedColour != null)
            {
                return CssValue.Color_(namedColour.Value);
            }
            // The four-character form, '#' plus three hex digits, widens each digit by 17, so
            // '#1a3' gives 17, 170 and 51; without the '#', three digits take the general path and
            // '123' gives 1, 2 and 3.
            if (JString.Length(colorcode) == 4 &&
                JString.CharAt(colorcode, 0) == '#' &&
                IsHexDigit(JString.CharAt(colorcode, 1)) &&
                IsHexDigit(JString.CharAt(colorcode, 2)) &&
                IsHexDigit(JString.CharAt(colorcode, 3)))
            {
                return CssValue.Color_(CssColors.Pack(
                    255,
                    JCharacter.Digit(JString.CharAt(colorcode, 1), 16) * 17,
                    JCharacter.Digit(JString.CharAt(colorcode, 2), 16) * 17,
                    JCharacter.Digit(JString.CharAt(colorcode, 3), 16) * 17));
            }
            // Replace invalid digits with zeros and zero-pad to a multiple of three.
            StringBuilder packValue = new StringBuilder(JString.Length(colorcode));
            int index = 0;
            while (index < JString.Length(colorcode))
            {
                // Walks by code point so that a character outside the basic plane is replaced by
                // the abm() text as one unit rather than as two surrogates.
                int codepoint = JString.CodePointAt(colorcode, index);
                if (codepoint > 0xFFFF)
                {
                    packValue.Append(baa.bgq.abm());
                }
                else
                {
                    packValue.Append((char)codepoint);
                }
                index += JCharacter.CharCount(codepoint);
            }
            // Capped at 128 characters before the '#' is removed, so a '#' prefix counts toward
            // the cap.
            if (packValue.Length() > 128)
            {
                packValue.SetLength(128);
            }
            if (packValue.Length() > 0 && packValue.CharAt(0) == '#')
            {
                packValue.DeleteCharAt(0);
            }
            for (int j = 0; j < packValue.Length(); j++)
            {
                if (!IsHexDigit(packValue.CharAt(j)))
                {
                    packValue.SetCharAt(j, '0');
                }
            }
            while (packValue.Length() == 0 || packValue.Length() % 3 != 0)
            {
                packValue.Append('0');
            }
            // Keep the last eight digits of each component, drop leading zeros shared
            // by all components while they are longer than two digits, then keep the
            // first two digits of each.
            int componentLength = packValue.Length() / 3;
            // Example: '#12345' becomes '12345', pads to '123450' and splits into '12', '34' and
            // '50'.
            string[] components = new string[3]
            {
                packValue.Substring(0, componentLength),
                packValue.Substring(componentLength, 2 * componentLength),
                packValue.Substring(2 * componentLength)
            };
            // Components longer than eight characters keep only their last eight.
            if (componentLength > 8)
            {
                for (int k = 0; k < 3; k++)
                {
                    components[k] = JString.Substring(components[k], componentLength - 8);
                }
                componentLength = 8;
            }
            // Example: '00aa00bb00cc' splits into '00aa', '00bb' and '00cc'; the shared leading
            // zeros are stripped to 'aa', 'bb' and 'cc', giving 170, 187 and 204.
            while (componentLength > 2 && JString.CharAt(components[0], 0) == '0' && JString.CharAt(components[1], 0) == '0' && JString.CharAt(components[2], 0) == '0')
            {
                for (int l = 0; l < 3; l++)
                {
                    components[l] = JString.Substring(components[l], 1);
                }
                componentLength--;
            }
            // Longer components are cut to their first two digits, which keeps each channel within
            // 0..255.
            if (componentLength > 2)
            {
                for (int m = 0; m < 3; m++)
                {
                    components[m] = JString.Substring(components[m], 0, 2);
                }
            }
            // By now every character is a hex digit and each component has one or two digits, so
            // ParseInt cannot fail; one-digit components are not widened, unlike in the '#'
            // three-digit path.
            return CssValue.Color_(CssColors.Pack(
                255,
                JInteger.ParseInt(components[0], 16),
                JInteger.ParseInt(components[1], 16),
                JInteger.ParseInt(components[2], 16)));
        }

        private static bool IsHexDigit(char value)
        {
            // Accepts ASCII hex digits only, in either case.
            if (value < '0' || value > '9')
            {
                if (value < 'a' || value > 'f')
                {
                    return value >= 'A' && value <= 'F';
                }
            }
            return true;
        }

        private static string NormalizeColorCode(string value)
        {
            // Strips only the five characters IsHtmlWhitespace accepts, so other control
            // characters stay in the text and later become '0' digits.
            int beginIdx = 0;
            int endIdx = JString.Length(value);
            while (beginIdx < endIdx && IsHtmlWhitespace(JString.CharAt(value, beginIdx)))
            {
                beginIdx++;
            }
            while (endIdx > beginIdx && IsHtmlWhitespace(JString.CharAt(value, endIdx - 1)))
            {
                endIdx--;
            }
            return JString.Substring(value, beginIdx, endIdx);
        }

        private static bool IsHtmlWhitespace(char value)
        {
            return value == ' ' || value == '\t' || value == '\n' || value == '\f' || value == '\r';
        }

        /// <summary>
        /// The fixed side order shared by frame specs, border keyword arrays and every loop that
        /// builds per-side property names.
        /// </summary>
        private static readonly string[] Sides = new string[] { baa.bgq.Mm(), baa.bgq.Lg(), baa.bgq.Mn(), baa.bgq.mb() };
    }
}
