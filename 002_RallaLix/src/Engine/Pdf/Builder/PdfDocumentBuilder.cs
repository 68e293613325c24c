/*
 * Writes a rendered document's text into PDF page content: it selects the current font, turns text
 * runs into PDF text operators, and draws color-font glyphs as filled outlines or bitmap images.
 * DrawText is the central path. DrawGlyphs and DrawGlyph place pre-shaped glyphs in pendingGlyphs
 * for the length of one DrawText call. DrawText then chooses between color-glyph drawing, TrueType
 * glyph-ID strings, character strings with kerning, or Type 1 byte strings. All output is printed
 * to currentPage, and each font used is registered on that page with AddFont. DrawText reads
 * currentFont, so SetFont is expected to run before any text is drawn.
 */
#nullable disable annotations
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using RallaLix.Awt;
using RallaLix.Engine.Cache.Img;
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Html.Doc;
using RallaLix.Engine.Html.Doc.Bidi;
using RallaLix.Engine.Html.Doc.Render;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Pdf.Parser;
using RallaLix.Engine.Pdf.Parser.Obj;
using RallaLix.Engine.Svg.Parser;
using RallaLix.Engine.Util;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Text;
using RallaLix.Java.Util;
using Array = RallaLix.Engine.Pdf.Parser.Obj.Array;
using Color = RallaLix.Engine.Html.Doc.Color;
using Properties = RallaLix.Java.Util.Properties;

namespace RallaLix.Engine.Pdf.Builder;

public sealed partial class PdfDocumentBuilder : PdfDoc
{
  private const string PD4ML_COMMENT = "PD4MLComment";
  private const string ICONS_RESOURCES_PREFIX = "java:/resources/icons/";
  private const string XPACKET_BEGIN = "<?xpacket begin=\"\" id=\"W5M0MpCehiHzreSzNTczkc9d\"?>\n";
  private const string XPACKET_END = "<?xpacket end=\"w\"?>";
  public const string HIDDEN_METADATA_NAMESPACE = "http://pd4ml.com/ns/xmp/custom/1.0/";
  public const string HIDDEN_METADATA_PREFIX = "pd4ml";

  protected internal HashMap<string, PdfImageObject> docImages;

  private readonly HashMap<string, PdfImageObject> tables;

  protected internal int imageCounter;

  private HashMap<int?, DictObject> structParentMap;

  private HashMap<string, Array> arrayCache;

  private ArrayList<DictObject> itemsToMCIDRefs;
  private CachedFontMetrics currentFont;
  private HashMap<string, PdfFontObject> fonts;

  protected internal int fontCounter;
  private HashSet<string> subsetTags;

  private float lineWidth;

  private int currentAlpha;
  private int alphaState;
  private TargetRenderContext renderContext;

  protected internal PdfPageObject currentPageSav;

  private GregorianCalendar creationCalendar;

  protected internal HashMap<string, string> userDefinedProperties;

  private HashSet<Renderer> renderedItems;
  private Stack<DictObject> structElementStack;
  private Int mcidCounter;
  private DictObject currentStructElement;

  private TextStroke textStroke;

  private string pendingTag;

  private string auxText1;
  private string auxText2;
  /// <summary>
  /// Keyed by font face and glyph; a null value records an image that could not be decoded, so
  /// decoding is not retried.
  /// </summary>
  private readonly Map<string, CachedImage> emojiImages;
  /// <summary>
  /// Font that currently receives invisible-text codes; it is replaced by a new, higher-numbered
  /// font whenever it cannot take another cluster.
  /// </summary>
  private PdfInvisibleTextFont invisibleTextFont;
  private int invisibleTextFontCounter;

  /// <summary>
  /// Non-null only while DrawGlyphs or DrawGlyph runs its DrawText call, and reset to null in their
  /// finally blocks; while it is set, DrawText skips color glyphs and shaping.
  /// </summary>
  private GlyphItem[] pendingGlyphs;

  public bool dedupeColors;
  private Color textColor;
  private object lastColorObject;
  private int lastColorIndex;
  private int lastColorMode;

  private int pendingRectIndex;

  private double pendingRectX;
  private double pendingRectY;

  private double pendingRectWidth;
  private double pendingRectHeight;
  public bool mergeRectFills;
  private object pendingRectColor;
  private int pendingRectPage;

  private int auxCounter;

