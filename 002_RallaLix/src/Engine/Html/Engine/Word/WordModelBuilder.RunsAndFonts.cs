using RallaLix.Awt;
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Html.Engine;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Html.Engine.Dom;
using RallaLix.Engine.Html.Engine.Layout;
using RallaLix.Engine.Html.Engine.Paged;
using RallaLix.Engine.Html.Engine.Word;
using static RallaLix.Engine.Html.Engine.Word.WordModel;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Word
{
	public sealed partial class WordModelBuilder
	{
		/// <summary>
		/// Property, element and attribute names, font features, and the Word values (font
		/// families, ligature, number and alignment settings, fields, charsets) they map to.
		/// </summary>
		private static class LocaleKeys
		{
			/// <summary>Never filled: the members read from here are hidden strings.</summary>
			private static string[] slots;

			internal static string Word_LineSeparator => slots[0];
			internal static string Field_PAGE => slots[1];
			internal static string Field_NUMPAGES => slots[2];
			internal static string Time_LocalTimeToBuilder_out0 => slots[3];
			public const string Font_family = "font-family";
			internal static string Font_Family_COURIER => slots[4];
			internal static string Font_Family_SANS_SERIF => slots[5];
			internal static string Font_Family_SERIF => slots[6];
			internal static string Font_Family_SYMBOL => slots[7];
			internal static string Font_Family_wingdings => slots[8];
			public const string Font_Family_COURIER_NEW = "Courier New";
			internal static string Regex_Pattern_UNICODE_CHARACTER_CLASS => slots[9];
			internal static string AWT_Dialog_INPUT_METHODS => slots[10];
			internal static string Awt_AWT_Dialog_INPUT_METHODS => slots[11];
			internal static string FontFamily_sansserif => slots[12];
			internal static string FontFamily_sserif => slots[13];
			internal static string Html_Language_GO => slots[14];
			internal static string FontFamily_serif => slots[15];
			internal static string FontFamily_monospaced => slots[16];
			internal static string Awt_Dialog_MONOSPACED => slots[17];
			internal static string Pdf_Pdf_ZAPF => slots[18];
			internal static string Pdf_Pdf_ff_FF_CALIBRI => slots[19];
			public const string Color = "color";
			public const string Letter_spacing = "letter-spacing";
			public const string CSS_Direction = "direction";
			public const string CSSValue_rtl = "rtl";
			public const string Empty = "";
			internal static string Ligatures => slots[20];
			internal static string Discretionary_ligatures => slots[21];
			internal static string Historical_ligatures => slots[22];
			internal static string Contextual_ligatures => slots[23];
			internal static string Logout_Idsbyuidtmwy => slots[24];
			internal static string Logout_Qidsbyuidkftmwy => slots[25];
			internal static string Account_Id0bycidtmwy => slots[26];
			internal static string CHARSETS_EUC_KR => slots[27];
			internal static string Logout_Skcmpwy => slots[28];
			internal static string Lining_nums => slots[29];
			internal static string Oldstyle_nums => slots[30];
			internal static string Proportional_nums => slots[31];
			internal static string Tabular_nums => slots[32];
			internal static string Account_Ydionbkinhman => slots[33];
			internal static string Information_audits_Id => slots[34];
			internal static string Information_audits_POSCID0AI_lgwlyhmnwknyawqdga_id1 => slots[35];
			internal static string Information_audits_lgwlyuj0yid1ckbgk => slots[36];
			internal static string Information_audits_id1liybgk => slots[37];
			internal static string Information_audits_wnwwzy3q => slots[38];
			internal static string Information_audits_id1vbi4lyudgls => slots[39];
			internal static string Information_audits_wnwwzykkmgks => slots[40];
			internal static string Information_is_ordinal_rules_Id => slots[41];
			internal static string Baseline => slots[42];
			internal static string Status_Power_Properties_Id => slots[43];
			internal static string Accountaccountid0vmndyy2f3qvms => slots[44];
			internal static string Report_Engine_Html_Engine_Word_WordModelBuilder_1 => slots[45];
			internal static string Charset => slots[46];
			internal static string Amqpcodec_Signature_WRITECHARS => slots[47];
			internal static string Pdf_Pdf_Charset => slots[48];
			internal static string Windows_1252 => slots[49];
			public const string Background_color = "background-color";
			public const string Text_decoration = "text-decoration";
			public const string UNDERLINE = "underline";
			public const string Line_through = "line-through";
			internal static string Amqpcodec_Code_A => slots[50];
			public const string Href = "href";
			public const string Id = "id";
			public const string Name = "name";

			internal static class Language
			{
				internal static string SCRIPT_1 => slots[51];
				internal static string D => slots[52];
			}

			internal static class Common
			{
				internal static string ALL => slots[53];
				internal static string U => slots[54];
			}

			internal static class Charsets
			{
				internal static string SHIFT_JIS_A3 => slots[55];
			}

			internal static class Accountaccount3
			{
				internal static string Ktwy3 => slots[56];
			}
		}

		/// <summary>
		/// Returns the text of a fragment in logical order. Inline content is laid out into visual order,
		/// with an odd bidi level marking a run reversed; run-based output keeps logical order and lets the
		/// consumer reorder by level, so a reversed run is restored to logical order here.
		/// </summary>
		public static List<InlineFragment> LogicalOrder(List<InlineFragment> visual)
		{
			// Scanning collects the deepest level and the lowest odd level. Reversal only ever
			// starts at an odd level, so with levels that are all even (say all 2) the loop below
			// does not run and the copy keeps its order.
			int maxLevel = 0;
			int firstRtl = int.MaxValue;
			foreach (InlineFragment fragment in visual)
			{
				maxLevel = JMath.Max(maxLevel, fragment.bidiLevel);
				if ((fragment.bidiLevel & 1) == 1)
				{
					firstRtl = JMath.Min(firstRtl, fragment.bidiLevel);
				}
			}
			// Purely left-to-right input is returned as the same list, not a copy.
			if (maxLevel == 0)
			{
				return visual;
			}
			// The work is done on a copy so that the caller's visual list is left untouched.
			List<InlineFragment> logical = new ArrayList<InlineFragment>(visual);
			// For each level from the lowest odd one up to the deepest, every maximal stretch at
			// or above that level is reversed. For example, levels A0 B1 C1 D2 give A D C B at
			// level 1 and are unchanged at level 2, since D stands alone there.
			for (int level = firstRtl; level <= maxLevel; level++)
			{
				int i = 0;
				while (i < logical.Size())
				{
					if (logical.Get(i).bidiLevel < level)
					{
						i++;
						continue;
					}
					int j = i;
					while (j < logical.Size() && logical.Get(j).bidiLevel >= level)
					{
						j++;
					}
					// SubList is a view, so reversing it reorders the copy in place.
					Collections.Reverse(logical.SubList(i, j));
					i = j;
				}
			}
			return logical;
		}

		/// <summary>Appends a margin as a tiny space run whose letter spacing carries the margin's width,
		/// less five twips. Skipped when the margin is below half a unit.</summary>
		private void AppendIndent(Line line, float marginPoints)
		{
			if (marginPoints < 0.5f)
			{
				return;
			}
			RunProps p = new RunProps();
			// A size of 2 half-points keeps the carrier space tiny, so the width comes almost
			// entirely from the letter spacing.
			p.size = 2;
			// This is clamped at zero, so a margin just over half a unit never produces negative
			// spacing.
			p.letterSpacing = JMath.Max(0, ToTwips(marginPoints) - 5);
			line.items.Add(new Text(NoBreakSpace, p));
		}

		/// <summary>
		/// A block keeps its own paragraphs when it is a table or a page break, when the engine laid it
		/// out over more than one line, or when a child block is not an atomic inline, is a page break or
		/// itself keeps its own paragraphs.
		/// </summary>
		private bool IsBlockLike(BlockBox box)
		{
			if (box.kind == BlockBox.Kind.TABLE || this.IsCaptured(box) || box.lines.Size() > 1)
			{
				return true;
			}
			foreach (Box child in box.GetChildren())
			{
				if (child is BlockBox)
				{
					if (!((BlockBox)child).atomicInline || this.IsCaptured(child) || IsBlockLike((BlockBox)child))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Flattens an inline-like block into a text line: its left margin, its content and its right margin.
		/// </summary>
		private void FlattenBlock(BlockBox block, Line line, BlockBox container, float top)
		{
			AppendIndent(line, block.margin.left);
			FlattenFragments(block, line, container, top);
			AppendIndent(line, block.margin.right);
		}

		/// <summary>Flattens a block's line boxes, images and nested inline blocks into the line, recursing into nested blocks.</summary>
		private void FlattenFragments(BlockBox block, Line line, BlockBox container, float top)
		{
			// Identity set of nested blocks already flattened through a fragment. The loop over
			// children at the end skips them, so their text is not emitted twice.
			Set<Box> handled = Collections.NewSetFromMap(new IdentityHashMap<Box, bool?>());
			bool first = true;
			foreach (LineBox area in block.lines)
			{
				if (!first)
				{
					// Each line box after the first is preceded by a line separator carrying the
					// style of the text before it, so the break does not start a run with a
					// different style.
					AppendText(line, LocaleKeys.Word_LineSeparator, LastTextProps(line));
				}
				first = false;
				foreach (InlineFragment fragment in area.fragments)
				{
					if (fragment.text != null && !JString.IsEmpty(fragment.text))
					{
						ComputedStyle style = fragment.box != null && fragment.box.style != null ? fragment.box.style : block.style;
						Font textFont = fragment.font != null ? fragment.font : htmlEngine.GetFontResolver().Resolve(style);
						AppendText(line, FragmentText(fragment), BuildRunProps(style, textFont, fragment, 0, block));
						continue;
					}
					if (fragment.text == null && fragment.box is ReplacedBox && !this.IsCaptured(fragment.box) && CheckableInputType((ReplacedBox)fragment.box) == null && !IsFormControl((ReplacedBox)fragment.box))
					{
						WordModel.Image image = InlineImage((ReplacedBox)fragment.box);
						if (image != null)
						{
							// The image is positioned against the bottom of its border box,
							// measured from the line top.
							float descent = fragment.box.BorderTop() + fragment.box.BorderHeight();
							image.props = BuildRunProps(container.style, null, fragment, top - descent, container);
							AppendIndent(line, fragment.box.margin.left);
							line.items.Add(image);
							AppendIndent(line, fragment.box.margin.right);
						}
						continue;
					}
					// Add returns false for a block already flattened, which guards against a
					// block appearing in more than one fragment.
					if (fragment.text == null && fragment.box is BlockBox && !this.IsCaptured(fragment.box) && handled.Add(fragment.box))
					{
						AppendIndent(line, fragment.box.margin.left);
						FlattenFragments((BlockBox)fragment.box, line, container, top);
						AppendIndent(line, fragment.box.margin.right);
					}
				}
			}
			// Child blocks that no fragment referenced are still flattened, after all the line
			// boxes.
			foreach (Box child in block.GetChildren())
			{
				if (child is BlockBox && !handled.Contains(child))
				{
					FlattenFragments((BlockBox)child, line, container, top);
				}
			}
		}

		/// <summary>A fragment's text as the document's painter resolves it, or the text the engine
		/// formatted when the painter resolves none.</summary>
		private string FragmentText(InlineFragment fragment)
		{
			string resolved = renderedDocument.GetPainter().ResolvedText(fragment);
			return resolved != null ? resolved : fragment.text;
		}

		/// <summary>The run properties of the last item on a line that carries any, or fresh properties
		/// when none does.</summary>
		private static RunProps LastTextProps(Line line)
		{
			for (int i = line.items.Size() - 1; i >= 0; i--)
			{
				if (line.items.Get(i).props != null)
				{
					return line.items.Get(i).props;
				}
			}
			return new RunProps();
		}

		/// <summary>
		/// Appends flattened text to a Word line, writing a field where the text holds one of the
		/// two field markers.
		/// </summary>
		private static void AppendText(Line line, string text, RunProps props)
		{
			// Lowercasing comes before field splitting, so the text pieces on either side of a
			// field are already lowercased.
			if (props != null && props.lowercase)
			{
				text = JString.ToLowerCase(text, Locale.ROOT);
			}
			// Markers are single characters. The text is split at each one, and the parts between
			// them recurse; those parts hold no markers, so the recursion is one level deep.
			if (JMath.Max(JString.IndexOf(text, JString.CharAt(PageNumberMarker, 0)), JString.IndexOf(text, JString.CharAt(PageCountMarker, 0))) >= 0)
			{
				StringBuilder buffer = new StringBuilder();
				for (int i = 0; i < JString.Length(text); i++)
				{
					char c = JString.CharAt(text, i);
					if (c == JString.CharAt(PageNumberMarker, 0) || c == JString.CharAt(PageCountMarker, 0))
					{
						if (buffer.Length() > 0)
						{
							AppendText(line, buffer.ToString(), props);
							buffer.SetLength(0);
						}
						RunProps fieldProps = props;
						// A field takes the style of the last styled item already on the line, and
						// the caller's props only when the line is empty.
						RunProps after = LastTextProps(line);
						if (!line.items.IsEmpty() && after != null)
						{
							fieldProps = after;
						}
						line.items.Add(new Field(c == JString.CharAt(PageNumberMarker, 0) ? LocaleKeys.Field_PAGE : LocaleKeys.Field_NUMPAGES, LocaleKeys.Time_LocalTimeToBuilder_out0, fieldProps));
					}
					else
					{
						buffer.Append(c);
					}
				}
				if (buffer.Length() > 0)
				{
					AppendText(line, buffer.ToString(), props);
				}
				return;
			}
			if (!line.items.IsEmpty())
			{
				Inline last = line.items.Get(line.items.Size() - 1);
				// Consecutive text with equal props is merged into one run rather than adding a
				// new one.
				if (last is Text && last.props.SameAs(props))
				{
					((Text)last).text = ((Text)last).text + text;
					return;
				}
			}
			line.items.Add(new Text(text, props));
		}

		/// <summary>Builds one font's description: its PANOSE classification, its pitch, the document family
		/// it falls under, and the alternate font name for that family.</summary>
		private FontInfo BuildFontInfo(string name, Font font, ComputedStyle style)
		{
			FontInfo info = new FontInfo();
			FontResolver resolver = htmlEngine.GetFontResolver();
			info.panose = resolver.PanoseOf(font);
			info.fixedPitch = resolver.IsMonospaced(font);
			CssValue familyValue = style == null ? null : style.Get(LocaleKeys.Font_family);
			string specified = style == null ? null : FamilyName(familyValue);
			if (specified != null)
			{
				info.family = specified;
			}
			else
			{
				if (info.fixedPitch)
				{
					info.family = LocaleKeys.Font_Family_COURIER;
				}
				else
				{
					if (info.panose != null)
					{
						info.family = ClassificationFamily(info.panose);
					}
				}
			}
			// A Courier family implies fixed pitch even when the resolver reports a proportional
			// font.
			info.fixedPitch = info.fixedPitch || JString.Equals(info.family, LocaleKeys.Font_Family_COURIER);
			string replacement = JString.Equals(info.family, LocaleKeys.Font_Family_SANS_SERIF) ? LocaleKeys.Language.SCRIPT_1 : JString.Equals(info.family, LocaleKeys.Font_Family_SERIF) ? LocaleKeys.Regex_Pattern_UNICODE_CHARACTER_CLASS : JString.Equals(info.family, LocaleKeys.Font_Family_COURIER) ? LocaleKeys.Font_Family_COURIER_NEW : null;
			// No alternate name is recorded when it would only repeat the font's own name,
			// compared without regard to case.
			info.altName = replacement != null && !JString.EqualsIgnoreCase(replacement, name) ? replacement : null;
			return info;
		}

		/// <summary>The document family a CSS font-family value asks for through the first generic name
		/// it knows; <c>null</c> when none is named.</summary>
		private static string FamilyName(CssValue value)
		{
			if (value == null)
			{
				return null;
			}
			// A single value is treated as a one-item list. Only keywords are checked, and the
			// first recognised generic name wins.
			foreach (CssValue item in value is CssValue.ValueList ? ((CssValue.ValueList)value).items : Collections.SingletonList<CssValue>(value))
			{
				if (item is CssValue.Keyword)
				{
					string name = JString.Trim(((CssValue.Keyword)item).Lower());
					if (JString.Equals(name, LocaleKeys.AWT_Dialog_INPUT_METHODS) || JString.Equals(name, LocaleKeys.Awt_AWT_Dialog_INPUT_METHODS) || JString.Equals(name, LocaleKeys.FontFamily_sansserif) || JString.Equals(name, LocaleKeys.FontFamily_sserif))
					{
						return LocaleKeys.Font_Family_SANS_SERIF;
					}
					if (JString.Equals(name, LocaleKeys.Html_Language_GO) || JString.Equals(name, LocaleKeys.FontFamily_serif))
					{
						return LocaleKeys.Font_Family_SERIF;
					}
					if (JString.Equals(name, LocaleKeys.FontFamily_monospaced) || JString.Equals(name, LocaleKeys.Awt_Dialog_MONOSPACED))
					{
						return LocaleKeys.Font_Family_COURIER;
					}
					if (JString.Equals(name, LocaleKeys.Pdf_Pdf_ZAPF))
					{
						return LocaleKeys.Font_Family_SYMBOL;
					}
					if (JString.Equals(name, LocaleKeys.Pdf_Pdf_ff_FF_CALIBRI))
					{
						return LocaleKeys.Font_Family_wingdings;
					}
				}
			}
			return null;
		}

		/// <summary>The document family a font falls under by its PANOSE classification; the default family
		/// when the design speaks no other family.</summary>
		private static string ClassificationFamily(sbyte[] panose)
		{
			// PANOSE byte 0 is the family kind (2 is Latin text), byte 1 is the serif style (11 to
			// 15 are sans-serif), and byte 3 is the proportion (9 is monospaced). Monospace is
			// tested first, so it wins over the serif style.
			switch (panose[0])
			{
				case 2:
				{
					if (panose[3] == 9)
					{
						return LocaleKeys.Font_Family_COURIER;
					}
					if (panose[1] >= 11 && panose[1] <= 15)
					{
						return LocaleKeys.Font_Family_SANS_SERIF;
					}
					if (panose[1] >= 2 && panose[1] <= 10)
					{
						return LocaleKeys.Font_Family_SERIF;
					}
					return LocaleKeys.Language.D;
				}

				case 3:
				{
					return LocaleKeys.Font_Family_SYMBOL;
				}

				case 4:
				case 5:
				{
					return LocaleKeys.Font_Family_wingdings;
				}

				default:
				{
					return LocaleKeys.Language.D;
				}
			}
		}

		private RunProps BuildRunProps(ComputedStyle style, Font font, InlineFragment fragment, float position, BlockBox container)
		{
			RunProps props = new RunProps();
			props.kern = htmlEngine.IsKerning();
			if (font != null)
			{
				props.font = htmlEngine.GetFontResolver().DocumentFamily(font);
				// Font info is built once per document family name. The first style that reaches
				// it decides the family and alternate name.
				if (props.font != null && !document.fonts.ContainsKey(props.font))
				{
					document.fonts.Put(props.font, BuildFontInfo(props.font, font, style));
				}
				if (props.font != null)
				{
					FontInfo info = document.fonts.Get(props.font);
					RegisterEmbedded(info, font);
				}
				// Size in half-points, at least 2. Scale makes up the rounding: 10.3 points gives
				// size round(20.6) = 21 and scale round(100 * 20.6 / 21) = 98. A result within 1
				// of 100 is stored as exactly 100.
				float points = font.GetSize2D() * effectiveTwipsPerPx / 20f;
				props.size = JMath.Max(2, JMath.Round(points * 2f));
				int horizontal = JMath.Round(100f * points * 2f / props.size);
				props.scale = JMath.Abs(horizontal - 100) < 1 ? 100 : horizontal;
				props.bold = font.IsBold();
				props.italic = font.IsItalic();
			}
			if (style != null)
			{
				// Style bold and italic are ORed with the font's own flags, so either source can
				// switch them on.
				props.bold |= style.IsBold();
				props.italic |= style.IsItalic();
				props.smallCaps = style.IsSmallCaps();
				if (font is FeatureFont)
				{
					// Features run after the kerning default above and overwrite it with the
					// font's own setting.
					ApplyFeatures(props, (FeatureFont)font);
				}
				props.color = RgbOrDefault(style.Color(LocaleKeys.Color), 0);
				float spacing = style.Length(LocaleKeys.Letter_spacing, 0f, 0f);
				if (spacing != 0f)
				{
					props.letterSpacing = ToTwips(spacing);
				}
				props.rtl = style.Is_(LocaleKeys.CSS_Direction, LocaleKeys.CSSValue_rtl);
			}
			// The baseline offset is rounded to whole units; zero leaves the run on the baseline.
			props.position = JMath.Round(position * effectiveTwipsPerPx / 10f);
			if (fragment != null)
			{
				ApplyPaint(fragment, container, props);
				props.href = LinkHref(fragment);
			}
			return props;
		}

		/// <summary>Maps the features a font has switched on onto the run's properties: kerning, ligatures,
		/// number form and spacing, the first style set, contextual alternates, small caps and vertical
		/// alignment.</summary>
		private static void ApplyFeatures(RunProps props, FeatureFont font)
		{
			props.kern = font.Kerning();
			string lig = (font.IsOn(LocaleKeys.Ligatures) ? LocaleKeys.Common.ALL : LocaleKeys.Empty) + (font.IsOn(LocaleKeys.Discretionary_ligatures) ? LocaleKeys.Logout_Idsbyuidtmwy : LocaleKeys.Empty) + (font.IsOn(LocaleKeys.Historical_ligatures) ? LocaleKeys.Logout_Qidsbyuidkftmwy : LocaleKeys.Empty) + (font.IsOn(LocaleKeys.Contextual_ligatures) ? LocaleKeys.Account_Id0bycidtmwy : LocaleKeys.Empty);
			if (JString.Equals(lig, LocaleKeys.CHARSETS_EUC_KR))
			{
				props.ligatures = LocaleKeys.Logout_Skcmpwy;
			}
			else
			{
				if (!JString.IsEmpty(lig))
				{
					props.ligatures = JCharacter.ToLowerCase(JString.CharAt(lig, 0)) + JString.Substring(lig, 1);
				}
			}
			props.numForm = font.IsOn(LocaleKeys.Lining_nums) ? LocaleKeys.Account_Ydionbkinhman : font.IsOn(LocaleKeys.Oldstyle_nums) ? LocaleKeys.Common.U : null;
			props.numSpacing = font.IsOn(LocaleKeys.Proportional_nums) ? LocaleKeys.Charsets.SHIFT_JIS_A3 : font.IsOn(LocaleKeys.Tabular_nums) ? LocaleKeys.Accountaccount3.Ktwy3 : null;
			// Only the first style set switched on, from 1 to 20, is kept.
			for (int i = 1; i <= 20 && props.styleSet == 0; i++)
			{
				if (font.IsOn(i < 10 ? LocaleKeys.Information_audits_Id + i : LocaleKeys.Information_audits_POSCID0AI_lgwlyhmnwknyawqdga_id1 + i))
				{
					props.styleSet = i;
				}
			}
			props.contextualAlternates = font.IsOn(LocaleKeys.Information_audits_lgwlyuj0yid1ckbgk);
			// Small caps from a feature also lowercases the text when the companion feature is
			// both on and present in the font.
			if (HasFeature(font, LocaleKeys.Information_audits_id1liybgk) || HasFeature(font, LocaleKeys.Information_audits_wnwwzy3q))
			{
				props.smallCaps = true;
				props.lowercase = HasFeature(font, LocaleKeys.Information_audits_id1vbi4lyudgls) || HasFeature(font, LocaleKeys.Information_audits_wnwwzykkmgks);
			}
			props.vertAlign = HasFeature(font, LocaleKeys.Information_is_ordinal_rules_Id) ? LocaleKeys.Baseline : HasFeature(font, LocaleKeys.Status_Power_Properties_Id) ? LocaleKeys.Accountaccountid0vmndyy2f3qvms : null;
		}

		private static bool HasFeature(FeatureFont font, string feature)
		{
			// A feature counts only when it is both requested and supported by the font.
			return font.IsOn(feature) && font.HasFeature(feature);
		}

		/// <summary>
		/// Embeds the program of a font face once per font name and style, within the size budget the
		/// runtime properties configure, and records the code page the face's signature covers.
		/// </summary>
		private void RegisterEmbedded(FontInfo info, Font font)
		{
			// Each font name and style is handled once per builder. A repeat returns before any
			// budget lookup or embedding.
			if (info == null || !usedBookmarkNames.Add(font.GetFontName() + LocaleKeys.Report_Engine_Html_Engine_Word_WordModelBuilder_1 + font.GetStyle()))
			{
				return;
			}
			// The budget is read lazily; MinValue means not yet read. It becomes 0 or 10485760 for
			// the two recognised settings, or -1 for anything else, and -1 turns embedding off.
			if (currentElementId == long.MinValue)
			{
				Properties runtime = htmlEngine.GetFontResolver().FontCache().fileCache.runtimeProperties;
				string configured = runtime == null ? null : runtime.GetProperty(LocaleKeys.Charset);
				currentElementId = JString.EqualsIgnoreCase(LocaleKeys.Logout_Skcmpwy, configured) ? 0 : JString.EqualsIgnoreCase(LocaleKeys.Amqpcodec_Signature_WRITECHARS, configured) ? 10485760 : -1;
			}
			if (currentElementId < 0)
			{
				return;
			}
			FontResolver.EmbeddableFace face = htmlEngine.GetFontResolver().EmbeddableFace_(font, currentElementId);
			if (face != null)
			{
				// Slot index: bit 1 is bold and bit 2 is italic, giving 0 to 3. The first face
				// found for a slot is kept.
				int variant = (face.bold != false ? 1 : 0) | (face.italic ? 2 : 0);
				if (info.embedded[variant] == null)
				{
					info.embedded[variant] = face.bytes;
				}
				if (info.signature == null)
				{
					info.signature = face.signature;
					// Element 4 of the signature is the code-page range. The first signature seen
					// sets the charset for the family.
					info.charset = CodePageOf(face.signature[4]);
				}
			}
		}

		/// <summary>The code page named by the first known bit set in a font's code-page range, or the
		/// default code page when none is set.</summary>
		private static string CodePageOf(int codePageRange)
		{
			// The order of the table decides which code page wins when several bits are set.
			foreach (int[] bit in CodePageBits)
			{
				if ((codePageRange & (1 << bit[0])) != 0)
				{
					return JString.Format(LocaleKeys.Pdf_Pdf_Charset, bit[1]);
				}
			}
			return LocaleKeys.Windows_1252;
		}

		/// <summary>
		/// Applies the paint a fragment answers to in the Word document: the background or highlight of
		/// its inline ancestors as the run's shading, and underline or strike-through from the text
		/// decorations of those ancestors and of the enclosing blocks up to the nearest table cell, table,
		/// atomic inline, float, absolutely positioned box or root box.
		/// </summary>
		private void ApplyPaint(InlineFragment fragment, BlockBox edge, RunProps props)
		{
			List<ComputedStyle> chain = new ArrayList<ComputedStyle>(4);
			if (fragment.ancestors != null)
			{
				// Ancestors run outermost first, so a nested background overwrites an outer one
				// and the innermost wins. A real background takes precedence over a highlight on
				// the same ancestor.
				foreach (InlineBox ancestor in fragment.ancestors)
				{
					chain.Add(ancestor.style);
					if (ancestor.style != null)
					{
						Color paint = ancestor.style.Color(LocaleKeys.Background_color);
						if (paint != null && paint.GetAlpha() > 0 && !listMarkerEmitted)
						{
							props.background = paint.GetRGB() & 0xFFFFFF;
						}
						else
						{
							if (!listMarkerEmitted && !processedInlineBoxes.Contains(ancestor) && GradientAverageColor(ancestor.style) != null)
							{
								props.background = GradientAverageColor(ancestor.style).GetRGB() & 0xFFFFFF;
							}
						}
					}
				}
			}
			// The walk includes the block that stops it, so decorations on a table cell, table,
			// float or root box still apply.
			for (Box step = edge; step is BlockBox; step = step.parent)
			{
				BlockBox block = (BlockBox)step;
				chain.Add(block.style);
				if (block.kind == BlockBox.Kind.TABLE_CELL || block.kind == BlockBox.Kind.TABLE || block.atomicInline || block.IsFloating() || block.IsAbsolute() || block.rootBox)
				{
					break;
				}
			}
			// Decorations only accumulate. Nothing on the chain can switch off underline or
			// strike-through that an earlier style set.
			foreach (ComputedStyle style in chain)
			{
				if (style == null)
				{
					continue;
				}
				CssValue decoration = style.Get(LocaleKeys.Text_decoration);
				string text = decoration == null ? LocaleKeys.Empty : JString.ToLowerCase(decoration.CssText(), Locale.ENGLISH);
				props.underline |= JString.Contains(text, LocaleKeys.UNDERLINE);
				props.strike |= JString.Contains(text, LocaleKeys.Line_through);
			}
		}

		/// <summary>The href a Word run carries for a hyperlink, or <c>null</c>.</summary>
		private string LinkHref(InlineFragment fragment)
		{
			if (fragment.ancestors == null)
			{
				return null;
			}
			// Ancestors are walked from the innermost, so the nearest anchor with a non-blank href
			// gives the link. Anchors with a blank href are passed over.
			for (int i = fragment.ancestors.Size() - 1; i >= 0; i--)
			{
				Element ancestor = fragment.ancestors.Get(i).element;
				if (ancestor != null && ancestor.Is_(LocaleKeys.Amqpcodec_Code_A))
				{
					string href = ancestor.GetAttribute(LocaleKeys.Href);
					if (href != null && JString.Length(JString.Trim(href)) > 0)
					{
						return LinkTarget.Resolve(LinkTarget.ToUrl(pagedDocument.GetDocument().GetDocument().GetBaseUri(), null), href);
					}
				}
			}
			return null;
		}

		/// <summary>Appends a block's own bookmark when its element carries an id.</summary>
		private static void AddBookmark(Element element, Paragraph block)
		{
			if (element == null)
			{
				return;
			}
			string id = element.GetAttribute(LocaleKeys.Id);
			if (id != null && JString.Length(id) > 0)
			{
				block.bookmarks.Add(id);
			}
		}

		/// <summary>
		/// Appends the ids of the elements a fragment opens, outermost first, and the name of any
		/// enclosing <c>&lt;a name&gt;</c> anchor, each once.
		/// </summary>
		private static void AddBookmarks(InlineFragment fragment, Paragraph block)
		{
			if (fragment.ancestors == null)
			{
				return;
			}
			foreach (InlineBox inline in fragment.ancestors)
			{
				Element element = inline.element;
				if (element == null)
				{
					continue;
				}
				string id = element.GetAttribute(LocaleKeys.Id);
				// The same id or name is added only once, even across fragments of one paragraph.
				if (id != null && JString.Length(id) > 0 && !block.bookmarks.Contains(id))
				{
					block.bookmarks.Add(id);
				}
				if (element.Is_(LocaleKeys.Amqpcodec_Code_A))
				{
					string name = element.GetAttribute(LocaleKeys.Name);
					if (name != null && JString.Length(name) > 0 && !block.bookmarks.Contains(name))
					{
						block.bookmarks.Add(name);
					}
				}
			}
		}

		private void ImportReplaced(ReplacedBox box, WordModelBuilder.Frame frame)
		{
			// Bitmap replaced boxes are never split across pages; only other images are sliced.
			bool bitmap = IsFormControl(box);
			if (bitmap)
			{
				AddFormControlShape(box, frame);
			}
			if (!bitmap)
			{
				if (frame.body || frame.splitter != null)
				{
					// Splitting happens only in the body or under a splitter, and only when the
					// box ends on a later page than it starts.
					if (PageIndexOfRange(box.BorderTop(), box.BorderTop() + box.BorderHeight()) > PageIndexAt(box.BorderTop()))
					{
						ImportSplitReplaced(box, frame);
						return;
					}
				}
			}
			WordModel.Image image = bitmap ? PlaceholderImage(box) : InlineImage(box);
			if (image == null)
			{
				return;
			}
			Paragraph paragraph = NewParagraph();
			float descent = box.BorderTop();
			AdvanceToPage(frame, descent, paragraph);
			List<Block> target = FrameBlocks(frame);
            // Space before closes the gap from the frame cursor down to the box, never negative,
            // and is 0 when the frame asks for an aligned start.
            paragraph.spaceBefore = frame.alignedStart ? 0 : JMath.Max(0, ToTwips(descent - frame.cursor));
			frame.alignedStart = false;
			paragraph.indentLeft = ToTwips(box.BorderLeft() - frame.left);
			// The right indent is reduced by a further 24 points beyond the box's right edge.
			paragraph.indentRight = ToTwips(frame.right - box.BorderLeft() - box.BorderWidth()) - ToTwips(24f);
			paragraph.lineHeight = ToTwips(box.BorderHeight());
			// The line height is an "at least" value so that the image is not clipped.
			paragraph.lineHeightAtLeast = true;
			Line line = new Line();
			image.props = new RunProps();
			line.items.Add(image);
			paragraph.lines.Add(line);
			AddBookmark(box.element, paragraph);
			AddParagraphSplittingBreak(target, paragraph);
            // The cursor moves to the bottom of the box, so the next block measures its spacing
            // from there.
            frame.cursor = box.BorderTop() + box.BorderHeight();
		}

		private void ImportSplitReplaced(ReplacedBox box, WordModelBuilder.Frame frame)
		{
            int first = PageIndexAt(box.BorderTop());
            int last = PageIndexOfRange(box.BorderTop(), box.BorderTop() + box.BorderHeight());
			bool firstSlice = true;
			float from = box.BorderTop();
            for (int number = first; number <= last; number++)
			{
				CheckTerminated();
                Page page = segmentPages.Get(number);
				// Each slice starts at the later of the previous slice's end and the page's
				// content top.
				float top = JMath.Max(from, page.GetContentTop());
				float bottom = box.BorderTop() + box.BorderHeight();
				// Every slice but the last stops 16 units above the content bottom; the last one
				// runs to the box bottom.
				float to = number < last ? JMath.Min(bottom, page.GetContentBottom() - 16f) : bottom;
				from = to;
				// Slices thinner than half a unit are skipped, but from has already advanced past
				// them.
				if (to - top < 0.5f)
				{
					continue;
				}
				if (!firstSlice)
				{
					// A frame that is not the body but has a splitter is moved to the new
					// page, with its cursor reset to the content top.
					if (!frame.body && frame.splitter != null && number > frame.page)
					{
						MoveToPage(frame, number);
						frame.cursor = page.GetContentTop();
					}
				}
				WordModel.Image image = VectorImage(box.BorderLeft(), top, box.BorderWidth(), to - top);
				if (image != null)
				{
					Paragraph paragraph = NewParagraph();
					AdvanceToPage(frame, top, paragraph);
					List<Block> target = FrameBlocks(frame);
					// Only the first slice takes space before; later slices follow straight on.
					paragraph.spaceBefore = firstSlice && !frame.alignedStart ? JMath.Max(0, ToTwips(top - frame.cursor)) : 0;
					frame.alignedStart = false;
					paragraph.indentLeft = ToTwips(box.BorderLeft() - frame.left);
					paragraph.indentRight = ToTwips(frame.right - box.BorderLeft() - box.BorderWidth()) - ToTwips(24f);
					paragraph.lineHeight = ToTwips(to - top);
					paragraph.lineHeightAtLeast = true;
					Line line = new Line();
					image.props = new RunProps();
					line.items.Add(image);
					paragraph.lines.Add(line);
					if (firstSlice)
					{
						// The element's own bookmark goes on the first slice only, so a jump lands
						// on the top of the image.
						AddBookmark(box.element, paragraph);
					}
					AddParagraphSplittingBreak(target, paragraph);
					frame.cursor = to;
					// firstSlice clears only after a slice yields an image. If no image is
					// produced, the next slice is still treated as first.
					firstSlice = false;
				}
			}
		}
	}
}
