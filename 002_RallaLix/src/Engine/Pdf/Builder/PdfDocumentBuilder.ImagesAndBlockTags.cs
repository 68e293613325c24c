/*
 * Writes PDF content-stream operators for line caps, joins and dashes, for pattern and gradient
 * rectangle fills and for placed images, and opens and closes structure-tree nodes for tagged
 * figures, formulas, tables, paragraphs and lists. Images pass through DrawImageInternal, which
 * reuses an already embedded object found by path in tables, or else embeds a new image (and its
 * mask) into xref and docImages, registers it on currentPage and returns the alias that the "Do"
 * operator names. Most drawing methods do nothing when currentPage is null. Watermark output swaps
 * currentPage for a WatermarkObject and keeps the real page in currentPageSav until EndWatermark
 * or EndPageBackground puts it back, so those calls must come in pairs. Every structure Start call
 * must be matched by its End call in nesting order, because each End closes only the innermost
 * open node.
 */
using System;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Engine.Html.Doc;
using static RallaLix.Engine.Html.Doc.Style;
using RallaLix.Engine.Html.Parser;
using RallaLix.Engine.Cache;
using RallaLix.Engine.Html.Doc.Render.To;
using static RallaLix.Engine.Html.Doc.Render.To.Context;
using RallaLix.Engine.Pdf.Parser;
using RallaLix.Engine.Pdf.Parser.Obj;
using RallaLix.Engine.Rtf;
using RallaLix.Engine.Cache.Img;
using Array = RallaLix.Engine.Pdf.Parser.Obj.Array;

namespace RallaLix.Engine.Pdf.Builder;

public sealed partial class PdfDocumentBuilder: PdfDoc {
    /// <summary>
    /// Dotted lines use round caps (1) with equal dash and gap of twice lineWidth. Dashed lines use cap 2
    /// with a dash of lineWidth and a gap of 2.5 times lineWidth. Otherwise the dash pattern is cleared.
    /// </summary>
    public void SetDottedDashed(bool dotted, bool dashed)
    {
        if (this.currentPage == null)
        {
            return;
        }
        if (dotted || dashed)
        {
            if (dotted)
            {
                this.SetLineCapStyle(1);
                // With lineWidth 0.5 the dash array holds a single value of 1, so dashes and gaps
                // are both one unit long.
                this.currentPage.Print("[" + JString.ValueOf(this.lineWidth * 2) + "] 0 d");
            }
            else
            {
                // The parameterless overload selects cap style 2. With lineWidth 2 the array below
                // gives a dash of 2 and a gap of 5.
                this.SetLineCapStyle();
                this.currentPage.Print("[" + JString.ValueOf(this.lineWidth) + " " + JString.ValueOf(this.lineWidth * 2.5) + "] 0 d");
            }
        }
        else
        {
            this.SetLineCapStyle();
            // An empty dash array with phase 0 restores a solid line.
            this.currentPage.Print("[] 0 d");
        }
    }

    /// <summary>
    /// Gives the PDF projecting square cap, "2 J".
    /// </summary>
    public void SetLineCapStyle()
    {
        SetLineCapStyle(2);
    }

    /// <summary>
    /// Emits the PDF "J" operator with the style passed through unchecked. PDF defines 0 as butt, 1
    /// as round and 2 as projecting square.
    /// </summary>
    public void SetLineCapStyle(int style)
    {
        if (this.currentPage == null)
        {
            return;
        }
        StringBuilder builder = new StringBuilder();
        builder.Append(style).Append(" J");
        this.currentPage.Print(builder.ToString());
    }

    /// <summary>
    /// Emits the PDF "j" operator. PDF defines 0 as miter, 1 as round and 2 as bevel joins.
    /// </summary>
    public void SetLineJoinStyle(int style)
    {
        if (this.currentPage == null)
        {
            return;
        }
        StringBuilder builder = new StringBuilder();
        builder.Append(style).Append(" j");
        this.currentPage.Print(builder.ToString());
    }