  public PdfDocumentBuilder(string version, PdfSpec pdfFormat, FontCache cache, TargetRenderContext context)
    : base(version, pdfFormat, cache)
  {
    tables = new HashMap<string, PdfImageObject>();
    lineWidth = 1f;
    emojiImages = new HashMap<string, CachedImage>();
    pendingRectIndex = -1;
    pendingRectPage = -1;
    docImages = new HashMap<string, PdfImageObject>();
    fonts = new HashMap<string, PdfFontObject>();
    newDocument = true;
    currentAlpha = 255;
    renderContext = context;
    // Each link in the chain may be null, and any missing link leaves properties null, which turns
    // brotli off.
    Properties properties = cache == null || cache.fileCache == null ? null : cache.fileCache.runtimeProperties;
    // Brotli is enabled only if the pdfbrotli property equals "auto" in any letter case, the
    // format id is at least that of PDF 2.0, and the format is neither PDF/A nor PDF/UA.
    brotli = properties != null && JString.EqualsIgnoreCase("auto", properties.GetProperty("pdfbrotli"))
                                && pdfFormat.id >= PdfSpec.PDF_2_0.id && !pdfFormat.IsPdfa() && !pdfFormat.IsPdfua();
    if (pdfFormat.RequiresOutputInternet())
    {
      CreateOutputIntents();
    }
  }

  /// <summary>
  /// Apply matrix to current content stream.
  /// </summary>
  /// <param name="matrix">6 elements of affine transformation matrix</param>
  public void ApplyMatrix(double[] matrix)
  {
    currentPage.ApplyMatrix(matrix);
  }

  public void AddDiagnostics(string text)
  {
    // Text that is null, empty or only whitespace writes nothing, and so does a missing current
    // page.
    if (currentPage != null && text != null && JString.Length(JString.Trim(text)) != 0)
    {
      text = "\r  % " + JString.Trim(text);
      // Line breaks inside the text are replaced so that every continued line also starts with a %
      // marker, which keeps the diagnostic text a content-stream comment and out of the operators.
      text = JString.ReplaceAll(text, "\r", "\r  % ");
      text = JString.ReplaceAll(text, "\n", "\r  % ");
      text = text + "\r";
      currentPage.Print(text);
    }
  }

  /// <summary>
  /// Returns false before drawing anything if no font can be derived or shaping throws, so DrawText
  /// can fall back to normal text output; returns true once the glyphs have been drawn.
  /// </summary>
  private bool DrawColorGlyphs(float x, float y, string text, bool rtl, ColorGlyphs colorGlyphs)
  {
    Font font;
    FontRenderContext fontRenderContext;
    try
    {
      var fontMetrics = currentFont.GetFm();
      font = fontMetrics == null ? (Font)null : fontMetrics.GetFont().DeriveFont(currentFont.size);
    }
    catch (System.IO.IOException)
    {
      font = null;
    }
    catch (RuntimeException)
    {
      font = null;
    }
    if (font == null)
    {
      return false;
    }
    fontRenderContext = new FontRenderContext((AffineTransform)null, true, true);
    int[] glyphCodes;
    int[] clusters;
    try
    {
      // Shape returns two parallel arrays: glyph codes in index 0 and, for each glyph, its cluster
      // start index in the text in index 1.
      var shaped = ColorFonts.Shape(font, text, rtl);
      glyphCodes = shaped[0];
      clusters = shaped[1];
    }
    catch (RuntimeException)
    {
      return false;
    }
    // With no text color set, glyphs are drawn in black; the color is copied so later changes to
    // textColor do not affect this run.
    Color color = textColor == null ? new Color(0, 0, 0) : new Color(textColor);
    // For right-to-left runs, the whole drawing is wrapped in a marked-content Span whose
    // ActualText holds the logical text as UTF-16 hex. No invisible text layer is added for these
    // runs.
    if (rtl)
    {
      currentPage.Print("/Span<</ActualText" + ToUtf16Hex(text) + ">>BDC");
    }
    try
    {
      float penX = x;
      float penY = y;
      // Each glyph is drawn at the pen position before its own advance is added, so glyphs sit one
      // after another at their font advances.
      for (int n = 0; n < glyphCodes.Length; n++)
      {
        int glyph = glyphCodes[n];
        float advance = ColorFonts.Advance(currentFont.tt, glyph, currentFont.size);
        float glyphX = penX;
        penX += advance;
        // A glyph with color layers is drawn as filled outlines, one per layer, in layer order. A
        // layer whose argb equals 16777215 takes the text color. Any other value is split into
        // bytes: 0x80FF0000 gives red 255, green 0, blue 0, alpha 128. The unsigned shift keeps
        // the alpha byte from picking up the sign bit.
        ColorGlyphs.Layer[] layers = colorGlyphs.Layers(glyph);
        if (layers != null)
        {
          for (int o = 0; o < layers.Length; o++)
          {
            ColorGlyphs.Layer layer = layers[o];
            RallaLix.Awt.Shape shape = font.CreateGlyphVector(fontRenderContext, new[] { layer.glyph })
              .GetGlyphOutline(0, glyphX, penY);
            SetLineColor(layer.argb == 16777215 ? color
              : new Color(layer.argb >> 16 & 0xFF, layer.argb >> 8 & 0xFF, layer.argb & 0xFF,
                layer.argb >>> 24 & 0xFF));
            DrawShape(shape, true, false, false);
          }

          continue;
        }

        // Glyphs without layers but with a bitmap are placed as images.
        ColorGlyphs.Bitmap bitmap = colorGlyphs.Bitmap_(glyph);
        if (bitmap != null)
        {
          DrawBitmapGlyph(glyph, bitmap, glyphX, penY);
          continue;
        }

        // Glyph 0 is skipped. Other plain glyphs are filled in the text color only if their
        // outline has non-empty bounds, so blank glyphs add nothing to the page.
        if (glyph != 0)
        {
          RallaLix.Awt.Shape outline = font.CreateGlyphVector(fontRenderContext, new[] { glyph })
            .GetGlyphOutline(0, glyphX, penY);
          if (!outline.GetBounds2D().IsEmpty())
          {
            SetLineColor(color);
            DrawShape(outline, true, false, false);
          }
        }
      }

      // Left-to-right runs get an invisible text layer over the drawn shapes so that the text can
      // still be selected and extracted.
      if (!rtl)
      {
        DrawInvisibleText(x, y, text, glyphCodes, clusters);
      }
    }
    finally
    {
      // Runs even if drawing throws: the line color goes back to the text color and any Span
      // opened for right-to-left text is closed, so the content stream stays balanced.
      SetLineColor(color);
      if (rtl)
      {
        currentPage.Print("EMC");
      }
    }

    return true;
  }

