namespace RallaLix.Engine.Pdf.Builder;

using RallaLix.Engine.Pdf.Parser;
using RallaLix.Engine.Pdf.Parser.Obj;
using RallaLix.Engine.Util;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

/// <summary>A PDF page that contains the content for a watermark</summary>
public sealed class WatermarkObject : PdfPageObject
{
    public DictObject ap;
    public Array annots;
    private float posX;
    private float posY;
    private float rotationAngle;
    private float watermarkScale;
    private WatermarkObject? streamSource;

    // for front/back watermarks: stream is reused, dicts are not.
    private WatermarkObject? streamSharer;

    public bool referenced;

    /// <param name="xref">Cross table reference</param>
    /// <param name="pageSize">PageSize object for watermark</param>
    /// <param name="scale">Pixel size scale of watermark</param>
    /// <param name="rotated">Is the watermark rotated?</param>
    /// <param name="x">X location of watermark</param>
    /// <param name="y">Y location of watermark</param>
    /// <param name="angle">Angle of watermark</param>
    /// <param name="wmscale">Scale of watermark</param>
    /// <param name="print">Display at print?</param>
    /// <param name="screen">Display on screen?</param>
    public WatermarkObject(RallaLix.Engine.Pdf.Parser.Objects xref, PageSize pageSize,
                              float scale, bool rotated, float x, float y, float angle,
                              float wmscale, bool print, bool screen, PdfDoc main) : base(xref)
    {
        // Annotation flags: 4 is set when the watermark is printed, and 32 is set when it is not
        // shown on screen.
        int f = 0;
        if(print)
        {
            f |= 4;
        }

        if(!screen)
        {
            f |= 32;
        }

        width = pageSize.width;
        height = pageSize.height;
        watermarkScale = wmscale;
        this.rotated = rotated;
        this.scale = scale;
        this.main = main;
        posX = x;
        posY = y;
        rotationAngle = angle;
        AddEntry(baa.bgq.Rl(), new Name(baa.bgq.RM()));
        AddEntry(baa.bgq.pI(), new Name(baa.bgq.BVL()));
        AddEntry(baa.bgq.Ei(), new Int(f));
        ap = new DictObject(xref);
        AddEntry(baa.bgq.Rs(), ap);
        stream = new NewStreamObject(xref);
        stream.AddEntry(baa.bgq.pI(), new Name(baa.bgq.SG()));
        float _width = width;
        float _height = height;
        // For a rotated page the width and height of the box are swapped, and a transform is
        // written ahead of any content.
        if(rotated)
        {
            _width = height;
            _height = width;
            StringBuilder cm = new StringBuilder();
            cm.Append(baa.bgq.BuB()).Append(0).Append(baa.bgq.ba()).Append(width).Append(baa.bgq
                    .Bjl());
            Print(cm.ToString());
        }

        // The stream box and the page box are separate Array instances so that each dictionary
        // owns its own array.
        Array bbox = new Array(xref);
        bbox.Add(new Real(0.0));
        bbox.Add(new Real(0.0));
        bbox.Add(new Real(_width));
        bbox.Add(new Real(_height));
        stream.Set(baa.bgq.Sg(), bbox);
        Array bbox2 = new Array(xref);
        bbox2.Add(new Real(0.0));
        bbox2.Add(new Real(0.0));
        bbox2.Add(new Real(_width));
        bbox2.Add(new Real(_height));
        AddEntry(baa.bgq.qc(), bbox2);
        DictObject resources = GetResourcesDict();
        procSet = new Array(xref);
        resources.AddEntry(baa.bgq.BRs(), procSet);
        procSet.Add(new Name(baa.bgq.Bc()));
        procSet.Add(new Name(baa.bgq.QO()));
        procSet.Add(new Name(baa.bgq.BRT()));
        procSet.Add(new Name(baa.bgq.BRt()));
        procSet.Add(new Name(baa.bgq.BRU()));
    }

    /// <summary>
    /// Shares the dictionary's entries map, so changes made through either object show in the
    /// other.
    /// </summary>
    public WatermarkObject(DictObject dict) : base(dict.xref)
    {
        entries = dict.entries;
    }

    public WatermarkObject(WatermarkObject dict) : base(dict.xref)
    {
        // Copies the entries map but keeps the same appearance dictionary and stream as the
        // source.
        entries = new HashMap<string, Obj>(dict.entries);
        ap = dict.ap;
        stream = dict.stream;
        main = dict.main;
    }

    /// <summary>Call when this page has been added to a document</summary>
    public void SetInUse()
    {
        referenced = true;
        // The stream is added to xref and to the appearance dictionary only here, so a watermark
        // that is never put in use writes no stream.
        xref.Add(stream);
        ap.AddEntry(baa.bgq.RT(), new Ref(stream.id, xref));
    }

    /// <summary>Find the object that provided the stream and bind this object to that one, so the same content can be reused multiple times without adding new streams to the document
    /// 
    /// Cause: Since we share the same stream, we must also be sure to share the resource and procSet objects
    /// To do this, we copy references to the respective objects into this one.
    /// </summary>
    /// <param name="other"></param>
    public void ShareStreamWith(WatermarkObject other)
    {
        // The links run both ways: output from other is echoed to this object, and this object
        // takes its resources from other.
        streamSource = other;
        other.streamSharer = this;
    }

    /// <summary>Method copied from PdfPageObject</summary>
    public override void SetClipPath()
    {
    }

    /// <summary>Method copied from PdfPageObject</summary>
    /// <param name="fullframe"></param>
    /// <param name="rotated"></param>
    public override void ModifyCTM(bool fullframe, bool rotated)
    {
        ModifyCTM(fullframe);
    }