    /// <summary>
    /// Builds a "d" operator from FormatNumber output. A null array writes "[] " followed by the
    /// phase, which PDF treats as a solid line.
    /// </summary>
    public void SetLineDashArray(float[]? array, float phase)
    {
        if (this.currentPage == null)
        {
            return;
        }
        StringBuilder builder = new StringBuilder();
        builder.Append("[");
        if (array != null)
        {
            for (int i = 0; i < array.Length; ++i)
            {
                builder.Append(this.FormatNumber(array[i]));
                // The separator goes only between entries, so no space is left before the closing
                // bracket.
                if (i < array.Length - 1)
                    builder.Append(" ");
            }
        }
        builder.Append("] ");
        builder.Append(this.FormatNumber(phase)).Append(" d");
        this.currentPage.Print(builder.ToString());
    }

    /// <summary>
    /// Rejects rectangles under one unit wide or high. Otherwise it embeds the image, resolves its
    /// alias to the image object, registers a page pattern and fills the rectangle moved by shiftX
    /// and shiftY.
    /// </summary>
    public bool FillRectWithPattern(CachedImage img, double x,
        double y, double width, double height, double shiftX, double shiftY, int id, bool inArtifact)
    {
        if (width < 1.0 || height < 1.0 || this.currentPage == null)
        {
            return false;
        }
        string? alias = this.DrawImageInternal(img, img.GetUri(), inArtifact);
        PdfImageObject? imageObject = this.LookupImage(alias, null, inArtifact);
        // imageCounter is shared by the Im, Pa, Sh and Wm prefixes, so every generated resource
        // name gets a distinct number. For example, a counter of 4 gives "Pa4" and leaves 5.
        string name = "Pa" + this.imageCounter++;
        this.currentPage.AddPatternObject(name, imageObject, x, y, shiftX, shiftY);
        StringBuilder builder = new StringBuilder();
        // The pattern colour is selected inside q...Q and is dropped again by the Q after the
        // rectangle is filled.
        builder.Append("q /Pattern cs /").Append(name).Append(" scn ")
               .Append(x + shiftX).Append(" ").Append(y + shiftY).Append(" ").Append(width)
               .Append(" ").Append(height).Append(" re f Q");
        this.currentPage.Print(builder.ToString());
        return true;
    }

    public bool FillRectWithGradient(Gradient gradient,
        double x, double y, double width, double height)
    {
        if (width < 1.0 || height < 1.0 || this.currentPage == null)
        {
            return false;
        }
        // The gradient is registered as a page shading pattern under a counter-based "Sh" name,
        // just as the image pattern above is.
        string name = "Sh" + this.imageCounter++;
        this.currentPage.AddGradientObject(name, gradient, x, y, width, height);
        this.PushContext();
        this.SetClip(x, y, width, height);
        StringBuilder builder = new StringBuilder();
        // As with the pattern fill, the shading colour is set inside q...Q and discarded after
        // "re f". The fill stays within x/y/width/height through the clip set between PushContext
        // and PopContext.
        builder.Append("q /Pattern cs /").Append(name).Append(" scn ")
            .Append(x).Append(" ").Append(y).Append(" ").Append(width)
            .Append(" ").Append(height).Append(" re f Q");
        this.currentPage.Print(builder.ToString());
        this.PopContext();
        return true;
    }

    public bool StartFormula(string alt, int id,
        float width, float height, string lang)
    {
        // Opens two nodes. The first is keyed by id. The second takes alt text and size and may
        // not be created. Its result must be handed to EndFormula so that the close count matches.
        this.StartStructNode(StructTag.Formula, id, lang);
        bool nodeCreated = this.StartStructNode(StructTag.Formula, null, 
            alt, lang, width, height, null);
        // Marked content keyed by id begins after both nodes are open, so the content that follows
        // is attributed to them.
        this.StartMarkedContent(id, false);
        return nodeCreated;
    }