  /// <summary>
  /// Groups glyphs by cluster, adds up each cluster's advance, maps the cluster's text to a code in
  /// an invisible font with a width in 1000-unit glyph space, and emits consecutive codes that
  /// share a font as one text run.
  /// </summary>
  private void DrawInvisibleText(float x, float y, string text, int[] glyphCodes, int[] clusters)
  {
    float fontSize = currentFont.size;
    // A zero or negative size would make the width division below meaningless, so nothing is
    // written.
    if (fontSize <= 0f)
    {
      return;
    }
    PdfInvisibleTextFont runFont = null;
    StringBuilder codes = new StringBuilder();
    float runX = x;
    float penX = x;
    int start = 0;
    while (start < glyphCodes.Length)
    {
      int cluster = clusters[start];
      float advance = 0f;
      int end;
      // Consecutive glyphs that share a cluster value form one group, and their advances are
      // summed.
      for (end = start; end < glyphCodes.Length && clusters[end] == cluster; end++)
      {
        advance += ColorFonts.Advance(currentFont.tt, glyphCodes[end], fontSize);
      }

      // The group's text runs from its cluster index up to the smallest later cluster index that
      // is greater, or to the end of the text. With clusters [0,2,3] and a text of length 4, the
      // first group covers text[0,2). If no later index is greater, the text runs to the end. An
      // empty cluster text emits no code, but its advance still moves the pen.
      int clusterEnd = JString.Length(text);
      for (int m = end; m < glyphCodes.Length; m++)
      {
        if (clusters[m] > cluster)
        {
          clusterEnd = JMath.Min(clusterEnd, clusters[m]);
        }
      }

      string clusterText = cluster < clusterEnd ? JString.Substring(text, cluster, clusterEnd) : "";
      if (!JString.IsEmpty(clusterText))
      {
        // Advance 6 at size 12 gives width 500.
        int width = JMath.Round(advance / fontSize * 1000f);
        int code = invisibleTextFont == null ? -1 : invisibleTextFont.Code(clusterText, width);
        // A negative code means there is no invisible font yet or the current one cannot take this
        // cluster, so a new numbered font is created, added to the cross-reference table and asked
        // again.
        if (code < 0)
        {
          invisibleTextFont = new PdfInvisibleTextFont(xref,
            "PD4MLInvisibleTextFont" + ++invisibleTextFontCounter);
          xref.Add(invisibleTextFont);
          code = invisibleTextFont.Code(clusterText, width);
        }

        // A change of font flushes the codes collected so far at the run's start, then starts a
        // new run at the current pen position.
        if (runFont != invisibleTextFont)
        {
          PrintInvisibleTextRun(runFont, runX, y, codes.ToString());
          runFont = invisibleTextFont;
          runX = penX;
          codes.SetLength(0);
        }

        codes.Append(JString.Format("<%X>", code));
      }

      penX += advance;
      start = end;
    }

    // Flushes the last run; PrintInvisibleTextRun ignores a null font or empty codes.
    PrintInvisibleTextRun(runFont, runX, y, codes.ToString());
  }

