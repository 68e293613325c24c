/*
 * Builds a composite-font PDF entry for a TrueType or CFF-outlined font out of its cached metrics.
 * The constructor fixes the embedding choice and the external font name and sets the top-level
 * entries. Touch runs once per object and does the real work. It gathers the used glyphs,
 * optionally embeds a subset or optimized font stream, then adds a font descriptor, a single
 * descendant font dictionary, a ToUnicode CMap and, in some cases, a glyph-presence bitmap to the
 * cross-reference table. The subsetting step in Touch stores newGlyphIds, which GetCIDFontType2
 * later reads, so that ordering inside Touch matters.
 */
namespace RallaLix.Engine.Pdf.Builder;

using RallaLix.Engine.Fonts;
using RallaLix.Engine.Pdf.Parser;
using RallaLix.Engine.Pdf.Parser.Obj;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

/// <summary>PDF object representing TrueType font.</summary>
public sealed class PdfTrueTypeFontObject : PdfFontObject
{
    private const string IdentityOrdering = "Identity";
    private const string AdobeRegistry = "Adobe";
    private bool embedFont;
    private bool embedAllGlyphs;
    private bool forceCidFont;
    private RallaLix.Engine.Fonts.FontCache fontCache;
    private string fontName;
    private int[] newGlyphIds;

    /// <summary>
    /// Create PDF font object based on CachedFontMetrics. This method will create unembedded (9 fonts)
    /// or embedded Type0/CIDFontType2 fonts (any other font).
    /// </summary>
    /// <param name="xref">Reference table</param>
    /// <param name="fontCache">Font cache which contains font previously loaded</param>
    /// <param name="cfm">TTF Font to copy</param>
    /// <param name="subsetTag">Subset tag</param>
    /// <param name="embed">Should it be embedded?</param>
    /// <param name="allGlyphs">
    /// If embedding, should all glyphs be embedded or only ones that were used? Using only used glyphs
    /// reduces file size, but subsequent modifications are prohibitted to the document.
    /// </param>
    /// <param name="forceCID">
    /// Should CIDFontType2 be used even for one plane, <c>true</c> or should it only be used for
    /// multiplane fonts?
    /// </param>
    public PdfTrueTypeFontObject(RallaLix.Engine.Pdf.Parser.Objects xref,
                                         FontCache fontCache, CachedFontMetrics cfm,
                                         string subsetTag, bool embed, bool allGlyphs, bool forceCID)
        : base(xref, cfm)
    {
        // tt is read on the very next lines, so metrics are loaded lazily here if they are not yet
        // present.
        if(cfm.tt is null)
        {
            cfm.InitMetrics();
        }

        // forceCID implies embedding: with embed false and forceCID true, embedFont is still true,
        // and this also changes the external name computed next.
        embedFont = embed |  forceCID;
        fontName = cfm.tt.GetExternalName(subsetTag, embedFont);
        Set(baa.bgq.pI(), new Name(baa.bgq.BuU()));
        // It is unclear from PDF1.7 documentation whether this is required, but Acrobat does set it and Preflight sometimes chokes if it is not present,
        // so just do whatever Acrobat does
        Set(baa.bgq.Sp(), new Name(fontName));
        Set(baa.bgq.BQM(), new Name(baa.bgq.BCW()));
        // These settings are only stored here; they are consumed later by Touch and its helper
        // methods.
        embedAllGlyphs = allGlyphs;
        forceCidFont = forceCID;
        this.fontCache = fontCache;
    }