    public void EndFormula(bool nodeCreated)
    {
        // The optional inner node is closed first, then the Formula node opened by id, in reverse
        // order of StartFormula.
        if (nodeCreated)
        {
            this.EndStructNode();
        }
        this.EndStructNode(StructTag.Formula);
    }

    public bool StartImage(string? title, int id,
        float width, float height, string lang, string? extras)
    {
        this.StartStructNode(StructTag.Figure, id, lang);
        // The title is passed both as the title and as the alt text of the inner Figure node.
        bool nodeCreated = this.StartStructNode(StructTag.Figure, title, 
            title, lang, width, height, extras);
        this.StartMarkedContent(id, false);
        return nodeCreated;
    }

    public void EndImage(bool nodeCreated)
    {
        if (nodeCreated)
        {
            this.EndStructNode();
        }
        // Closes in reverse order of StartImage: the optional inner node first, then the Figure
        // node.
        this.EndStructNode(StructTag.Figure);
    }

    public bool DrawImage(CachedImage img, double x, double y,
        double iwidth, double iheight, int id, string? title, string? alt,
        string? extras, bool inArtifact, string? lang, bool taggedOutput)
    {
        try
        {
            // A missing height falls back to the natural image height. If a width is given and is
            // smaller than the natural width, the height is scaled to keep the aspect ratio. For
            // example, a 400x300 image with iwidth 200 gets iheight 300*200/400 = 150. A width at
            // or above the natural width leaves the natural height, with no enlargement.
            if (iheight <= 0)
            {
                iheight = img.GetHeight();
                if (iwidth > 0)
                {
                    int width = img.GetWidth();
                    if (width > iwidth)
                    {
                        iheight = (iheight * iwidth) / width;
                    }
                }
            }
            // The width is filled in after the height step, so proportional height scaling happens
            // only when the caller supplied a width.
            if (iwidth <= 0)
            {
                iwidth = img.GetWidth();
            }
        }
        catch (ImageFileFormatException)
        {
            /* Just keep the image size specified in the HTML */
        }

        // Skips images under one unit in either dimension, images lying wholly below y = 0 (y +
        // iheight < 0), and calls with no current page.
        if (iwidth < 1.0 || iheight < 1.0 || y+iheight < 0
            || this.currentPage == null)
        {
            return false;
        }
        // The image is embedded and added to the page resources before any structure node opens.
        // The returned alias is what "Do" refers to.
        string? alias = this.DrawImageInternal(img, img.GetUri(), inArtifact);
        bool nodeCreated = false;
        // Tagging happens only for non-artifact images when tagged output is on. The same
        // condition below closes exactly what is opened here.
        if (!inArtifact & taggedOutput)
        {
            this.StartStructNode(StructTag.Figure, id, lang);
            nodeCreated = this.StartStructNode(StructTag.Figure, 
                title, alt, lang, (float)iwidth, (float)iheight, extras);
            this.StartMarkedContent(id, false);
        }
        // These are the a, b, c and d entries of the "cm" matrix, with xOffset and yOffset as e
        // and f. By default the unit square is scaled to iwidth by a negative iheight, so unit y 0
        // lands at y+iheight and unit y 1 at y. For example, x 10, y 20, iwidth 100 and iheight 50
        // give the matrix 100 0 0 -50 10 70.
        double xu = iwidth;
        double yv = 0;
        double xv = 0;
        double yu = -iheight;
        double xOffset = x;
        double yOffset = y + iheight;
        CachedImage.ExifRotation? rotation = img.GetRotation();
        if (rotation != null)
        {
            // Every case still maps the unit square onto the box from x to x+iwidth and from y to
            // y+iheight, moving the offset to the corner where the image origin lands. The
            // 90-degree cases swap axes. For example, ROT_90CCW with x 10, y 20, iwidth 100 and
            // iheight 50 gives 0 50 100 0 10 20, which sends unit (1,0) to (10,70).
            switch ((CachedImage.ExifRotation) rotation)
            {
            case CachedImage.ExifRotation.ASIS:
                break;
            case CachedImage.ExifRotation.FLIP_H:
                xu = -iwidth;
                xOffset = x + iwidth;
                break;
            case CachedImage.ExifRotation.FLIP_HV:
                xu = -iwidth;
                yu = iheight;
                xOffset = x + iwidth;
                yOffset = y;
                break;
            case CachedImage.ExifRotation.FLIP_V:
                yu = iheight;
                yOffset = y;
                break;
            case CachedImage.ExifRotation.FLIP_90CCW:
                xu = 0;
                yv = iheight;
                xv = -iwidth;
                yu = 0;
                xOffset = x + iwidth;
                yOffset = y;
                break;
            case CachedImage.ExifRotation.ROT_90CCW:
                xu = 0;
                yv = iheight;
                xv = iwidth;
                yu = 0;
                yOffset = y;
                break;
            case CachedImage.ExifRotation.FLIP_90CW:
                xu = 0;
                yv = -iheight;
                xv = iwidth;
                yu = 0;
                break;
            case CachedImage.ExifRotation.ROT_90CW:
                xu = 0;
                yv = -iheight;
                xv = -iwidth;
                yu = 0;
                xOffset = x + iwidth;
                break;
            }
        }
        StringBuilder s = new StringBuilder();
        // The q...Q pair keeps the cm transform from affecting anything drawn after the image.
        s.Append("q ").Append(this.FormatNumber(xu)).Append(" ").Append(this.FormatNumber(yv))
         .Append(" ").Append(this.FormatNumber(xv)).Append(" ").Append(this.FormatNumber(yu))
         .Append(" ").Append(this.FormatNumber(xOffset)).Append(" ").Append(this.FormatNumber(yOffset))
         .Append(" cm ")
         .Append("/" + alias + " Do")
         .Append(" Q");
        this.currentPage.Print(s.ToString());
        if (!inArtifact & taggedOutput)
        {
            // The optional inner node is closed before the Figure node opened by id, mirroring the
            // opening order.
            if (nodeCreated)
            {
                this.EndStructNode();
            }
            this.EndStructNode(StructTag.Figure);
        }
        return true;
    }