  private void PrintInvisibleTextRun(PdfInvisibleTextFont font, float x, float y, string codes)
  {
    if (font == null || JString.Length(codes) == 0)
    {
      return;
    }
    // Text render mode 7 neither fills nor strokes the glyphs. The q/Q pair restores the graphics
    // state afterwards, including the clip that this mode adds.
    currentPage.AddFont(font);
    currentPage.Print("q\rBT" + FormatNumber(x) + FormatNumber(y) + "Td/" +
                      font.GetAlias() + " " + FormatNumber(currentFont.size) + "Tf 7 Tr [" + codes + "] TJET\rQ\r");
  }

  private void DrawBitmapGlyph(int glyph, ColorGlyphs.Bitmap bitmap, float x, float y)
  {
    string key = "glyfEmoji" + currentFont.fontFace + "_" + glyph;
    CachedImage cachedImage = emojiImages.Get(key);
    // The ContainsKey check separates "never tried" from "cached as null", so a bitmap that failed
    // to decode is not read again.
    if (cachedImage == null && !emojiImages.ContainsKey(key))
    {
      RallaLix.Awt.BufferedImage bufferedImage =
        ImageIO.Read(new ByteArrayInputStream(bitmap.png));
      // Decoded images of any other type are drawn into a new type-2 image of the same size, so
      // the file cache always receives images of that type.
      if (bufferedImage != null && bufferedImage.GetType() != 2)
      {
        RallaLix.Awt.BufferedImage argbImage = new RallaLix.Awt.BufferedImage(
          bufferedImage.GetWidth(), bufferedImage.GetHeight(), 2);
        RallaLix.Awt.Graphics2D graphics2D = argbImage.CreateGraphics();
        graphics2D.DrawImage(bufferedImage, 0, 0, null);
        graphics2D.Dispose();
        bufferedImage = argbImage;
      }
      cachedImage = bufferedImage == null ? null : fontCache.fileCache.CacheImage(bufferedImage, key);
      emojiImages.Put(key, cachedImage);
    }
    if (cachedImage == null)
    {
      return;
    }
    // Bitmap sizes are in the strike's pixels per em. At font size 24 and ppem 96 the scale is
    // 0.25, so a 128-pixel-wide bitmap is drawn 32 units wide. It is offset right by the scaled
    // bearingX and up by the scaled bearingY.
    float scale = currentFont.size / bitmap.ppem;
    DrawImage(cachedImage, x + bitmap.bearingX * scale, y - bitmap.bearingY * scale, bitmap.width * scale,
      bitmap.height * scale, -1, null, null, null, true, null, false);
  }

  /// <summary>
  /// Writes a PDF hex string with a FEFF byte-order mark and four lowercase hex digits per UTF-16
  /// unit, so "A" becomes &lt;FEFF0041&gt;. A surrogate pair comes out as its two units.
  /// </summary>
  private static string ToUtf16Hex(string text)
  {
    StringBuilder stringBuilder = new StringBuilder("<FEFF");
    for (int i = 0; i < JString.Length(text); i++)
    {
      stringBuilder.Append(JString.Format("%04x", (int)JString.CharAt(text, i)));
    }

    return stringBuilder.Append('>').ToString();
  }

  public void DrawText(float x, float y, string text)
  {
    DrawText(x, y, text, rtl: false);
  }