    public override void Touch(HashMap<Id, Ref>? duplicates)
    {
        // The touched flag makes repeated calls no-ops, so shared streams and dictionaries are
        // added to xref only once.
        if(touched)
        {
            return;
        }

        HashMap<int?, GlyphItem> used_glyphs = cfm.GetUsedGlyphs(embedAllGlyphs);
        bool embed = embedFont;
        Ref? fontStreamRef = null;
        // When the font is embedded, the stream is registered in xref before its content is
        // written so it already has an id for the Ref built below.
        if(embed)
        {
            NewStreamObject fontStream = new NewStreamObject(xref);
            xref.Add(fontStream);
            TrueType.Subset? subset = cfm.tt.GetRenumberedSubset(fontCache, used_glyphs);
            // A renumbered subset also returns the new glyph id table. GetCIDFontType2 needs that
            // table for its map stream, so this must run before the descendant font is built.
            if(subset is not null)
            {
                fontStream.Print(subset.bytes);
                newGlyphIds = subset.newGlyphIds;
            }
            else
            {
                fontStream.Print(cfm.tt.GetOptimizedFontBytes(fontCache, used_glyphs));
            }

            if(cfm.tt.cff)
            {
                fontStream.Set(baa.bgq.pI(), new Name(baa.bgq.Buu()));
            }

            fontStreamRef = new Ref(fontStream.id, xref);
        }

        // The order here is fixed: the descriptor must exist in xref before its id is referenced
        // from the descendant font, and that font's id is then wrapped in the single-element
        // array.
        DictObject fontDescriptor = GetFontDescriptor(xref, fontStreamRef);
        xref.Add(fontDescriptor);
        DictObject cidft2 = GetCIDFontType2(xref, new Ref(fontDescriptor.id, xref), used_glyphs);
        xref.Add(cidft2);
        Array df = new Array(xref);
        df.Add(new Ref(cidft2.id, xref));
        Set(baa.bgq.BuV(), df);
        NewStreamObject? toUnicode = GetToUnicode(xref, used_glyphs);
        // GetToUnicode returns null when no non-null glyphs are used, and the entry is then left
        // out.
        if(toUnicode is not null)
        {
            xref.Add(toUnicode);
            Set(baa.bgq.But(), new Ref(toUnicode.id, xref));
        }

        // The glyph bitmap is attached to the descriptor only when the font is forced to CID,
        // embedded and not CFF.
        if(forceCidFont && embed && !cfm.tt.cff)
        {
            NewStreamObject cidSet = GetCIDSet(xref, used_glyphs);
            xref.Add(cidSet);
            fontDescriptor.Set(baa.bgq.Buv(), new Ref(cidSet.id, xref));
        }

        base.Touch(duplicates);
    }

    public DictObject GetFontDescriptor(RallaLix.Engine.Pdf.Parser.Objects xref,
                                        Ref fontStream)
    {
        DictObject fd = new DictObject(xref);
        fd.Set(baa.bgq.Rl(), new Name(baa.bgq.BUz()));
        // Font units are scaled to 1000 units per em with integer division. For example, an
        // ascender of 1854 at resolution 2048 gives 1854000 / 2048 = 905.
        fd.Set(baa.bgq.BuW(), new Int(cfm.tt.os2.sTypoAscender * 1000 / cfm.tt.head.resolution));
        fd.Set(baa.bgq.Buw(), new Int(cfm.tt.os2.sCapHeight * 1000 / cfm.tt.head.resolution));
        fd.Set(baa.bgq.BuX(), new Int(cfm.tt.os2.sTypoDescender * 1000 / cfm.tt.head.resolution));
        fd.Set(baa.bgq.BUZ(), new Name(fontName));
        fd.Set(baa.bgq.Bux(), new Real((float)cfm.tt.italicAngle));
        fd.Set(baa.bgq.BuY(), new Int(80));
        Array bbox = new Array(xref);
        bbox.Add(new Int(cfm.tt.head.xMin * 1000 / cfm.tt.head.resolution));
        bbox.Add(new Int(cfm.tt.head.yMin * 1000 / cfm.tt.head.resolution));
        bbox.Add(new Int(cfm.tt.head.xMax * 1000 / cfm.tt.head.resolution));
        bbox.Add(new Int(cfm.tt.head.yMax * 1000 / cfm.tt.head.resolution));
        fd.Set(baa.bgq.BuO(), bbox);
        // fontStream is null for unembedded fonts, so no font file entry is written. Otherwise the
        // key depends on whether the outlines are CFF.
        if(fontStream is not null)
        {
            if(cfm.tt.cff)
            {
                fd.Set(baa.bgq.Buy(), fontStream);
            }
            else
            {
                fd.Set(baa.bgq.BuZ(), fontStream);
            }
        }

        // Flag bits are assembled from the metrics: 1 when monospaced, exactly one of 4 (decoFont)
        // or 32 (otherwise), 64 when bit 2 of head.mac is set, and 262144 when bit 1 of head.mac
        // is set. A monospaced non-deco font with mac = 3 gives 1 | 32 | 64 | 262144 = 262241.
        int flags = 0;
        if(cfm.tt.isMonospaced)
        {
            flags |= 1;
        }

        flags |= cfm.tt.decoFont ? 4 : 32;
        if((cfm.tt.head.mac & 2) != 0)
        {
            flags |= 64;
        }

        if((cfm.tt.head.mac & 1) != 0)
        {
            flags |= 262144;
        }

        fd.Set(baa.bgq.BRe(), new Int(flags));
        return fd;
    }