    /**
     * Look for a previously loaded copy of this image in the document
     * 
     * @param path - path to find
     * @return image object
     */
    public PdfImageObject? LookupImage(string? path, bool inArtifact)
    {
        if (path != null)
        {
            // Scans every docImages entry and compares its image URI with the path. This is a
            // linear search that runs before any file is loaded.
            Iterator<string> it = this.docImages!.KeySet().Iterator();
            while (it.HasNext())
            {
                PdfImageObject imageObject = this.docImages.Get(it.Next())!;
                if (imageObject.img!.GetUri() != null 
                    && JString.Equals(imageObject.img.GetUri(), path))
                {
                    return imageObject;
                }
            }
            try
            {
                // When no embedded copy matches, the image is loaded from the file cache and
                // embedded, which also adds it to the current page. Then the new alias is
                // resolved. Format errors, or a null alias from DrawImageInternal, end in a null
                // result.
                CachedImage img = this.fontCache.fileCache.GetImage(path);
                string? alias = this.DrawImageInternal(img, path, inArtifact);
                return this.LookupImage(alias, null, inArtifact);
            }
            catch (ImageFileFormatException)
            {
            }
        }
        return null;
    }

    /**
     * Look for a previously loaded copy of this image in the document
     * 
     * @param key - key to find
     * @return image object
     */
    public PdfImageObject? LookupImage(string? key, string? path,
        bool inArtifact)
    {
        // A lookup by alias in docImages comes first; the path is looked up in tables only when there
        // is no alias or it is not found.
        if (key != null)
        {
            PdfImageObject? pio = this.docImages!.Get(key);
            if (pio != null)
            {
                return pio;
            }
        }
        if (path != null)
        {
            // tables maps an image URI to the object first embedded for it.
            return this.tables.Get(path);
        }
        return null;
    }