    public override void ModifyCTM(bool bgmode)
    {
        // Scaling flips y, the origin moves to posX and height - posY, and the rotation by the
        // angle is applied after that; the order of these matters.
        double st = JMath.Sin(JMath.ToRadians((double)rotationAngle));
        double ct = JMath.Cos(JMath.ToRadians((double)rotationAngle));
        // height - posY to adjust y to coord system
        StringBuilder cm = new StringBuilder();
        cm.Append(RallaLix.Engine.Util.Util.FormatDouble(scale * watermarkScale)).Append(baa.bgq.Sw()).Append(RallaLix.Engine.Util.Util.FormatDouble(-scale
                                                                                                                         *
                                                                                                                         watermarkScale))
            .Append(baa.bgq.ba())
            .Append(RallaLix.Engine.Util.Util.FormatDouble(posX))
            .Append(baa.bgq.ba())
            .Append(RallaLix.Engine.Util.Util.FormatDouble(height - posY))
            .Append(baa.bgq.Bjl());
        cm.Append(RallaLix.Engine.Util.Util.FormatDouble(ct)).Append(baa.bgq.ba()).Append(RallaLix.Engine.Util.Util.FormatDouble(st)).
            Append(baa.bgq.ba())
            .Append(RallaLix.Engine.Util.Util.FormatDouble(-st))
            .Append(baa.bgq.ba())
            .Append(RallaLix.Engine.Util.Util.FormatDouble(ct))
            .Append(baa.bgq.ba())
            .Append(0)
            .Append(baa.bgq.ba())
            .Append(0)
            .Append(baa.bgq.Bjl());
        cm.Append(baa.bgq.Bub());
        Print(cm.ToString());
    }

    public override void AddWatermark(WatermarkObject watermark)
    {
    }

    public override double TranslateToPhysicalY(double y)
    {
        // Header height counts only outside page markup mode; ReserveHeaderSpace always forces it
        // to zero here.
        return height - (margins is not null ? margins.top : 0)
                      - (pageMarkupMode ? 0 : headerHeight) - y;
    }

    public override double TranslateToPhysicalX(double x)
    {
        return (margins is not null ? margins.left : 0) + x;
    }

    public override string GetContent()
    {
        StringBuilder content = new StringBuilder();
        try
        {
            content.Append(JString.NewString(stream.bytes, baa.bgq.r()));
        }
        catch(UnsupportedEncodingException)
        {
        }

        return content.ToString();
    }

    public override DictObject GetResourcesDict()
    {
        // try to get valid dictionary entry if one not already exist
        DictObject resourcesEntry = null;
        // Resources may be a reference, which is type 2 and is fetched, or an inline dictionary,
        // which is type 10. On a fetch failure or any other type, null is returned.
        PdfObject dictEntry = stream.Get(baa.bgq.SH());
        if(dictEntry is null)
        {
            resourcesEntry = new DictObject(xref);
            // there is no resource entry in this PDF content, create it
            stream.Set(baa.bgq.SH(), resourcesEntry);
        }
        else if(dictEntry.GetType() == 2)
        {
            try
            {
                resourcesEntry = (DictObject)xref.FetchIfRef(dictEntry);
            }
            catch(RallaLix.Engine.Pdf.Parser.InvalidPdfFileFormatException e)
            {
                JThrowable.PrintStackTrace(e);
            }
            catch(System.IO.IOException e)
            {
                JThrowable.PrintStackTrace(e);
            }
        }
        else if(dictEntry.GetType() == 10)
        {
            resourcesEntry = (DictObject)dictEntry;
        }

        return resourcesEntry;
    }

    public override Array GetAnnotationsArray()
    {
        if(annots == null)
        {
            annots = new Array(xref);
        }

        return annots;
    }

    public override void WriteCode(string commands)
    {
        base.WriteCode(commands);
        // Content is forwarded to the sharing watermark so that both end up with the same
        // commands.
        if(streamSharer is not null)
        {
            streamSharer.WriteCode(commands);
        }
    }

    public override void Print(string string_)
    {
        base.Print(string_);
        if(streamSharer is not null)
        {
            streamSharer.Print(string_);
        }
    }

    /// <summary>Save command stack variables to commands</summary>
    public override void WriteStreamPrefix()
    {
    }

    public override void ReserveHeaderSpace(float space)
    {
        headerHeight = 0f;
    }

    public override void ReserveFooterSpace(float space)
    {
        footerHeight = 0f;
    }

    public void UpdateResources()
    {
        // Has an effect only after ShareStreamWith, and the source's stream must already hold both
        // entries.
        if(streamSource is not null)
        {
            Set(baa.bgq.SH(), streamSource.stream.Get(baa.bgq.SH()));
            Set(baa.bgq.qj(), streamSource.stream.Get(baa.bgq.qj()));
        }
    }

    /// <param name="doc">PDF document</param>
    /// <param name="out_">Output stream</param>
    /// <param name="objects">Array to use for cross-table</param>
    /// <param name="num">The current object number</param>
    /// <param name="gen">The current generation number</param>
    public override void Write(RallaLix.Engine.Pdf.Parser.CountingStream out_, PdfDoc doc,
                               HashMap<int?, long?> objects, int num, int gen)
    {
        // Watermarks that were never put in use produce no output.
        if(!referenced)
        {
            return;
        }

        base.Write(out_, doc, objects, num, gen);
    }

    public override bool Equals(object? o)
    {
        return base.Equals(o);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}