  public void DrawGlyphs(float x, float y, string text, int[] glyphs,
    int[] starts, int[] ends, float[] units)
  {
    // Without a TrueType font and its tables, the glyph IDs cannot be used, so the text is drawn
    // as plain characters.
    if (currentFont == null || !currentFont.IsTTF() || currentFont.tt == null)
    {
      DrawText(x, y, text);
      return;
    }

    List<GlyphItem> list = new ArrayList<GlyphItem>(glyphs.Length);
    float offset = 0f;
    for (int i = 0; i < glyphs.Length; i++)
    {
      // A negative glyph entry draws nothing, but its units are added to the offset carried into
      // the next glyph's position.
      if (glyphs[i] < 0)
      {
        offset += units[i];
        continue;
      }

      GlyphItem glyphItem = new GlyphItem();
      glyphItem.glyphCode = glyphs[i];
      for (int j = starts[i]; j < ends[i] && j < JString.Length(text); j++)
      {
        glyphItem.AddGlyphComponent(JString.CharAt(text, j));
      }

      // A glyph that spans exactly two units starting with a high surrogate stores both units
      // packed together, high unit in the upper 16 bits.
      if (ends[i] - starts[i] == 2 && JCharacter.IsHighSurrogate(JString.CharAt(text, starts[i])))
      {
        glyphItem.utf32 = JString.CharAt(text, starts[i]) << 16 | JString.CharAt(text, starts[i] + 1);
      }

      glyphItem.width = currentFont.tt.GetGlyphWidth(glyphs[i]);
      // posx is the negated carried offset, and the offset then becomes the gap between the
      // requested advance and the natural width. For a glyph of width 500 with units 520, the
      // offset becomes 20, and the next glyph gets posx -20, which DrawText writes as a TJ
      // adjustment before that glyph.
      glyphItem.posx = JMath.Round(0f - offset);
      offset = units[i] - glyphItem.width;
      list.Add(glyphItem);
    }

    // If every entry was negative, nothing is drawn.
    if (list.IsEmpty())
    {
      return;
    }

    pendingGlyphs = list.ToArray(new GlyphItem[list.Size()]);
    try
    {
      DrawText(x, y, text);
    }
    finally
    {
      pendingGlyphs = null;
    }
  }

  /// <summary>
  /// Single-glyph form of DrawGlyphs: the whole text maps to one glyph with no position offset.
  /// </summary>
  public void DrawGlyph(float x, float y, string text, int glyphCode)
  {
    if (currentFont == null || !currentFont.IsTTF() || currentFont.tt == null)
    {
      DrawText(x, y, text);
      return;
    }

    GlyphItem glyphItem = new GlyphItem();
    glyphItem.glyphCode = glyphCode;
    for (int i = 0; i < JString.Length(text); i++)
    {
      glyphItem.AddGlyphComponent(JString.CharAt(text, i));
    }

    if (JString.Length(text) == 2 && JCharacter.IsHighSurrogate(JString.CharAt(text, 0)))
    {
      glyphItem.utf32 = JString.CharAt(text, 0) << 16 | JString.CharAt(text, 1);
    }

    glyphItem.width = currentFont.tt.GetGlyphWidth(glyphCode);
    pendingGlyphs = new[] { glyphItem };
    try
    {
      DrawText(x, y, text);
    }
    finally
    {
      pendingGlyphs = null;
    }
  }