    /// <summary>
    /// Returns the page-resource alias of the image, or null when there is no current page or the
    /// image format is rejected.
    /// </summary>
    private string? DrawImageInternal(CachedImage img, string path, bool inArtifact)
    {
        if (this.currentPage == null)
        {
            return null;
        }
        try
        {
            // Images are de-duplicated by path through tables, so each source is embedded once per
            // document and only referenced again on later pages.
            PdfImageObject? imageObject = this.LookupImage(null, path, inArtifact);
            if (imageObject == null)
            {
                string name = "Im" + this.imageCounter++;
                // The PDF/A-1 flag is given to the image object when it is built, before
                // transparency is checked below.
                imageObject = new PdfImageObject(this.xref, name, 
                    img, this.pdfFormat.IsPdfa1()); 
                this.xref.Add(imageObject);
                // The image is stored under its alias, so LookupImage by key finds it later.
                this.docImages!.Put(name, imageObject); 
                if (imageObject.img != null && imageObject.img.GetUri() != null)
                {
                    // PutIfAbsent keeps the first object stored for a URI, and later lookups reuse
                    // that object.
                    this.tables.PutIfAbsent(imageObject.img.GetUri(), imageObject);
                }
                PdfImageMaskObject? transparency = imageObject.maskObject;
                if (transparency != null)
                {
                    // PDF/A-1 forbids transparency, so the mask gets no alias of its own. A
                    // warning is logged under the PEDANTIC policy and a status message is added.
                    if (this.pdfFormat.IsPdfa1())
                    {
                        this.Log(8, 
                            this.fontCache.fileCache.errorPolicy, 
                            Constants.ErrorPolicy.PEDANTIC, 
                            "Transparency in image " + path 
                            + " is not permitted in PDF/A-1");
                        this.renderContext!.statusMessages.Add(
                            StatusMessage.GetMessage(1, null));
                    }
                    else
                    {
                        // The soft mask gets its own "Im" alias and docImages entry next to the
                        // base image.
                        name = "Im" + this.imageCounter++;
                        transparency.SetAlias(name);
                        this.docImages!.Put(name, transparency);
                        /* if we have transparency, we need
                        * an output intent for blending
                        */
                        this.currentPage.transparencyGroup = true;
                        this.CreateOutputIntents();
                    }
                }
            }
            // Runs for both new and reused images, so each page that shows the image lists it in
            // its own resources.
            this.currentPage.AddImage(imageObject, imageObject.id, imageObject.@alias);
            if (imageObject.maskObject != null)
            {
                /* if we have transparency, we need
                 * an output intent for blending
                 */
                this.currentPage.transparencyGroup = true;
                // transparencyGroup is set per page, so it is set again each time the image is
                // used. CreateOutputIntents adds the intent only once per document.
                this.CreateOutputIntents();
            }
            return imageObject.@alias;
        }
        catch (ImageFileFormatException)
        {

        }
        return null;
    }

    public void CreateOutputIntents()
    {
        /* attach an output intent with an ICC output profile
         * (RGB, three components) to the document catalog
         */
        if (this.rootObj.Get(Keys.OutputIntents) == null)
        {
            // The catalog check above makes this run once per document, with a single output
            // intent in a new array.
            Array outputIntents = new Array(this.xref);
            this.rootObj.Set(Keys.OutputIntents, outputIntents);
            DictObject outputIntent = new DictObject(this.xref);
            outputIntents.Add(outputIntent);
            outputIntent.Set(Keys.DestOutputProfile, new Str("TBD"));
            outputIntent.Set(Keys.Type, new Name(Keys.OUTPUT_INTENT));
            outputIntent.Set(Keys.S, new Name("GTS_PDFA1"));
            outputIntent.Set(Keys.OutputCondition, new Str("TBD"));
            outputIntent.Set(Keys.OutputConditionIdentifier, new Str("TBD"));
            // The sRGB profile is read from the file cache into a stream whose N of 3 declares
            // three colour components.
            CachedItem item = this.fontCache.fileCache.GetItem("sRGB.icc");
            NewStreamObject iccProfile = new NewStreamObject(
                this.xref);
            this.xref.Add(iccProfile);
            iccProfile.Set(Keys.N, new Int(3));
            try
            {
                sbyte[] sRGB = item.GetBytes(this.fontCache.fileCache);
                iccProfile.Print(sRGB);
            }
            catch (ForcedTerminationException)
            {
                // ignore
            }
            // Replaces the string placeholder set earlier with a reference to the profile stream.
            outputIntent.Set(Keys.DestOutputProfile, 
                    new Ref(iccProfile.id, this.xref));
        }
    }