    public DictObject GetCIDFontType2(RallaLix.Engine.Pdf.Parser.Objects xref,
                                      Ref fontDescriptor,
                                      HashMap<int?, GlyphItem> usedGlyphs)
    {
        DictObject cidft2 = new DictObject(xref);
        Collection<GlyphItem> values = usedGlyphs.Values();
        Iterator<GlyphItem> iterator = values.Iterator();
        // Null glyph entries are dropped through the values view before copying, so the sort and
        // the width loop never see null.
        while(iterator.HasNext())
        {
            if(iterator.Next() is null)
            {
                iterator.Remove();
            }
        }

        GlyphItem[] glyphs = values.ToArray(new GlyphItem[values.Size()]);
        Arrays.Sort(glyphs, new GlyphCodeComparator());
        cidft2.Set(baa.bgq.Rl(), new Name(baa.bgq.So()));
        if(cfm.tt.cff)
        {
            cidft2.Set(baa.bgq.pI(), new Name(baa.bgq.Buz()));
        }
        else
        {
            cidft2.Set(baa.bgq.pI(), new Name(baa.bgq.BVA()));
            // The map stream is written only when subsetting produced renumbered ids. Otherwise a
            // name value is used instead.
            if(newGlyphIds is not null)
            {
                NewStreamObject cidToGidMap = new NewStreamObject(xref);
                sbyte[] cidToGidMapBytes = new sbyte[newGlyphIds.Length * 2];
                for(int ii = 0; ii < newGlyphIds.Length; ii++)
                {
                    // Each new glyph id is stored as two bytes, high byte first. For example, 300
                    // becomes 0x01, 0x2C. Entry ii corresponds to code ii.
                    cidToGidMapBytes[2 * ii] = unchecked((sbyte)(newGlyphIds[ii] >> 8));
                    cidToGidMapBytes[2 * ii + 1] = unchecked((sbyte)newGlyphIds[ii]);
                }

                cidToGidMap.Print(cidToGidMapBytes);
                xref.Add(cidToGidMap);
                cidft2.Set(baa.bgq.BVa(), new Ref(cidToGidMap.id, xref));
            }
            else
            {
                cidft2.Set(baa.bgq.BVa(), new Name(baa.bgq.Zv()));
            }
        }

        cidft2.Set(baa.bgq.Sp(), new Name(fontName));
        cidft2.Set(baa.bgq.BUz(), fontDescriptor);
        DictObject csi = new DictObject(xref);
        csi.Set(baa.bgq.BVB(), new Str(baa.bgq.Zv()));
        csi.Set(baa.bgq.BVb(), new Str(baa.bgq.BhY()));
        csi.Set(baa.bgq.BVC(), new Int(0));
        cidft2.Set(baa.bgq.BVc(), csi);
        Array w = new Array(xref);
        Array? last_glyph = null;
        // Starting at -10 means the first glyph with a non-negative code can never continue a run,
        // so it always opens a new one.
        int range_begin = -10;
        for(int ii = 0; ii < glyphs.Length; ii++)
        {
            GlyphItem gi = glyphs[ii];
            // Glyphs of width 1000 are not listed. Skipping one also breaks the run, because
            // range_begin is not advanced.
            if(gi.width != 1000)
            {
                int cur_code = gi.glyphCode;
                // Consecutive codes share one width array. For example, codes 3 (500), 4 (600) and
                // 6 (700) yield [3 [500 600] 6 [700]].
                if(cur_code != range_begin + 1)
                {
                    w.Add(new Int(cur_code));
                    last_glyph = new Array(xref);
                    w.Add(last_glyph);
                }

                last_glyph.Add(new Int(gi.width));
                range_begin = cur_code;
            }
        }

        // The widths entry is omitted entirely when every used glyph has width 1000.
        if(w.Size() > 0)
        {
            cidft2.Set(baa.bgq.qS(), w);
        }

        return cidft2;
    }

    /// <exception cref="RallaLix.Java.Io.IOException"></exception>
    public NewStreamObject GetCIDSet(RallaLix.Engine.Pdf.Parser.Objects xref,
                                     HashMap<int?, GlyphItem> usedGlyphs)
    {
        NewStreamObject cidSet = new NewStreamObject(xref);
        Collection<GlyphItem> values = usedGlyphs.Values();
        Iterator<GlyphItem> iterator = values.Iterator();
        while(iterator.HasNext())
        {
            if(iterator.Next() is null)
            {
                iterator.Remove();
            }
        }

        GlyphItem[] glyphs = values.ToArray(new GlyphItem[values.Size()]);
        Arrays.Sort(glyphs, new GlyphCodeComparator());

        // With no glyphs, an empty stream is still returned, because Touch adds whatever this
        // returns.
        if(glyphs.Length == 0)
        {
            return cidSet;
        }

        // Glyphs are sorted, so the last one has the largest code, which sets the bitmap size. For
        // example, a max code of 17 gives 17 / 8 + 1 = 3 bytes.
        sbyte[] mapBytes = new sbyte[(glyphs[glyphs.Length - 1].glyphCode / 8 + 1)];
        for(int ii = 0; ii < glyphs.Length; ii++)
        {
            int code = glyphs[ii].glyphCode;
            // Bits are filled most significant first. For example, code 10 sets byte 1 with
            // BITS[2] = 0x20.
            mapBytes[code / 8] |= BITS[code % 8];
        }

        cidSet.Print(mapBytes);
        return cidSet;
    }