  public void DrawText(float x, float y, string text, bool rtl)
  {
    ColorGlyphs colorGlyphs;
    // Null or whitespace-only text writes nothing.
    if (text == null || JString.Length(JString.Trim(text)) == 0)
    {
      return;
    }
    if (pendingGlyphs != null)
    {
      colorGlyphs = null;
    }
    else
    {
      colorGlyphs = GetColorGlyphs(currentFont);
      if (colorGlyphs != null)
      {
        // If color drawing fails, the page font is added here, because SetFont does not add fonts
        // that have color glyphs.
        if (DrawColorGlyphs(x, y, text, rtl, colorGlyphs))
        {
          return;
        }

        currentPage.AddFont(GetFontObject(currentFont));
      }
    }

    StringBuilder content = new StringBuilder();
    if (currentFont.IsTTF())
    {
      StringBuilder glyphText = new StringBuilder();
      int[] kerning = null;
      GlyphItem[] glyphItems = null;
      if (pendingGlyphs != null)
      {
        glyphItems = pendingGlyphs;
      }
      else if (fontCache.SupportComplexScripts() || TrueType.NeedsShaping(text))
      {
        try
        {
          glyphItems = currentFont.ProcessLigatures(text, rtl);
        }
        catch (FontFormatException)
        {
          Log(8, fontCache.fileCache.errorPolicy, Constants.ErrorPolicy.STRICT,
            "TrueType font '" + currentFont.fontFace + "' contains illegal structures");
        }
        catch (System.IO.IOException)
        {
          Log(8, fontCache.fileCache.errorPolicy, Constants.ErrorPolicy.STRICT,
            "TrueType font '" + currentFont.fontFace + "' contains illegal structures");
        }
      }

      // Glyph IDs are written as one hex string. A non-zero posx closes the string, writes the
      // number as a TJ adjustment and reopens the string.
      if (glyphItems != null)
      {
        // Used glyph codes are recorded on the font metrics before any codes are written.
        currentFont.RegisterCodes(glyphItems);
        glyphText.Append("<");
        for (int i = 0; i < glyphItems.Length; i++)
        {
          int shift = 0;
          if (glyphItems[i].posx != 0)
          {
            shift = glyphItems[i].posx;
          }

          if (shift != 0)
          {
            glyphText.Append(">");
            glyphText.Append(FormatNumber(shift));
            glyphText.Append("<");
          }

          if (glyphItems[i].posy != 0)
          {
            glyphText.Append("00<").Append(FormatNumber(glyphItems[i].posy * currentFont.size / 1000f)).Append(">")
              .Append(TrueType.AsHex(glyphItems[i].glyphCode)).Append("00");
          }
          else
          {
            glyphText.Append(TrueType.AsHex(glyphItems[i].glyphCode));
          }
        }

        glyphText.Append(">");
      }
      else
      {
        // Without shaping, right-to-left text is reordered by BidiText before its characters are
        // encoded.
        if (rtl)
        {
          text = new BidiText(text, true).GetProcessedText();
        }

        if (currentFont.tt != null)
        {
          text = currentFont.tt.NormalizeText(text);
        }

        // Characters are recorded on the font before kerning and hex conversion.
        currentFont.RegisterChars(text);
        kerning = currentFont.GetKerning(text);
        string kernedText = text;
        // Each kerning index follows the character position in the whole text, so it is read at
        // the token's start in the text plus j.
        if (kerning != null && JString.Length(kernedText) > 0)
        {
          glyphText.Append("[");
          // The text is split at spaces, and no space character is emitted. In their place the
          // font size is written as a TJ number between tokens. tokenStart skips the spaces so
          // that it stays aligned with the kerning array.
          StringTokenizer tokenizer = new StringTokenizer(text, " ");
          int tokenStart = 0;
          bool first = true;
          while (tokenizer.HasMoreTokens())
          {
            if (!first)
            {
              glyphText.Append(">" + FormatNumber(currentFont.size)).Append("<");
            }

            string token = tokenizer.NextToken();
            while (JString.CharAt(text, tokenStart) == ' ')
            {
              tokenStart++;
            }

            if (JString.Length(token) >= 1)
            {
              char[] chars = JString.ToCharArray(token);
              // Four slots per character leave room for the opening bracket, a text piece and a
              // kerning number at each split.
              string[] parts = new string[chars.Length * 4];
              int part = 0;
              parts[part] = "<";
              part++;
              for (int j = 0; j < chars.Length; j++)
              {
                if (parts[part] == null)
                {
                  parts[part] = chars[j] + "";
                }
                else
                {
                  parts[part] = parts[part] + chars[j];
                }

                // Each non-zero kerning value after a character, except the last character of the
                // token, closes the current hex piece and writes the negated value: kerning -50
                // becomes >50<. A high surrogate is never split from its low surrogate.
                if (j < chars.Length - 1 && kerning[tokenStart + j] != 0 && !JCharacter.IsHighSurrogate(chars[j]))
                {
                  parts[part] = currentFont.tt.ConvertToHex(parts[part]);
                  part++;
                  parts[part] = ">" + -kerning[tokenStart + j] + "<";
                  part++;
                }
              }

              // The final piece is converted to hex, then the string is closed.
              parts[part] = currentFont.tt.ConvertToHex(parts[part]);
              parts[++part] = ">";
              tokenStart += chars.Length;
              for (int k = 0; k <= part; k++)
              {
                glyphText.Append(parts[k]);
              }

              first = false;
            }
          }

          glyphText.Append("]");
        }
        else
        {
          glyphText.Append("<");
          StringTokenizer tokenizer = new StringTokenizer(text, " ");
          bool first = true;
          while (tokenizer.HasMoreTokens())
          {
            if (!first)
            {
              glyphText.Append(">" + FormatNumber(currentFont.size)).Append("<");
            }

            string token = tokenizer.NextToken();
            if (JString.Length(token) >= 1)
            {
              string hex = currentFont.tt.ConvertToHex(token);
              glyphText.Append(hex);
              first = false;
            }
          }

          glyphText.Append(">");
        }
      }

      content.Append("BT/Span<</ActualText").Append("<FEFF").Append(y).Append(">>BDC")
        .Append("1 0 0 -1").Append(FormatNumber(x)).Append(" ").Append("0 ").Append("0 ").Append("/")
        .Append(currentFont.GetAlias()).Append(" ").Append(FormatNumber(currentFont.size)).Append("Tf");
      // Italic is emulated with extra text-state operators when the font has no italic face.
      if (currentFont.EmulateItalic())
      {
        content.Append("1 0 " + JString.ValueOf(x) + " " + 0 + " 1 0 0 Td[1 0 0.2 -1 0 0]Tz1 Tr");
      }

      // Bold is emulated with render mode 2, which fills and strokes, at a line width of size/40;
      // a 20-point font gets 0.5.
      if (currentFont.EmulateBold())
      {
        float strokeWidth = currentFont.size / 40f;
        content.Append("2 Tr");
        content.Append(FormatNumber(strokeWidth));
        content.Append("w");
      }

      content.Append(glyphText.ToString());
      // Kerned or glyph-ID output was built as TJ array content, so it ends with ]TJ; other output
      // ends with Tj.
      if (kerning != null || glyphItems != null)
      {
        content.Append("]TJ");
      }
      else
      {
        content.Append("Tj");
      }

      content.Append("/Span<</ActualText(" + Util.Util.EscapePdfString(text) + ")>>BDC");
      if (currentFont.EmulateBold())
      {
        content.Append("2 Tr");
      }

      if (currentFont.EmulateItalic())
      {
        content.Append("0 Tz");
      }

      content.Append("ET").Append("EMC");
    }
    else
    {
      // Type 1 text is normalized first; if nothing but whitespace remains, nothing is written.
      text = CachedType1FontMetrics.NormalizeForType1(text);
      if (JString.Length(JString.Trim(text)) == 0)
      {
        return;
      }

      try
      {
        char[] chars = JString.ToCharArray(text);
        StringBuilder glyphText = new StringBuilder();
        int[] kerning = currentFont.GetKerning(text);
        if (kerning != null && JString.Length(text) > 0)
        {
          bool replaced = false;
          // Certain space-like and directional marks become plain spaces, and two specific
          // characters are mapped to fixed single-byte values. Any other character whose
          // ISO-8859-1 byte has the high bit set is replaced by that byte's value, so kerned
          // strings are built from single bytes.
          for (int i = 0; i < chars.Length; i++)
          {
            switch (chars[i])
            {
              case '\u2002':
              case '\u2003':
              case '\u2009':
              case '\u200E':
              case '\u200F':
                chars[i] = ' ';
                replaced = true;
                break;
              case 'Ђ':
                chars[i] = '\u0088';
                replaced = true;
                break;
              case '№':
                chars[i] = '¹';
                replaced = true;
                break;
            }

            sbyte[] bytes = JString.GetBytes(chars[i] + "", StandardCharsets.ISO_8859_1);
            if (bytes.Length != 0 && bytes[0] < 0)
            {
              chars[i] = (char)(0xFF & bytes[0]);
              replaced = true;
            }
          }

          if (replaced)
          {
            text = JString.NewString(chars);
          }

          glyphText.Append("[");
          // The same token and kerning scheme as the TrueType path, but without the surrogate
          // check and using the font's own hex conversion.
          int tokenStart = 0;
          StringTokenizer tokenizer = new StringTokenizer(text, " ");
          bool first = true;
          while (tokenizer.HasMoreTokens())
          {
            if (!first)
            {
              glyphText.Append(">" + FormatNumber(currentFont.size)).Append("<");
            }

            string token = tokenizer.NextToken();
            while (JString.CharAt(text, tokenStart) == ' ')
            {
              tokenStart++;
            }

            if (JString.Length(token) >= 1)
            {
              chars = JString.ToCharArray(token);
              string[] parts = new string[chars.Length * 4];
              int part = 0;
              parts[part] = "<";
              part++;
              for (int m = 0; m < chars.Length; m++)
              {
                if (parts[part] == null)
                {
                  parts[part] = chars[m] + "";
                }
                else
                {
                  parts[part] = parts[part] + chars[m];
                }

                if (m < chars.Length - 1 && kerning[tokenStart + m] != 0)
                {
                  parts[part] = currentFont.ConvertToHex(parts[part]);
                  part++;
                  parts[part] = ">" + -kerning[tokenStart + m] + "<";
                  part++;
                }
              }

              parts[part] = currentFont.ConvertToHex(parts[part]);
              parts[++part] = ">";
              tokenStart += chars.Length;
              for (int n = 0; n <= part; n++)
              {
                glyphText.Append(parts[n]);
              }

              first = false;
            }
          }

          glyphText.Append("]");
        }
        else
        {
          // Without kerning, the text is escaped for a literal string, and bytes are written with
          // octal escapes where needed.
          chars = JString.ToCharArray(Util.Util.EscapePdfString(text));
          for (int i = 0; i < chars.Length; i++)
          {
            bool special = false;
            sbyte specialCode = 0;
            switch (chars[i])
            {
              case '\u2002':
              case '\u2003':
              case '\u2009':
              case '\u200E':
              case '\u200F':
                // Zero-width joiners are dropped. Other special characters write a fixed byte:
                // specialCode -120 masks to 136 and is written as \210.
                specialCode = 32;
                special = true;
                break;
              case '\u200C':
              case '\u200D':
                special = true;
                break;
              case 'Ђ':
                specialCode = -120;
                special = true;
                break;
              case '№':
                specialCode = -71;
                special = true;
                break;
            }

            if (special && specialCode != 0)
            {
              glyphText.Append("\\" + JInteger.ToOctalString(0xFF & specialCode));
            }

            if (special)
            {
              continue;
            }

            // Characters of 128 and above are encoded as their ISO-8859-1 byte. Negative bytes
            // become octal escapes, and a line feed (code 10) becomes a font-size adjustment
            // instead of a character.
            sbyte code = ((chars[i] >= 128)
              ? JString.GetBytes(chars[i] + "", StandardCharsets.ISO_8859_1)[0]
              : (sbyte)chars[i]);
            if (code < 0)
            {
              glyphText.Append("\\" + JInteger.ToOctalString(0xFF & code));
            }
            else if (code == 10)
            {
              glyphText.Append(">" + FormatNumber(currentFont.size)).Append("<");
            }
            else
            {
              glyphText.Append(chars[i]);
            }
          }
        }

        content.Append("BT/Span<</ActualText").Append("<FEFF").Append(y).Append(">>BDC")
          .Append("1 0 0 -1").Append(FormatNumber(x)).Append(" ").Append("0 ").Append("0 ").Append("/")
          .Append(currentFont.GetAlias()).Append(" ").Append(FormatNumber(currentFont.size)).Append("Tf");
        if (kerning != null && JString.Length(text) > 0)
        {
          content.Append(glyphText.ToString()).Append("]TJ");
        }
        else
        {
          content.Append("(").Append(glyphText.ToString()).Append(")Tj");
        }

        content.Append("ET").Append("EMC");
      }
      catch (UnsupportedEncodingException ex)
      {
        JThrowable.PrintStackTrace(ex, JSystem.err);
      }
    }

    currentPage.Print(content.ToString());
  }