    private string CreateTransparencyGraphicsState(int alpha)
    {
        int? ialpha = JInteger.ValueOf(alpha);
        DictObject? gs = null;
        // One ExtGState per alpha value is cached document-wide in structParentMap. On the first call the map
        // is created empty, so no lookup is needed.
        if (this.structParentMap == null)
        {
            this.structParentMap = new HashMap<int?, DictObject>();
        }
        else
        {
            gs = this.structParentMap.Get(ialpha);
        }
        // For any alpha below full opacity, the page gets one ExtG dictionary, created only if it
        // has none yet.
        if (alpha != 255)
        {
            /* Set ExtG parameter with transparency settings */
            if (this.currentPage!.Get(Keys.ExtG) == null)
            {
                DictObject extG = new DictObject(this.xref);
                extG.Set(Keys.Type, new Name(Keys.ExtG));
                extG.Set(Keys.S, new Name("ca"));
                extG.Set(Keys.cs, new Name("ACSpaceRef"));
                this.currentPage.Set(Keys.ExtG, extG);
            }
        }
        string basename;
        if (alpha == 255)
        {
            // Names depend only on alpha, so the same name always points to the same cached
            // dictionary.
            basename = "ExtGAnyAlpha";                
        }
        else
        {
            basename = "ExtGAlpha" + alpha;
        }
        if (gs == null)
        {
            gs = new DictObject(this.xref);
            // Both CA (stroking) and ca (non-stroking) get alpha/255. For example, alpha 128 gives
            // about 0.502.
            Real ar = new Real((double)(alpha / 255f));
            gs.Set(Keys.CA, ar);
            gs.Set(Keys.ca, ar);
            this.xref.Add(gs);
            this.structParentMap.Put(ialpha, gs);
        }
        // The page ExtGState resource dictionary is created on demand. Setting the same name again
        // just rewrites the same reference.
        DictObject? cc = (DictObject?) this.currentPage!.GetResourcesDict().Get(
            Keys.ExtGState);
        if (cc == null)
        {
            cc = new DictObject(this.xref);
            this.currentPage.GetResourcesDict().Set(Keys.ExtGState, cc); 
        }
        /* Add this Transparency object to the CC of the page */
        cc.Set(basename, new Ref(gs.id, this.xref));
        return basename;
    }

    public string StartWatermark(float x, float y,
        PageSize pageSize, float scale, float opacity, float wmscale, float angle,
        bool print, bool screen)
    {
        string name = "Wm" + this.imageCounter++;
        // Only one page is saved, so a second StartWatermark before EndWatermark would replace the
        // saved page.
        this.currentPageSav = this.currentPage;
        // Drawing calls made until EndWatermark write into this watermark object instead of the
        // page.
        this.currentPage = new WatermarkObject(
            this.xref, pageSize, scale, false, x, y, 
            angle, wmscale, print, screen, this);
        this.xref.Add(this.currentPage);
        WatermarkObject watermarkUI_dict = new WatermarkObject(
            this.xref, pageSize, scale, true, 
            x, y, angle, wmscale, print, screen, this);
        this.xref.Add(watermarkUI_dict);
        // The UI copy shares the stream of the main watermark object, so both show the same
        // content. They are stored under name and name+"UI".
        watermarkUI_dict.ShareStreamWith((WatermarkObject) this.currentPage);
        if (this.watermarks == null)
        {
            this.watermarks = new HashMap<string, WatermarkObject>();
        }
        this.watermarks.Put(name, (WatermarkObject) this.currentPage);
        this.watermarks.Put(name + "UI", watermarkUI_dict);
        // Converts opacity to 0–255 with rounding. For example, 0.3 gives 76.5 + 0.5 = 77.
        this.SetOpacity(JavaCast.ToInt(255 * opacity + 0.5f));
        this.watermarkOutputMode = true;
        return name;
    }