    /// <summary>
    /// Holds one single-bit mask per bit position within a byte, indexed by code % 8. It is filled
    /// in the static constructor.
    /// </summary>
    private static readonly sbyte[] BITS;

    /// <summary>Create ToUnicode for font cache</summary>
    /// <param name="xref"></param>
    /// <param name="usedGlyphs"></param>
    /// <returns>ToUnicode stream object</returns>
    public NewStreamObject? GetToUnicode(RallaLix.Engine.Pdf.Parser.Objects xref,
                                        HashMap<int?, GlyphItem> usedGlyphs)
    {
        Collection<GlyphItem> values = usedGlyphs.Values();
        Iterator<GlyphItem> iterator = values.Iterator();
        while(iterator.HasNext())
        {
            if(iterator.Next() is null)
            {
                iterator.Remove();
            }
        }

        GlyphItem[] glyphs = values.ToArray(new GlyphItem[values.Size()]);
        Arrays.Sort(glyphs, new GlyphCodeComparator());

        if(glyphs.Length == 0)
        {
            return null;
        }

        NewStreamObject cmap = new NewStreamObject(xref);
        StringBuilder buf = new StringBuilder().Append(baa.bgq.BVD
                ())
            .Append(baa.bgq.BVd())
            .Append(baa.bgq.BVE())
            .Append(baa.bgq.BVe())
            .Append(baa.bgq.BVF())
            .Append(baa.bgq.BVf())
            .Append(baa.bgq.BVG())
            .Append(baa.bgq.BVg())
            .Append(baa.bgq.BVH())
            .Append(baa.bgq.BVh())
            .Append(baa.bgq.BVI())
            .Append(baa.bgq.BVi())
            .Append(baa.bgq.BVJ());
        // Mapping entries are emitted in blocks of at most 100, each with its own count header.
        // For example, 250 glyphs give blocks of 100, 100 and 50. The block separator is written
        // only before the second and later blocks.
        int bfCount = 0;
        for(int ii = 0; ii < glyphs.Length; ii++)
        {
            if(bfCount == 0)
            {
                if(ii != 0)
                {
                    buf.Append(baa.bgq.BVj());
                }

                bfCount = JMath.Min(100, glyphs.Length - ii);
                buf.Append(bfCount).Append(baa.bgq.BVK());
            }

            bfCount--;

            GlyphItem gi = glyphs[ii];
            // Each entry maps a single code to itself as a range, followed by its Unicode
            // destination.
            string gs = RallaLix.Engine.Fonts.TrueType.ToHex(gi.glyphCode);

            // A utf32 value of 0 means none was recorded, so the destination comes from the
            // glyph's chars instead.
            if(gi.utf32 != 0)
            {
                string s = JInteger.ToHexString(gi.utf32);
                if(JString.Length(s) < 8)
                {
                    // Short hex strings are padded by prepending BCz() and then dropping as many
                    // leading characters as s has, so the result takes the length of that prefix.
                    s = JString.Substring(baa.bgq.BCz() + s, JString.Length(s));
                }

                s = baa.bgq.hS() + s + baa.bgq.CK();
                buf.Append(gs).Append(gs).Append(s).Append(baa.bgq.BY());
            }
            else
            {
                buf.Append(gs).Append(gs).Append(RallaLix.Engine.Fonts.TrueType.ToHex(gi.chars)).Append(baa.bgq.BY());
            }
        }

        buf.Append(baa.bgq.BVk());
        cmap.Print(buf.ToString());
        return cmap;
    }

    /// <summary>Comparator object that compares GlyphItem objects based on glyphCode field</summary>
    public sealed class GlyphCodeComparator : Comparator<GlyphItem>, Serializable
    {
        internal const long SerialVersionUid = 1L;

        /// <summary>
        /// Orders by ascending glyphCode. It is used by every method that sorts the used glyphs.
        /// </summary>
        public int Compare(GlyphItem o1, GlyphItem o2)
        {
            int c1 = o1.glyphCode;
            int c2 = o2.glyphCode;
            return c1 - c2;
        }
    }

    public override bool Equals(object? o)
    {
        return base.Equals(o);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    static PdfTrueTypeFontObject()
    {
        BITS = new sbyte[] {unchecked((sbyte)0x80), unchecked((sbyte)0x40), unchecked((sbyte)0x20), unchecked((sbyte)0x10), unchecked((sbyte)0x08), unchecked((sbyte)0x04), unchecked((sbyte)0x02), unchecked((sbyte)0x01)
        };
    }
}