  public string NewSubsetFontTag()
  {
    if (subsetTags == null)
    {
      subsetTags = new HashSet<string>();
    }

    // If the pdffontsubtag property is set, tags come from a sequence indexed by how many have
    // been handed out, starting at SubsetTag(0); otherwise they are random.
    bool sequential = fontCache != null && fontCache.fileCache != null &&
                      fontCache.fileCache.runtimeProperties != null &&
                      fontCache.fileCache.runtimeProperties.GetProperty("pdffontsubtag") != null;
    string tag;
    do
    {
      // The loop repeats until Add succeeds, so a tag is never returned twice by the same builder.
      tag = sequential ? TrueType.SubsetTag(subsetTags.Size()) : TrueType.RandomSubsetTag();
    } while (!subsetTags.Add(tag));

    return tag;
  }

  public void SetFont(CachedFontMetrics font)
  {
    // A null font is ignored and the current font stays as it was.
    if (font == null)
    {
      return;
    }

    // For fonts that GetColorGlyphs() accepts, only an alias is assigned here and the font is not added to the
    // page; DrawText adds the page font when it needs one.
    if (GetColorGlyphs(font) != null)
    {
      if (font.GetAlias() == null)
      {
        font.SetAlias("F" + fontCounter++);
      }

      currentFont = font;
      return;
    }

    // Fonts without color glyphs are registered on the current page right away, before they become
    // current.
    currentPage.AddFont(GetFontObject(font));
    currentFont = font;
  }
}