    public void EndWatermark()
    {
        // Restores the page saved by StartWatermark and undoes the opacity and mode set there.
        this.currentPage = this.currentPageSav;
        this.ResetOpacity();
        this.watermarkOutputMode = false;
    }

    public void EndPageBackground()
    {
        // Restores only currentPage. Opacity and watermarkOutputMode stay as they are.
        this.currentPage = this.currentPageSav;
    }

    public void ApplyWatermarkToCurrentPage(
        string? watermarkID, string? alt)
    {
        // Does nothing until some watermark has been started.
        if (this.watermarks == null)
        {
            return;
        }
        WatermarkObject watermark = this.watermarks.Get(watermarkID!)!;
        if (watermark != null)
        {
            // Each page gets its own copy of the stored watermark, added to xref and marked in
            // use.
            WatermarkObject watermarkDict = new WatermarkObject(watermark);
            this.xref.Add(watermarkDict);
            watermarkDict.SetInUse();
            this.currentPage!.AddWatermark(watermarkDict);
            // The copy takes the next page structure id as its StructParent. An annotation
            // structure node carrying the alt text is then opened for it.
            watermarkDict.AddEntry(Keys.StructParent, 
                new Int(this.pageStructIdCounter++));
            StartAnnotStructNode(watermarkDict, alt, 
                null, this.lang, 0, 0, null);
        }
    }

    public void StartTable(Color background, bool firstChild,
        float width, float height, int leftMargin, 
        int topMargin, int rightMargin, int bottomMargin, 
        string title, string lang, string? extras)
    {
        // Only the title, language, size and extras reach the structure tree. Background, margins
        // and layout flags have no effect here.
        this.StartStructNode(StructTag.Table, title, null, 
            lang, width, height, extras);
    }

    public void StartTableSection(StructTag? type, string title,
        float width, float height, string lang, string? extras)
    {
        this.StartStructNode(type, title, null, lang, width, height, extras);
    }

    public void StartRow(TableCellDescription[]? cells,
        Color background, bool keepTableTogether, bool keepRowTogether,
        bool headerRow, string title, float width,
        float height, string lang, string? extras)
    {
        // Cell lists, background and the keep-together flags do not affect output. Only a TR node
        // is opened.
        this.StartStructNode(StructTag.TR, title, null, 
            lang, width, height, extras);
    }

    public void StartCell(StructTag? tag, bool skip, float lineHeight, string title,
        float width, float height, string lang, string? extras)
    {
        this.StartStructNode(tag, title, null, 
            lang, width, height, extras);
    }

    public void EndCell(bool skip)
    {
        // Each End method in this group closes exactly one node, so table, section, row and cell
        // calls must nest properly.
        this.EndStructNode();
    }

    public void EndRow()
    {
        this.EndStructNode();
    }

    public void EndTableSection()
    {
        this.EndStructNode();
    }

    public void EndTable()
    {
        this.EndStructNode();
    }

    public void StartParagraph(bool nomargin,
        int leftMargin, int topMargin, int rightMargin, int bottomMargin,
        float lineHeight, Color bgColor, string title, float width,
        float height, string lang, string? extras)
    {
        // Div is the default when extras matches none of the keywords. The match ignores case, so
        // "H2" and "h2" both give H2.
        StructTag? structTag = StructTag.Div;
        if (JString.EqualsIgnoreCase("div", extras))
        {
            structTag = StructTag.Div;
        }
        else if (JString.EqualsIgnoreCase("section", extras))
        {
            // "section" and "sect" both map to Sect. "caption" and "figcaption" both map to
            // Caption.
            structTag = StructTag.Sect;
        }
        else if (JString.EqualsIgnoreCase("part", extras))
        {
            structTag = StructTag.Part;
        }
        else if (JString.EqualsIgnoreCase("sect", extras))
        {
            structTag = StructTag.Sect;
        }
        else if (JString.EqualsIgnoreCase("article", extras))
        {
            structTag = StructTag.Art;
        }
        else if (JString.EqualsIgnoreCase("caption", extras))
        {
            structTag = StructTag.Caption;
        }
        else if (JString.EqualsIgnoreCase("figure", extras))
        {
            structTag = StructTag.Figure;
        }
        else if (JString.EqualsIgnoreCase("figcaption", extras))
        {
            structTag = StructTag.Caption;
        }
        else if (JString.EqualsIgnoreCase("blockquote", extras))
        {
            structTag = StructTag.BlockQuote;
        }
        else if (JString.EqualsIgnoreCase("h1", extras))
        {
            structTag = StructTag.H1;
        }
        else if (JString.EqualsIgnoreCase("h2", extras))
        {
            structTag = StructTag.H2;
        }
        else if (JString.EqualsIgnoreCase("h3", extras))
        {
            structTag = StructTag.H3;
        }
        else if (JString.EqualsIgnoreCase("h4", extras))
        {
            structTag = StructTag.H4;
        }
        else if (JString.EqualsIgnoreCase("h5", extras))
        {
            structTag = StructTag.H5;
        }
        else if (JString.EqualsIgnoreCase("h6", extras))
        {
            structTag = StructTag.H6;
        }
        else if (JString.EqualsIgnoreCase("formula", extras))
        {
            structTag = StructTag.Formula;
        }
        else if (JString.EqualsIgnoreCase(HtmlConstants.FOOTNOTEREF.ToString(), extras))
        {
            // Footnote and endnote references are tagged as plain paragraphs.
            structTag = StructTag.P;
        }
        else if (JString.EqualsIgnoreCase(HtmlConstants.ENDNOTEREF.ToString(), extras))
        {
            structTag = StructTag.P;
        }
        this.StartStructNode(structTag, title, null, 
            lang, width, height, extras);
    }

    public void EndParagraph()
    {
        this.EndStructNode();
    }

    /// <summary>
    /// Floats open no structure node, so EndFloat closes none.
    /// </summary>
    public void StartFloat(bool left, string title, 
        float width, float height, string lang, string? extras)
    {
    }

    public void EndFloat()
    {
    }

    public void StartList(bool ordered, int type,
        int hash, string title, float width, float height, 
        string lang, string? extras)
    {
        // Only an extras value exactly equal to "list" (case-sensitive) gives an L node. Anything
        // else opens LI.
        this.StartStructNode(JString.Equals("list", extras) ? StructTag.L : StructTag.LI,
            title, null, lang, width, height, extras);
    }

    public void StartListItem(int level, bool ordered,
        string? num, int hash, string title, float width, float height, 
        string lang, string? extras)
    {
        StructTag? structTag;
        // Negative levels are codes: -1 gives LBody, -2 gives Lbl and -3 gives TOCI. Zero or any
        // positive level opens LI.
        switch (level)
        {
        case -1:
            structTag = StructTag.LBody;
            break;
        case -2:
            structTag = StructTag.Lbl;
            break;
        case -3:
            structTag = StructTag.TOCI;
            break;
        default:
            structTag = StructTag.LI;
            break;
        }
        this.StartStructNode(structTag, title, null, 
            lang, width, height, extras);
    }

    public void EndListItem(TextAlign? align, bool endsNestedList)
    {
        // The alignment and nesting flags are not used. One structure node is closed.
        this.EndStructNode();
    }

    public void EndList()
    {
        this.EndStructNode();
    }
}
