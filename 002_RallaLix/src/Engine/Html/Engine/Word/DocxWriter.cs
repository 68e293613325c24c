/*
 * Packs an in-memory WordModel document into a WordprocessingML zip package and writes it to an
 * output stream. Write first collects the embedded font data and renders the header and footer
 * parts. It then renders the main body. Rendering hands out bookmark ids, drawing ids and
 * hyperlink relationship ids into fields that the later parts read: relationships, font table,
 * content types and settings. Block rendering is shared by all parts: AppendBlock dispatches
 * paragraphs and tables, paragraphs dispatch runs, shapes, images and fields, and text boxes and
 * table cells recurse back into AppendBlock. Static helpers format colours, escape XML text,
 * derive bookmark names and language tags, and compute font keys.
 */
using System;
using StringBuilder = RallaLix.Java.Lang.StringBuilder;

namespace RallaLix.Engine.Html.Engine.Word;

/// <summary>
/// Holds the counters and maps that rendering fills and packaging reads; each instance renders the
/// single WordModel.Document passed to its constructor.
/// </summary>
public sealed class DocxWriter
{
    private const string WordMlNamespace = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
    private const string RelationshipsNamespace = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
    private const string PackageRelationshipsNamespace = "http://schemas.openxmlformats.org/package/2006/relationships";
    /// <summary>
    /// Fixed entry timestamp, the same value WriteEntry passes to SetTime, so every archive entry
    /// carries one constant time and the output bytes do not depend on when the document is
    /// written.
    /// </summary>
    private const long EntryTime = 315532800000L;
    private readonly WordModel.Document document;
    /// <summary>
    /// Written into two core-property elements by CoreProperties; when null, both are left out.
    /// </summary>
    private readonly string created;
    /// <summary>
    /// Maps each distinct external link target to its relationship id and is filled while runs are
    /// rendered. Insertion order keeps ids and the written relationships in first-use order.
    /// </summary>
    private readonly RallaLix.Java.Util.Map<string, string> hyperlinks = new RallaLix.Java.Util.LinkedHashMap<string, string>();
    /// <summary>
    /// Next bookmark id. Headers, footers and body all share it, so ids stay unique across every
    /// part rendered by one writer.
    /// </summary>
    private int bookmarkId;
    /// <summary>
    /// Next drawing id, starting at 1 and advanced once per floating shape, inline shape, image and
    /// anchored image. The same value feeds ZOrder and the image relationship ids.
    /// </summary>
    private int drawingId = 1;
    /// <summary>
    /// Part name mapped to finished XML for each header and footer part. Insertion order fixes the
    /// archive entry order and the order of content-type overrides and relationships.
    /// </summary>
    private readonly RallaLix.Java.Util.Map<string, string> headerFooterParts = new RallaLix.Java.Util.LinkedHashMap<string, string>();
    /// <summary>
    /// Identity maps, so each Section object is looked up by reference rather than by equality.
    /// AppendSectionProperties reads the part name assigned here.
    /// </summary>
    private readonly RallaLix.Java.Util.Map<WordModel.Section, string> sectionHeaders = new RallaLix.Java.Util.IdentityHashMap<WordModel.Section, string>();
    private readonly RallaLix.Java.Util.Map<WordModel.Section, string> sectionFooters = new RallaLix.Java.Util.IdentityHashMap<WordModel.Section, string>();
    /// <summary>
    /// Every embedded font slot found in the document's fonts. A font's position plus one is the
    /// number used for its file, its relationship and its font-table reference.
    /// </summary>
    private readonly RallaLix.Java.Util.List<EmbeddedFont> embeddedFonts = new RallaLix.Java.Util.ArrayList<EmbeddedFont>();
    private const string ExtensionsMarker = " ##EXTENSIONS##";
    /// <summary>
    /// One embedded font file: the family key it belongs to, which of the four slots it fills, its
    /// raw bytes and the key derived from those bytes.
    /// </summary>
    public sealed class EmbeddedFont
    {
        public readonly string family;
        public readonly int slot;
        public readonly sbyte[] bytes;
        public readonly string key;

        public EmbeddedFont(string family, int slot, sbyte[] bytes)
        {
            this.family = family;
            this.slot = slot;
            this.bytes = bytes;
            this.key = DocxWriter.FontKey(bytes);
        }
    }

    /// <summary>
    /// Four slot names indexed by EmbeddedFont.slot, matching the 0..3 slot loop in Write.
    /// </summary>
    private static readonly string[] FontSlotNames = { baa.bgq.aen(), baa.bgq.aeO(), baa.bgq.aeo(), baa.bgq.aeP() };

    public DocxWriter(WordModel.Document doc, string created)
    {
        this.document = doc;
        this.created = created;
    }

    /// <summary>
    /// Builds and streams the whole package, and the order of steps matters. Embedded fonts must be
    /// collected before ContentTypes, Settings and FontTable read them. Headers and footers must be
    /// built before the body so AppendSectionProperties can find their names. The body must be
    /// rendered before DocumentRelationships and HeaderFooterRelationships, because rendering fills
    /// the hyperlinks map they list.
    /// </summary>
    public void Write(RallaLix.Java.Io.OutputStream out_)
    {
        foreach (var entry in this.document.fonts.EntrySet())
        {
            // Slots 0 to 3 per font; a null slot has no embedded data and is skipped.
            for (int slot = 0; slot < 4; slot++)
            {
                if (entry.GetValue().embedded[slot] != null)
                {
                    this.embeddedFonts.Add(new EmbeddedFont(entry.GetKey(), slot, entry.GetValue().embedded[slot]));
                }
            }
        }
        // Headers and footers render first, so they take the lowest bookmark and drawing ids and
        // the first hyperlink relationship ids.
        this.BuildHeadersAndFooters();
        // The body is rendered into a builder before any entry is written, so the hyperlinks it
        // registers are complete by the time relationships are written.
        StringBuilder docBuilder = this.DocumentBody();
        RallaLix.Java.Util.Zip.ZipOutputStream z = new RallaLix.Java.Util.Zip.ZipOutputStream(out_);
        // Level 9 is the highest deflate compression level.
        z.SetLevel(9);
        WriteEntry(z, baa.bgq.aaV(), this.ContentTypes());
        WriteEntry(z, baa.bgq.aav(), RootRelationships());
        WriteEntry(z, baa.bgq.aaW(), this.CoreProperties());
        WriteEntry(z, baa.bgq.aaw(), AppProperties());
        WriteEntry(z, baa.bgq.aaX(), docBuilder);
        // Language defaults and heading styles are emitted only for accessible documents;
        // otherwise Styles receives null and false.
        WriteEntry(z, baa.bgq.aax(), Styles(this.document.accessible ? WordLang(this.document.lang) : null, this.document.accessible && HasHeadings(this.document)));
        WriteEntry(z, baa.bgq.aaY(), this.Settings());
        WriteEntry(z, baa.bgq.aay(), this.FontTable());
        // Font relationships and font files are written only when at least one slot was embedded;
        // Settings and ContentTypes branch on the same check.
        if (!this.embeddedFonts.IsEmpty())
        {
            StringBuilder fsb = new StringBuilder(baa.bgq.aaZ());
            // The relationships builder opens with the same three header pieces that
            // DocumentRelationships and HeaderFooterRelationships use.
            fsb.Append(baa.bgq.aaz()).Append(baa.bgq.aBA()).Append(baa.bgq.Cs());
            for (int fi = 0; fi < this.embeddedFonts.Size(); fi++)
            {
                // The relationship number and the file number both use fi + 1, the same number
                // FontTable writes for that font, so the three stay in step. For example, the
                // third embedded font gets 3 in all three places.
                fsb.Append(baa.bgq.aBa()).Append(fi + 1).Append(baa.bgq.aBB()).Append(fi + 1).Append(baa.bgq.aBb());
                WriteEntry(z, baa.bgq.aBC() + (fi + 1).ToString() + baa.bgq.aBc(), ObfuscateFont(this.embeddedFonts.Get(fi)));
            }
            // The font relationships entry is closed and written only after all the font files.
            WriteEntry(z, baa.bgq.aBD(), fsb.Append(baa.bgq.aBd()).ToString());
        }
        WriteEntry(z, baa.bgq.aBE(), this.DocumentRelationships());
        // Each header or footer part gets its own relationship entry, and every one receives the
        // same content from HeaderFooterRelationships.
        foreach (var hdrEntry in this.headerFooterParts.EntrySet())
        {
            WriteEntry(z, baa.bgq.aBe() + hdrEntry.GetKey(), hdrEntry.GetValue());
            WriteEntry(z, baa.bgq.NP() + hdrEntry.GetKey() + baa.bgq.Np(), this.HeaderFooterRelationships());
        }
        // Image i is stored under the 1-based name from ImageFileName. An SVG companion, when
        // present, is stored under a second name with the same number.
        for (int i = 0; i < this.document.images.Size(); i++)
        {
            var idata = this.document.images.Get(i);
            WriteEntry(z, baa.bgq.aBF() + ImageFileName(i, idata), idata.bytes);
            if (idata.svg != null)
            {
                WriteEntry(z, baa.bgq.aBf() + (i + 1).ToString() + baa.bgq.NM(), idata.svg);
            }
        }
        // Finish completes the archive without closing the caller's stream.
        z.Finish();
    }

    /// <summary>
    /// Encodes text as UTF-8 in chunks of 1 &lt;&lt; 20 = 1048576 chars instead of encoding the
    /// whole string at once. A chunk may not end on a high surrogate; if it would, end moves back
    /// one so the pair is encoded together in the next chunk. Example: length 1048577 with a high
    /// surrogate at index 1048575 gives chunks 0..1048575 and 1048575..1048577. Empty content
    /// writes an empty entry.
    /// </summary>
    private static void WriteEntry(RallaLix.Java.Util.Zip.ZipOutputStream zip, string name, string content)
    {
        RallaLix.Java.Util.Zip.ZipEntry ze = new RallaLix.Java.Util.Zip.ZipEntry(name);
        ze.SetTime(315532800000L);
        zip.PutNextEntry(ze);
        int chunkSize = 1 << 20;
        int end;
        for (int off = 0; off < RallaLix.Java.Lang.JString.Length(content); off = end)
        {
            end = RallaLix.Java.Lang.JMath.Min(RallaLix.Java.Lang.JString.Length(content), off + chunkSize);
            if (end < RallaLix.Java.Lang.JString.Length(content) && char.IsHighSurrogate(RallaLix.Java.Lang.JString.CharAt(content, end - 1)))
            {
                end--;
            }
            zip.Write(RallaLix.Java.Lang.JString.GetBytes(RallaLix.Java.Lang.JString.Substring(content, off, end), RallaLix.Java.Nio.Charset.StandardCharsets.UTF_8));
        }
        zip.CloseEntry();
    }

    /// <summary>
    /// Same chunked UTF-8 encoding for a builder, so the large body is streamed without first being
    /// turned into a single string.
    /// </summary>
    private static void WriteEntry(RallaLix.Java.Util.Zip.ZipOutputStream zip, string name, StringBuilder content)
    {
        RallaLix.Java.Util.Zip.ZipEntry ze = new RallaLix.Java.Util.Zip.ZipEntry(name);
        ze.SetTime(315532800000L);
        zip.PutNextEntry(ze);
        int chunkSize = 1 << 20;
        int end;
        for (int off = 0; off < content.Length(); off = end)
        {
            end = RallaLix.Java.Lang.JMath.Min(content.Length(), off + chunkSize);
            if (end < content.Length() && char.IsHighSurrogate(content.CharAt(end - 1)))
            {
                end--;
            }
            zip.Write(RallaLix.Java.Lang.JString.GetBytes(content.Substring(off, end), RallaLix.Java.Nio.Charset.StandardCharsets.UTF_8));
        }
        zip.CloseEntry();
    }

    /// <summary>
    /// Binary content, such as images and font files, is written unchanged in one call.
    /// </summary>
    private static void WriteEntry(RallaLix.Java.Util.Zip.ZipOutputStream zip, string name, sbyte[] content)
    {
        RallaLix.Java.Util.Zip.ZipEntry ze = new RallaLix.Java.Util.Zip.ZipEntry(name);
        ze.SetTime(315532800000L);
        zip.PutNextEntry(ze);
        zip.Write(content);
        zip.CloseEntry();
    }

    /// <summary>
    /// Builds the stored name from a fixed prefix, the 1-based index and one of two suffixes,
    /// chosen by comparing the mime type with a single value; index 0 gives number 1. Write,
    /// DocumentRelationships and HeaderFooterRelationships all call it, so the names they use
    /// agree.
    /// </summary>
    private static string ImageFileName(int index, WordModel.ImageData image)
    {
        return baa.bgq.gB() + (index + 1).ToString() + (RallaLix.Java.Lang.JString.Equals(baa.bgq.aBG(), image.mime) ? baa.bgq.NL() : baa.bgq.dc());
    }

    /// <summary>
    /// Assembles the content-types part: a fixed head, one of two fragments depending on whether
    /// fonts are embedded, and one override per header and footer part.
    /// </summary>
    private string ContentTypes()
    {
        StringBuilder sb = new StringBuilder(256);
        sb.Append(baa.bgq.aBg());
        sb.Append(this.embeddedFonts.IsEmpty() ? baa.bgq.M() : baa.bgq.aBH());
        sb.Append(baa.bgq.aBh());
        sb.Append(this.HeaderFooterOverrides());
        sb.Append(baa.bgq.aBI());
        return sb.ToString();
    }

    /// <summary>
    /// Header parts are recognised by the prefix BuildHeadersAndFooters gives their names, and
    /// every other key is treated as a footer. Each override uses that prefix text as its type
    /// fragment.
    /// </summary>
    private string HeaderFooterOverrides()
    {
        StringBuilder sb = new StringBuilder();
        foreach (var key in this.headerFooterParts.KeySet())
        {
            sb.Append(baa.bgq.aBi()).Append(key).Append(baa.bgq.aBJ());
            sb.Append(key.StartsWith(baa.bgq.aBj(), StringComparison.Ordinal) ? baa.bgq.aBj() : baa.bgq.aBK());
            sb.Append(baa.bgq.aBk());
        }
        return sb.ToString();
    }

    private static string RootRelationships()
    {
        return baa.bgq.aBL();
    }

    /// <summary>
    /// Each metadata value is written only when it is non-null and non-empty, escaped through Xml.
    /// A non-null created value fills two elements with the same text.
    /// </summary>
    private string CoreProperties()
    {
        StringBuilder sb = new StringBuilder(baa.bgq.aaZ());
        sb.Append(baa.bgq.aBl());
        if (this.document.title != null && RallaLix.Java.Lang.JString.Length(this.document.title) > 0)
        {
            sb.Append(baa.bgq.aBM()).Append(Xml(this.document.title)).Append(baa.bgq.aBm());
        }
        if (this.document.subject != null && RallaLix.Java.Lang.JString.Length(this.document.subject) > 0)
        {
            sb.Append(baa.bgq.aBN()).Append(Xml(this.document.subject)).Append(baa.bgq.aBn());
        }
        if (this.document.author != null && RallaLix.Java.Lang.JString.Length(this.document.author) > 0)
        {
            sb.Append(baa.bgq.aBO()).Append(Xml(this.document.author)).Append(baa.bgq.aBo());
        }
        if (this.document.keywords != null && RallaLix.Java.Lang.JString.Length(this.document.keywords) > 0)
        {
            sb.Append(baa.bgq.aBP()).Append(Xml(this.document.keywords)).Append(baa.bgq.aBp());
        }
        if (this.created != null)
        {
            sb.Append(baa.bgq.aBQ()).Append(Xml(this.created)).Append(baa.bgq.aBq());
            sb.Append(baa.bgq.aBR()).Append(Xml(this.created)).Append(baa.bgq.aBr());
        }
        sb.Append(baa.bgq.aBS());
        return sb.ToString();
    }

    private static string AppProperties()
    {
        return baa.bgq.aBs();
    }

    /// <summary>
    /// Relationships of the main body: fixed entries first, then images in index order, then header
    /// and footer parts, then hyperlinks in first-use order.
    /// </summary>
    private string DocumentRelationships()
    {
        StringBuilder sb = new StringBuilder(baa.bgq.aaZ());
        sb.Append(baa.bgq.aaz()).Append(baa.bgq.aBA()).Append(baa.bgq.Cs());
        sb.Append(baa.bgq.aBT());
        sb.Append(baa.bgq.aBt());
        sb.Append(baa.bgq.aBU());
        for (int i = 0; i < this.document.images.Size(); i++)
        {
            // Image i uses number i + 1, which AppendPicture also writes for that image; an image
            // with SVG data adds a second relationship with the same number.
            sb.Append(baa.bgq.aBu()).Append(i + 1).Append(baa.bgq.aBV()).Append(ImageFileName(i, this.document.images.Get(i))).Append(baa.bgq.Ma());
            if (this.document.images.Get(i).svg != null)
            {
                sb.Append(baa.bgq.aBv()).Append(i + 1).Append(baa.bgq.aBW()).Append(i + 1).Append(baa.bgq.aBw());
            }
        }
        foreach (var key in this.headerFooterParts.KeySet())
        {
            // The id comes from the part name through the same replacement AppendSectionProperties
            // applies, so the section's reference and this id match.
            sb.Append(baa.bgq.aBX()).Append(RallaLix.Java.Lang.JString.Replace(key, baa.bgq.aBx(), baa.bgq.M())).Append(baa.bgq.aBY());
            sb.Append(key.StartsWith(baa.bgq.aBj(), StringComparison.Ordinal) ? baa.bgq.aBj() : baa.bgq.aBK()).Append(baa.bgq.aBy()).Append(key).Append(baa.bgq.Ma());
        }
        foreach (var entry in this.hyperlinks.EntrySet())
        {
            // The id is the value registered by AppendInlines, and the target is the escaped href
            // key.
            sb.Append(baa.bgq.aBZ()).Append(entry.GetValue()).Append(baa.bgq.aBz()).Append(Xml(entry.GetKey())).Append(baa.bgq.abA());
        }
        sb.Append(baa.bgq.aBd());
        return sb.ToString();
    }

    /// <summary>
    /// Relationships shared by every header and footer part. The list holds all images and all
    /// hyperlinks of the whole document, not only those a given part uses, so any reference a part
    /// makes resolves.
    /// </summary>
    private string HeaderFooterRelationships()
    {
        StringBuilder sb = new StringBuilder(baa.bgq.aaZ());
        sb.Append(baa.bgq.aaz()).Append(baa.bgq.aBA()).Append(baa.bgq.Cs());
        for (int i = 0; i < this.document.images.Size(); i++)
        {
            sb.Append(baa.bgq.aBu()).Append(i + 1).Append(baa.bgq.aBV()).Append(ImageFileName(i, this.document.images.Get(i))).Append(baa.bgq.Ma());
            if (this.document.images.Get(i).svg != null)
            {
                sb.Append(baa.bgq.aBv()).Append(i + 1).Append(baa.bgq.aBW()).Append(i + 1).Append(baa.bgq.aBw());
            }
        }
        foreach (var entry in this.hyperlinks.EntrySet())
        {
            sb.Append(baa.bgq.aBZ()).Append(entry.GetValue()).Append(baa.bgq.aBz()).Append(Xml(entry.GetKey())).Append(baa.bgq.abA());
        }
        sb.Append(baa.bgq.aBd());
        return sb.ToString();
    }

    /// <summary>
    /// Assigns header and footer parts to sections. A first pass learns whether any section has a
    /// header or footer. If one does, sections lacking that kind point at a single shared empty
    /// part, created on first need; if none does, no part of that kind is created. One counter
    /// numbers headers and footers together, so names never clash. Example: section A has both and
    /// sections B and C have neither. A gets header 1 and footer 2, B creates empty header 3 and
    /// empty footer 4, and C reuses 3 and 4.
    /// </summary>
    private void BuildHeadersAndFooters()
    {
        bool hasAnyHeader = false;
        bool hasAnyFooter = false;
        foreach (var section in this.document.sections)
        {
            hasAnyHeader |= section.header != null;
            hasAnyFooter |= section.footer != null;
        }
        string commonEmptyHeader = null;
        string commonEmptyFooter = null;
        int count = 0;
        foreach (var section in this.document.sections)
        {
            if (section.header != null)
            {
                string name = baa.bgq.aBj() + (++count).ToString() + baa.bgq.aBx();
                // Rendering the header here advances the shared counters and the hyperlink map,
                // which is why this must run before the body.
                this.headerFooterParts.Put(name, this.HeaderFooterPart(baa.bgq.aba(), section.header));
                this.sectionHeaders.Put(section, name);
            }
            else if (hasAnyHeader)
            {
                if (commonEmptyHeader == null)
                {
                    commonEmptyHeader = baa.bgq.aBj() + (++count).ToString() + baa.bgq.aBx();
                    this.headerFooterParts.Put(commonEmptyHeader, this.HeaderFooterPart(baa.bgq.aba(), new RallaLix.Java.Util.ArrayList<WordModel.Block>()));
                }
                this.sectionHeaders.Put(section, commonEmptyHeader);
            }
            if (section.footer != null)
            {
                string name = baa.bgq.aBK() + (++count).ToString() + baa.bgq.aBx();
                this.headerFooterParts.Put(name, this.HeaderFooterPart(baa.bgq.abB(), section.footer));
                this.sectionFooters.Put(section, name);
            }
            else if (hasAnyFooter)
            {
                if (commonEmptyFooter == null)
                {
                    commonEmptyFooter = baa.bgq.aBK() + (++count).ToString() + baa.bgq.aBx();
                    this.headerFooterParts.Put(commonEmptyFooter, this.HeaderFooterPart(baa.bgq.abB(), new RallaLix.Java.Util.ArrayList<WordModel.Block>()));
                }
                this.sectionFooters.Put(section, commonEmptyFooter);
            }
        }
    }

    /// <summary>
    /// Replaces the first occurrence of the marker text with namespace attributes for whichever of
    /// two extension markers the finished XML contains. It runs after rendering because only then
    /// is it known whether those markers were written. The marker must be present; otherwise
    /// IndexOf returns -1 and the slice fails.
    /// </summary>
    private static string ResolveExtensions(string xml)
    {
        string repl = ExtensionAttributes(xml.Contains(baa.bgq.abb()), xml.Contains(baa.bgq.abC()));
        int i = xml.IndexOf(baa.bgq.abc(), StringComparison.Ordinal);
        return xml[0..i] + repl + xml[(i + baa.bgq.abc().Length)..];
    }

    /// <summary>
    /// Builder variant: it replaces the marker in place and returns the same builder.
    /// </summary>
    private static StringBuilder ResolveExtensions(StringBuilder xml)
    {
        string repl = ExtensionAttributes(xml.IndexOf(baa.bgq.abb()) >= 0, xml.IndexOf(baa.bgq.abC()) >= 0);
        int i = xml.IndexOf(baa.bgq.abc());
        return xml.Replace(i, i + RallaLix.Java.Lang.JString.Length(baa.bgq.abc()), repl);
    }

    /// <summary>
    /// Emits one declaration per marker in use and, when at least one is used, a closing attribute
    /// whose value depends on which combination is present. With neither in use it returns an empty
    /// string, so the marker simply disappears.
    /// </summary>
    private static string ExtensionAttributes(bool usesFirst, bool usesSecond)
    {
        StringBuilder sb = new StringBuilder();
        if (usesFirst)
        {
            sb.Append(baa.bgq.abD());
        }
        if (usesSecond)
        {
            sb.Append(baa.bgq.abd());
        }
        if (usesFirst || usesSecond)
        {
            sb.Append(baa.bgq.abE()).Append(usesFirst && usesSecond ? baa.bgq.abf() : (usesFirst ? baa.bgq.abF() : baa.bgq.abe())).Append('"');
        }
        return sb.ToString();
    }

    /// <summary>
    /// Renders a header or footer part whose root element name is tag. Blocks receive no section,
    /// so no section properties appear inside; an empty list gets fixed filler markup instead of
    /// blocks.
    /// </summary>
    private string HeaderFooterPart(string tag, RallaLix.Java.Util.List<WordModel.Block> blocks)
    {
        StringBuilder sb = new StringBuilder(2048);
        sb.Append(baa.bgq.aaZ());
        sb.Append($"{baa.bgq.LV()}{tag}{baa.bgq.abG()}{baa.bgq.abg()}{baa.bgq.abH()}{baa.bgq.abh()}{baa.bgq.abI()}");
        if (blocks.IsEmpty())
        {
            sb.Append(baa.bgq.abi());
        }
        foreach (var block in blocks)
        {
            this.AppendBlock(sb, block, null);
        }
        sb.Append(baa.bgq.abJ()).Append(tag).Append('>');
        return ResolveExtensions(sb.ToString());
    }

    /// <summary>
    /// Builds the font table. A default entry is inserted first under a fixed key, and a document
    /// font with the same key is skipped, so the default wins. LinkedHashMap keeps the default
    /// first and the rest in document order.
    /// </summary>
    private string FontTable()
    {
        StringBuilder sb = new StringBuilder(baa.bgq.aaZ());
        sb.Append(baa.bgq.abj()).Append(baa.bgq.abg()).Append(baa.bgq.abH()).Append(baa.bgq.abh()).Append(baa.bgq.Cs());
        var all = new RallaLix.Java.Util.LinkedHashMap<string, WordModel.FontInfo>();
        var monoDef = new WordModel.FontInfo();
        monoDef.family = baa.bgq.abK();
        all.Put(baa.bgq.Kd(), monoDef);
        foreach (var entry in this.document.fonts.EntrySet())
        {
            if (!all.ContainsKey(entry.GetKey()))
            {
                all.Put(entry.GetKey(), entry.GetValue());
            }
        }
        foreach (var entry in all.EntrySet())
        {
            WordModel.FontInfo info = entry.GetValue();
            sb.Append(baa.bgq.abk()).Append(Xml(entry.GetKey())).Append(baa.bgq.Cs());
            if (info.altName != null)
            {
                sb.Append(baa.bgq.abL()).Append(Xml(info.altName)).Append(baa.bgq.Ma());
            }
            if (info.panose != null)
            {
                sb.Append(baa.bgq.abl()).Append(HexBytes(info.panose)).Append(baa.bgq.Ma());
            }
            // A null charset falls back to a fixed value.
            sb.Append(baa.bgq.abM()).Append(info.charset != null ? info.charset : baa.bgq.abm()).Append(baa.bgq.Ma());
            sb.Append(baa.bgq.abN()).Append(info.family).Append(baa.bgq.Ma());
            sb.Append(baa.bgq.abn()).Append(info.fixedPitch ? baa.bgq.aap() : baa.bgq.abO()).Append(baa.bgq.Ma());
            if (info.signature != null)
            {
                // The six signature values are written in this fixed name order, so signature must
                // hold at least six entries.
                string[] names = new[] { baa.bgq.abo(), baa.bgq.abP(), baa.bgq.abp(), baa.bgq.abQ(), baa.bgq.abq(), baa.bgq.abR() };
                sb.Append(baa.bgq.abr());
                for (int i = 0; i < 6; i++)
                {
                    sb.Append((object)baa.bgq.abS()).Append(names[i]).Append(baa.bgq.Kv()).Append(RallaLix.Java.Lang.JString.Format(baa.bgq.YW(), info.signature[i])).Append('"');
                }
                sb.Append(baa.bgq.pZ());
            }
            // Every embedded slot belonging to this family is linked by its slot name, its 1-based
            // position in embeddedFonts and its key.
            for (int i = 0; i < this.embeddedFonts.Size(); i++)
            {
                EmbeddedFont font = this.embeddedFonts.Get(i);
                if (RallaLix.Java.Lang.JString.Equals(font.family, entry.GetKey()))
                {
                    sb.Append(baa.bgq.abs()).Append(FontSlotNames[font.slot]).Append(baa.bgq.abT()).Append(i + 1).Append(baa.bgq.abt()).Append(font.key).Append(baa.bgq.Ma());
                }
            }
            sb.Append(baa.bgq.abU());
        }
        return sb.Append(baa.bgq.abu()).ToString();
    }

    /// <summary>
    /// Hashes the font bytes with the algorithm named by tA() and writes each byte as an unsigned
    /// 0..255 value through the SM() format. The text is then split into groups joined by
    /// separators inside wrapper text. A missing algorithm is rethrown as IllegalStateException.
    /// </summary>
    private static string FontKey(sbyte[] bytes)
    {
        try
        {
            sbyte[] digest = RallaLix.Java.Security.MessageDigest.GetInstance(baa.bgq.tA()).Digest(bytes);
            StringBuilder sb = new StringBuilder(32);
            foreach (sbyte v in digest)
            {
                sb.Append(RallaLix.Java.Lang.JString.Format(baa.bgq.SM(), v & 255));
            }
            // Substring takes start and end indexes, so the groups cover 8, 4, 4 and 4 characters
            // and then the remainder.
            return baa.bgq.du() + sb.Substring(0, 8) + baa.bgq.bX() + sb.Substring(8, 12) + baa.bgq.bX() + sb.Substring(12, 16) + baa.bgq.bX() + sb.Substring(16, 20) + baa.bgq.bX() + sb.Substring(20) + baa.bgq.dw();
        }
        catch (RallaLix.Java.Security.NoSuchAlgorithmException e)
        {
            throw new RallaLix.Java.Lang.IllegalStateException(e);
        }
    }

    /// <summary>
    /// Masks the font bytes for storage. Characters matching abV() are removed from the key, and
    /// the rest must hold at least 32 hex digits. Those digits are read two at a time from the end:
    /// byte 0 comes from digits 30..32 and byte 15 from digits 0..2.
    /// </summary>
    private static sbyte[] ObfuscateFont(EmbeddedFont font)
    {
        string hex = RallaLix.Java.Lang.JString.ReplaceAll(font.key, baa.bgq.abV(), baa.bgq.M());
        sbyte[] fontKey = new sbyte[16];
        for (int i = 0; i < 16; i++)
        {
            fontKey[i] = (sbyte)RallaLix.Java.Lang.JInteger.ParseInt(RallaLix.Java.Lang.JString.Substring(hex, 30 - 2 * i, 32 - 2 * i), 16);
        }
        // Clone keeps the stored bytes, and so the key computed from them, unchanged.
        sbyte[] og = (sbyte[])font.bytes.Clone();
        // The first 32 bytes are XORed with the 16 key bytes in turn, so bytes 16..31 reuse the
        // key. A font shorter than 32 bytes is masked only up to its length, and later bytes are
        // left as they are.
        for (int i = 0; i < 32 && i < og.Length; i++)
        {
            og[i] ^= fontKey[i % 16];
        }
        return og;
    }

    /// <summary>
    /// Writes gradient stops, then either a radial or a linear direction. Positions are scaled to
    /// 0..100000 and forced to be strictly increasing; any stop pushed past 100000 is dropped.
    /// Example: positions 0, 0, 0.5, 1.0, 1.0 become 0, 1, 50000 and 100000, and the last stop, at
    /// 100001, is dropped.
    /// </summary>
    private static void AppendGradient(StringBuilder sb, WordModel.Gradient gradient)
    {
        sb.Append(baa.bgq.abv());
        int n = gradient.positions.Length;
        long prev = -1L;
        for (int i = 0; i < n; i++)
        {
            long pos = RallaLix.Java.Lang.JMath.Max(RallaLix.Java.Lang.JMath.Round(gradient.positions[i] * 100000.0), prev + 1);
            if (pos <= 100000L)
            {
                prev = pos;
                int col = gradient.colors[i];
                sb.Append(baa.bgq.abW()).Append(pos).Append(baa.bgq.abw())
                    .Append(Hex(col & 16777215)).Append('"');
                // The top byte of the colour is its alpha, taken with an unsigned shift. Below 255
                // it is written scaled to 100000: alpha 128 gives round(128 × 100000 / 255.0) =
                // 50196. A fully opaque stop writes only the closing markup.
                int alpha = col >>> 24;
                if (alpha < 255)
                {
                    sb.Append(baa.bgq.abX()).Append(RallaLix.Java.Lang.JMath.Round(alpha * 100000 / 255.0))
                        .Append(baa.bgq.abx());
                }
                else
                {
                    sb.Append(baa.bgq.pZ());
                }
                sb.Append(baa.bgq.abY());
            }
        }
        sb.Append(baa.bgq.aby());
        if (gradient.radial)
        {
            // Radial gradients write the centre and its complement: centerX 0.25 gives 25000 and
            // 75000.
            long cx = RallaLix.Java.Lang.JMath.Round(gradient.centerX * 100000.0);
            long cy = RallaLix.Java.Lang.JMath.Round(gradient.centerY * 100000.0);
            sb.Append(baa.bgq.abZ()).Append(cx).Append(baa.bgq.abz()).Append(cy)
                .Append(baa.bgq.aCA()).Append(100000L - cx).Append(baa.bgq.aCa()).Append(100000L - cy).Append(baa.bgq.aCB());
        }
        else
        {
            // The angle is multiplied by 60000 and wrapped at 21600000, which is 360 × 60000; an
            // angle of 450 gives 27000000 % 21600000 = 5400000.
            sb.Append(baa.bgq.aCb()).Append(RallaLix.Java.Lang.JMath.Round(gradient.angle * 60000.0) % 21600000L).Append(baa.bgq.aCC());
        }
        sb.Append(baa.bgq.aCc());
    }

    /// <summary>
    /// Formats each byte as an unsigned value through the SM() format, the same one FontKey uses;
    /// &amp; 255 turns -1 into 255.
    /// </summary>
    private static string HexBytes(sbyte[] bytes)
    {
        StringBuilder sb = new StringBuilder(bytes.Length * 2);
        foreach (sbyte v in bytes)
        {
            sb.Append(RallaLix.Java.Lang.JString.Format(baa.bgq.SM(), v & 255));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Replaces underscores with hyphens and lowercases in the root locale, then matches three
    /// values exactly and three as prefixes. The exact values are the same ones WordLang checks
    /// under 'j', 'z' and 'k'.
    /// </summary>
    public static bool IsEastAsian(string lang)
    {
        var root = RallaLix.Java.Lang.JString.ToLowerCase(RallaLix.Java.Lang.JString.Replace(lang, '_', '-'), RallaLix.Java.Util.Locale.ROOT);
        return RallaLix.Java.Lang.JString.Equals(root, baa.bgq.aCD()) || RallaLix.Java.Lang.JString.Equals(root, baa.bgq.aCd()) || RallaLix.Java.Lang.JString.Equals(root, baa.bgq.aCE()) || RallaLix.Java.Lang.JString.StartsWith(root, baa.bgq.aCe()) || RallaLix.Java.Lang.JString.StartsWith(root, baa.bgq.aCF()) || RallaLix.Java.Lang.JString.StartsWith(root, baa.bgq.aCf());
    }

    /// <summary>
    /// Turns a language value into the tag written to styles, and null stays null. After
    /// underscores become hyphens, any value with a hyphen after its first character is returned as
    /// is, so a_B becomes a-B. Two-letter codes are matched case-insensitively, grouped by first
    /// letter and mapped to fixed tags. Any other value comes back as the hyphenated tag in its
    /// original case.
    /// </summary>
    public static string WordLang(string lang)
    {
        if (lang == null)
        {
            return null;
        }
        string tag = RallaLix.Java.Lang.JString.Replace(lang, '_', '-');
        // IndexOf > 0 excludes a leading hyphen, which falls through to the lookup.
        if (RallaLix.Java.Lang.JString.IndexOf(tag, '-') > 0)
        {
            return tag;
        }
        string root = RallaLix.Java.Lang.JString.ToLowerCase(tag, RallaLix.Java.Util.Locale.ROOT);
        if (root != null)
        {
            int length = root.Length;
            // Only two-letter codes are mapped; a break in any case drops to the final return of
            // the unchanged tag.
            if (length == 2)
            {
                switch (root[0])
                {
                    case 'e':
                        if (RallaLix.Java.Lang.JString.Equals(root, baa.bgq.aCG()))
                        {
                            return baa.bgq.aCn();
                        }
                        else if (RallaLix.Java.Lang.JString.Equals(root, baa.bgq.aCg()))
                        {
                            return baa.bgq.aCP();
                        }
                        else if (RallaLix.Java.Lang.JString.Equals(root, baa.bgq.aCH()))
                        {
                            return baa.bgq.aCx();
                        }
                        else
                        {
                            break;
                        }

                    case 'd':
                        if (RallaLix.Java.Lang.JString.Equals(root, baa.bgq.aCh()))
                        {
                            return baa.bgq.aCO();
                        }
                        else if (RallaLix.Java.Lang.JString.Equals(root, baa.bgq.aCI()))
                        {
                            return baa.bgq.aCT();
                        }
                        else
                        {
                            break;
                        }

                    case 'f':
                        if (RallaLix.Java.Lang.JString.Equals(root, baa.bgq.Bl()))
                        {
                            return baa.bgq.aCo();
                        }
                        else if (RallaLix.Java.Lang.JString.Equals(root, baa.bgq.uK()))
                        {
                            return baa.bgq.aCt();
                        }
                        else
                        {
                            break;
                        }

                    case 'i':
                        if (RallaLix.Java.Lang.JString.Equals(root, baa.bgq.aCi()))
                        {
                            return baa.bgq.aCp();
                        }
                        else
                        {
                            break;
                        }

                    case 'n':
                        if (RallaLix.Java.Lang.JString.Equals(root, baa.bgq.aCJ()))
                        {
                            return baa.bgq.aCQ();
                        }
                        else if (RallaLix.Java.Lang.JString.Equals(root, baa.bgq.aCj()) || RallaLix.Java.Lang.JString.Equals(root, baa.bgq.qN()))
                        {
                            return baa.bgq.aCU();
                        }
                        else
                        {
                            break;
                        }

                    case 'p':
                        if (RallaLix.Java.Lang.JString.Equals(root, baa.bgq.Bi()))
                        {
                            return baa.bgq.aCq();
                        }
                        else if (RallaLix.Java.Lang.JString.Equals(root, baa.bgq.aCK()))
                        {
                            return baa.bgq.aCr();
                        }
                        else
                        {
                            break;
                        }

                    case 'r':
                        if (RallaLix.Java.Lang.JString.Equals(root, baa.bgq.aCk()))
                        {
                            return baa.bgq.aCR();
                        }
                        else
                        {
                            break;
                        }

                    case 'c':
                        if (RallaLix.Java.Lang.JString.Equals(root, baa.bgq.aAa()))
                        {
                            return baa.bgq.aCS();
                        }
                        else
                        {
                            break;
                        }

                    case 's':
                        if (RallaLix.Java.Lang.JString.Equals(root, baa.bgq.aCL()))
                        {
                            return baa.bgq.aCs();
                        }
                        else
                        {
                            break;
                        }

                    case 'j':
                        if (RallaLix.Java.Lang.JString.Equals(root, baa.bgq.aCD()))
                        {
                            return baa.bgq.aCu();
                        }
                        else
                        {
                            break;
                        }

                    case 'z':
                        if (RallaLix.Java.Lang.JString.Equals(root, baa.bgq.aCd()))
                        {
                            return baa.bgq.aCV();
                        }
                        else
                        {
                            break;
                        }

                    case 'k':
                        if (RallaLix.Java.Lang.JString.Equals(root, baa.bgq.aCE()))
                        {
                            return baa.bgq.aCv();
                        }
                        else
                        {
                            break;
                        }

                    case 'a':
                        if (RallaLix.Java.Lang.JString.Equals(root, baa.bgq.aCl()))
                        {
                            return baa.bgq.aCW();
                        }
                        else
                        {
                            break;
                        }

                    case 'h':
                        if (RallaLix.Java.Lang.JString.Equals(root, baa.bgq.aCM()))
                        {
                            return baa.bgq.aCw();
                        }
                        else if (RallaLix.Java.Lang.JString.Equals(root, baa.bgq.aCm()))
                        {
                            return baa.bgq.aCY();
                        }
                        else
                        {
                            break;
                        }

                    case 't':
                        if (RallaLix.Java.Lang.JString.Equals(root, baa.bgq.aCN()))
                        {
                            return baa.bgq.aCX();
                        }
                        else
                        {
                            break;
                        }
                }
            }
        }
        return tag;
    }

    /// <summary>
    /// Returns true when the blocks of any section, including blocks nested in table cells at any
    /// depth, hold a paragraph that HeadingOf accepts.
    /// </summary>
    public static bool HasHeadings(WordModel.Document doc)
    {
        foreach (var section in doc.sections)
        {
            if (ContainsHeading(section.blocks))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Recurses through table rows and cells; other block kinds are ignored.
    /// </summary>
    private static bool ContainsHeading(RallaLix.Java.Util.List<WordModel.Block> blocks)
    {
        foreach (var block in blocks)
        {
            if (block is WordModel.Paragraph && HeadingOf((WordModel.Paragraph)block) >= 0)
            {
                return true;
            }
            else if (block is WordModel.Table)
            {
                foreach (var row in ((WordModel.Table)block).rows)
                {
                    foreach (var cell in row.cells)
                    {
                        if (ContainsHeading(cell.blocks))
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the outline level when it is 0 or more and the paragraph has at least one Text item
    /// whose text is non-blank after Trim; otherwise -1. A paragraph at a heading level that holds
    /// only tabs, images or blank text is therefore not a heading.
    /// </summary>
    public static int HeadingOf(WordModel.Paragraph p)
    {
        if (p.outlineLevel < 0)
        {
            return -1;
        }
        foreach (var line in p.lines)
        {
            foreach (var item in line.items)
            {
                if (item is WordModel.Text && RallaLix.Java.Lang.JString.Trim(((WordModel.Text)item).text).Length > 0)
                {
                    return p.outlineLevel;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Builds the styles part from fixed text. With headings, six heading styles numbered 1 to 6
    /// are added, each with an outline level one less, so AppendParagraph's heading + 1 selects
    /// style 1 for level 0. An East Asian language goes into the second language slot, with a fixed
    /// default in the first. Any other language goes into the first slot and the default into the
    /// second, and null puts the default in both.
    /// </summary>
    private static string Styles(string lang, bool headings)
    {
        StringBuilder headingStyles = new StringBuilder();
        if (headings)
        {
            for (int i = 1; i <= 6; i++)
            {
                headingStyles.Append(baa.bgq.aCy()).Append(i).Append(baa.bgq.aCZ()).Append(i).Append(baa.bgq.aCz()).Append(baa.bgq.acA()).Append(i - 1).Append(baa.bgq.aca());
            }
        }
        bool ea = lang != null && IsEastAsian(lang);
        string lat = lang == null || ea ? baa.bgq.aCn() : Xml(lang);
        string fe = ea ? Xml(lang) : baa.bgq.aCn();
        return baa.bgq.acB() + lat + baa.bgq.acb() + fe + baa.bgq.acC() + headingStyles + baa.bgq.acc();
    }

    /// <summary>
    /// Adds one fragment when a page colour is set and another when fonts are embedded.
    /// </summary>
    private string Settings()
    {
        StringBuilder sb = new StringBuilder(baa.bgq.acD());
        // A negative pageColor means none; DocumentBody uses the same test.
        if (this.document.pageColor >= 0)
        {
            sb.Append(baa.bgq.acd());
        }
        if (!this.embeddedFonts.IsEmpty())
        {
            sb.Append(baa.bgq.acE());
        }
        sb.Append(baa.bgq.ace());
        return sb.ToString();
    }

    /// <summary>
    /// Renders the main body. For each section except the last, the section properties travel
    /// inside its final paragraph. If that section is empty or ends with a table, a paragraph with
    /// line height 20 is added to carry them. The last section's properties follow its blocks
    /// directly. Example: sections ending with a paragraph, a table and a paragraph put their
    /// properties inside paragraph one, inside an added paragraph, and after the third section's
    /// blocks.
    /// </summary>
    private StringBuilder DocumentBody()
    {
        StringBuilder sb = new StringBuilder(16384);
        sb.Append(baa.bgq.aaZ());
        sb.Append(baa.bgq.acF()).Append(baa.bgq.abg()).Append(baa.bgq.abH()).Append(baa.bgq.abh()).Append(baa.bgq.abI());
        if (this.document.pageColor >= 0)
        {
            sb.Append(baa.bgq.kI()).Append(Hex(this.document.pageColor)).Append(baa.bgq.Ma());
        }
        sb.Append(baa.bgq.acf());
        for (int s = 0; s < this.document.sections.Size(); s++)
        {
            var section = this.document.sections.Get(s);
            bool last = s == this.document.sections.Size() - 1;
            var blocks = section.blocks;
            for (int i = 0; i < blocks.Size(); i++)
            {
                var block = blocks.Get(i);
                // Only the last block of a non-last section receives the section, and only if it
                // is a paragraph.
                bool anchor = !last && i == blocks.Size() - 1 && block is WordModel.Paragraph;
                this.AppendBlock(sb, block, anchor ? section : null);
            }
            if (!last)
            {
                if (blocks.IsEmpty() || !(blocks.Get(blocks.Size() - 1) is WordModel.Paragraph))
                {
                    var p = new WordModel.Paragraph();
                    p.lineHeight = 20;
                    this.AppendParagraph(sb, p, section);
                }
            }
            if (last)
            {
                this.AppendSectionProperties(sb, section);
            }
        }
        sb.Append(baa.bgq.acG());
        // Extensions are resolved only now, after every block has been written.
        return ResolveExtensions(sb);
    }

    /// <summary>
    /// Dispatches paragraphs and tables; other block kinds produce no output. Only paragraphs
    /// receive the section.
    /// </summary>
    private void AppendBlock(StringBuilder sb, WordModel.Block block, WordModel.Section section)
    {
        if (block is WordModel.Paragraph)
        {
            this.AppendParagraph(sb, (WordModel.Paragraph)block, section);
        }
        else if (block is WordModel.Table)
        {
            this.AppendTable(sb, (WordModel.Table)block);
        }
    }

    /// <summary>
    /// Writes header and footer references only for sections that BuildHeadersAndFooters assigned,
    /// using the same name replacement as DocumentRelationships. Page size, the orientation flag,
    /// the four margins and the header and footer distances follow in a fixed order.
    /// </summary>
    private void AppendSectionProperties(StringBuilder sb, WordModel.Section section)
    {
        sb.Append(baa.bgq.acg());
        string hname = this.sectionHeaders.Get(section);
        if (hname != null)
        {
            sb.Append(baa.bgq.acH()).Append(RallaLix.Java.Lang.JString.Replace(hname, baa.bgq.aBx(), baa.bgq.M())).Append(baa.bgq.Ma());
        }
        string fname = this.sectionFooters.Get(section);
        if (fname != null)
        {
            sb.Append(baa.bgq.ach()).Append(RallaLix.Java.Lang.JString.Replace(fname, baa.bgq.aBx(), baa.bgq.M())).Append(baa.bgq.Ma());
        }
        sb.Append(baa.bgq.acI()).Append(section.pageWidth).Append(baa.bgq.kr()).Append(section.pageHeight).Append('"');
        if (section.landscape)
        {
            sb.Append(baa.bgq.kS());
        }
        sb.Append(baa.bgq.pZ());
        sb.Append(baa.bgq.aci()).Append(section.marginTop).Append(baa.bgq.kT()).Append(section.marginRight).Append(baa.bgq.kt()).Append(section.marginBottom).Append(baa.bgq.kU()).Append(section.marginLeft).Append(baa.bgq.acJ()).Append(section.headerDistance).Append(baa.bgq.acj()).Append(section.footerDistance).Append(baa.bgq.acK());
        sb.Append(baa.bgq.ack());
        sb.Append(baa.bgq.acL());
    }

    /// <summary>
    /// Writes the paragraph properties, then bookmarks, the optional list marker and each line's
    /// runs. Section properties, when given, sit inside the paragraph properties.
    /// </summary>
    private void AppendParagraph(StringBuilder sb, WordModel.Paragraph p, WordModel.Section section)
    {
        sb.Append(baa.bgq.acl());
        // Heading styles exist only in accessible output, so headings are referenced only then.
        int heading = this.document.accessible ? HeadingOf(p) : -1;
        if (heading >= 0)
        {
            sb.Append(baa.bgq.acM()).Append(heading + 1).Append(baa.bgq.Ma());
        }
        if (p.pageBreakBefore)
        {
            sb.Append(baa.bgq.acm());
        }
        if (p.tabStop >= 0)
        {
            sb.Append(baa.bgq.acN()).Append(p.tabStop).Append(baa.bgq.acn());
        }
        // Negative spacing before is written as 0.
        sb.Append(baa.bgq.LE()).Append(RallaLix.Java.Lang.JMath.Max(0, p.spaceBefore)).Append(baa.bgq.acO());
        if (p.lineHeight > 0)
        {
            sb.Append(baa.bgq.aco()).Append(p.lineHeight).Append(baa.bgq.mk())
                .Append(p.lineHeightAtLeast ? baa.bgq.mi() : baa.bgq.acP()).Append('"');
        }
        sb.Append(baa.bgq.pZ());
        // For right-to-left paragraphs, the left and right indents swap places in the output.
        sb.Append(baa.bgq.mI()).Append(WordModel.Indent(p.rtl ? p.indentRight : p.indentLeft))
            .Append(baa.bgq.kT()).Append(WordModel.Indent(p.rtl ? p.indentLeft : p.indentRight)).Append('"');
        // A positive firstLine writes one attribute and a negative value writes the other with its
        // magnitude, so -360 writes 360; zero writes neither.
        if (p.firstLine > 0)
        {
            sb.Append(baa.bgq.acp()).Append(p.firstLine).Append('"');
        }
        else if (p.firstLine < 0)
        {
            sb.Append(baa.bgq.acQ()).Append(-p.firstLine).Append('"');
        }
        sb.Append(baa.bgq.pZ());
        if (p.borderTop != null || p.borderRight != null || p.borderBottom != null || p.borderLeft != null)
        {
            sb.Append(baa.bgq.acq());
            // Sides are written top, left, bottom, right, and AppendBorder writes a null side in
            // its empty form.
            AppendBorder(sb, baa.bgq.Mm(), p.borderTop);
            AppendBorder(sb, baa.bgq.mb(), p.borderLeft);
            AppendBorder(sb, baa.bgq.Mn(), p.borderBottom);
            AppendBorder(sb, baa.bgq.Lg(), p.borderRight);
            sb.Append(baa.bgq.acR());
        }
        if (p.shading >= 0)
        {
            sb.Append(baa.bgq.MA()).Append(Hex(p.shading)).Append(baa.bgq.Ma());
        }
        if (p.rtl)
        {
            sb.Append(baa.bgq.acr());
        }
        sb.Append(baa.bgq.acS()).Append(Justification(p.align, p.rtl)).Append(baa.bgq.Ma());
        sb.Append(baa.bgq.acs()).Append(p.markSize).Append(baa.bgq.acT()).Append(p.markSize)
            .Append(baa.bgq.act());
        if (section != null)
        {
            this.AppendSectionProperties(sb, section);
        }
        sb.Append(baa.bgq.acU());
        // Each bookmark takes the next id from the shared counter. Its name passes through
        // BookmarkName, as internal links do in AppendInlines, so both produce the same name.
        foreach (var bm in p.bookmarks)
        {
            int id = this.bookmarkId++;
            sb.Append(baa.bgq.acu()).Append(id).Append(baa.bgq.LO()).Append(Xml(BookmarkName(bm)))
                .Append(baa.bgq.Lo()).Append(id).Append(baa.bgq.Ma());
        }
        if (p.marker != null)
        {
            this.AppendInlines(sb, p.marker);
        }
        for (int i = 0; i < p.lines.Size(); i++)
        {
            var line = p.lines.Get(i);
            // A line that starts on a new page gets break markup, and any later line gets a line
            // break in its own run. That run is styled like the last formatted item of the
            // previous line, and the first line gets neither.
            if (line.pageBreakBefore)
            {
                sb.Append(baa.bgq.acV());
            }
            else if (i > 0)
            {
                sb.Append(baa.bgq.acv());
                this.AppendRunProps(sb, LastRunProps(p.lines.Get(i - 1)));
                sb.Append(baa.bgq.acW());
            }
            this.AppendInlines(sb, line.items);
        }
        sb.Append(baa.bgq.acw());
    }

    /// <summary>
    /// Scans backwards for the last item that has properties. Returns null when there is none, and
    /// AppendRunProps then writes nothing.
    /// </summary>
    private static WordModel.RunProps LastRunProps(WordModel.Line line)
    {
        for (int i = line.items.Size() - 1; i >= 0; i--)
        {
            if (line.items.Get(i).props != null)
            {
                return line.items.Get(i).props;
            }
        }
        return null;
    }

    /// <summary>
    /// Groups consecutive items that share the same href into one hyperlink; items without props or
    /// href are written alone. An href starting with ev() links to a bookmark named from the rest
    /// of the text. Any other href gets a relationship id, allocated once per distinct href in
    /// first-use order. The first becomes the prefix plus 1, a second distinct href the prefix plus
    /// 2, and a repeat reuses its id.
    /// </summary>
    private void AppendInlines(StringBuilder sb, RallaLix.Java.Util.List<WordModel.Inline> items)
    {
        int i = 0;
        while (i < items.Size())
        {
            var item = items.Get(i);
            var href = item.props == null ? null : item.props.href;
            if (href == null)
            {
                this.AppendInline(sb, item);
                i++;
                continue;
            }
            int j = i;
            // The group stops at the first item with a different or missing href, so a group
            // always holds at least item i.
            while (j < items.Size() && items.Get(j).props != null && RallaLix.Java.Lang.JString.Equals(href, items.Get(j).props.href))
            {
                j++;
            }
            if (RallaLix.Java.Lang.JString.StartsWith(href, baa.bgq.ev()))
            {
                sb.Append(baa.bgq.LR()).Append(Xml(BookmarkName(href[1..]))).Append((object)baa.bgq.Cs());
            }
            else
            {
                string rid = this.hyperlinks.Get(href);
                if (rid == null)
                {
                    rid = baa.bgq.acX() + (this.hyperlinks.Size() + 1).ToString();
                    this.hyperlinks.Put(href, rid);
                }
                sb.Append(baa.bgq.LS()).Append(rid).Append((object)baa.bgq.Cs());
            }
            for (int k = i; k < j; k++)
            {
                this.AppendInline(sb, items.Get(k));
            }
            sb.Append(baa.bgq.acx());
            i = j;
        }
    }

    /// <summary>
    /// Writes one inline according to its runtime type; unknown types produce nothing.
    /// </summary>
    private void AppendInline(StringBuilder sb, WordModel.Inline item)
    {
        if (item is WordModel.Text)
        {
            string s = ((WordModel.Text)item).text;
            sb.Append(baa.bgq.acv());
            this.AppendRunProps(sb, item.props);
            // Text is split at tab characters: each non-empty piece becomes a text element and
            // each tab a tab element. Example: a, tab, b gives a text, a tab and b text; two tabs
            // give two tab elements; an empty string gives just the run with its properties.
            for (int i = 0, j = 0; j <= RallaLix.Java.Lang.JString.Length(s); j++)
            {
                if (j == RallaLix.Java.Lang.JString.Length(s) || RallaLix.Java.Lang.JString.CharAt(s, j) == '\t')
                {
                    if (j > i)
                    {
                        sb.Append(baa.bgq.LD()).Append(Xml(RallaLix.Java.Lang.JString.Substring(s, i, j))).Append(baa.bgq.acY());
                    }
                    if (j < RallaLix.Java.Lang.JString.Length(s))
                    {
                        sb.Append(baa.bgq.acy());
                    }
                    i = j + 1;
                }
            }
            sb.Append(baa.bgq.mq());
        }
        else if (item is WordModel.Field)
        {
            // A field writes its escaped instruction, its run properties and its escaped result.
            var fld = (WordModel.Field)item;
            sb.Append(baa.bgq.acZ()).Append(Xml(fld.instruction)).Append(baa.bgq.acz());
            this.AppendRunProps(sb, item.props);
            sb.Append(baa.bgq.aDA()).Append(Xml(fld.result)).Append(baa.bgq.aDa());
        }
        else if (item is WordModel.CheckBox)
        {
            this.AppendCheckBox(sb, (WordModel.CheckBox)item);
        }
        else if (item is WordModel.Shape)
        {
            this.AppendShape(sb, (WordModel.Shape)item);
        }
        else if (item is WordModel.FormText)
        {
            this.AppendFormText(sb, (WordModel.FormText)item);
        }
        else if (item is WordModel.Tab)
        {
            sb.Append(baa.bgq.acv());
            this.AppendRunProps(sb, item.props);
            sb.Append(baa.bgq.aDB());
        }
        else if (item is WordModel.Image)
        {
            this.AppendImage(sb, (WordModel.Image)item);
        }
        else if (item is WordModel.Anchored)
        {
            this.AppendAnchored(sb, (WordModel.Anchored)item);
        }
    }

    /// <summary>
    /// Stacking value: a fixed base plus the drawing id, so later drawings stack higher. Drawings
    /// placed behind text are lowered by log1p(width × height) × 10^6, so larger ones end lower.
    /// Example: a product of 0 lowers by 0, and a product whose log1p is 1 lowers by 1000000.
    /// </summary>
    private static long ZOrder(int id, bool behind, long width, long height)
    {
        long height0 = 251658240L + id;
        if (!behind)
        {
            return height0;
        }
        return height0 - RallaLix.Java.Lang.JavaCast.ToLong(RallaLix.Java.Lang.JMath.Log1p(width * (double)height) * 1e+06);
    }

    /// <summary>
    /// Writes a floating shape; inline shapes are handed to AppendInlineShape. Sizes and offsets
    /// are multiplied by 635, so a width of 100 becomes 63500.
    /// </summary>
    private void AppendShape(StringBuilder sb, WordModel.Shape shape)
    {
        if (shape.inline)
        {
            this.AppendInlineShape(sb, shape);
            return;
        }
        long w = shape.width * 635L;
        long h = shape.height * 635L;
        // Taken once, so the same id feeds ZOrder and the drawing's own id attributes.
        int id = this.drawingId++;
        sb.Append(baa.bgq.acv());
        this.AppendRunProps(sb, shape.props);
        sb.Append(baa.bgq.aDb()).Append(ZOrder(id, shape.behind, w, h)).Append(baa.bgq.aDC()).Append(shape.behind ? 1 : 0)
            .Append(baa.bgq.aDc()).Append(shape.anchor == 1 ? 1 : 0).Append(baa.bgq.aDD());
        sb.Append(baa.bgq.aDd());
        // Anchor 0 uses absolute x and y. Anchors 1 and 2 use relX horizontally; anchor 2 also
        // takes shape.y with page references, while anchor 1 uses relY with the other references.
        // Anchor 1 also sets the flag written just above.
        if (shape.anchor != 0)
        {
            bool page = shape.anchor == 2;
            sb.Append(baa.bgq.aDE()).Append(page ? baa.bgq.aDF() : baa.bgq.aDe()).Append(baa.bgq.aDf())
                .Append(shape.relX * 635L).Append(baa.bgq.aDG());
            sb.Append(baa.bgq.aDg()).Append(page ? baa.bgq.dk() : baa.bgq.um()).Append(baa.bgq.aDf())
                .Append((page ? shape.y : shape.relY) * 635L).Append(baa.bgq.aDH());
        }
        else
        {
            sb.Append(baa.bgq.aDh()).Append(shape.x * 635L).Append(baa.bgq.aDG());
            sb.Append(baa.bgq.aDI()).Append(shape.y * 635L).Append(baa.bgq.aDH());
        }
        sb.Append(baa.bgq.aDi()).Append(w).Append(baa.bgq.Nq()).Append(h).Append(baa.bgq.Ma());
        sb.Append(baa.bgq.aDJ());
        sb.Append(baa.bgq.aDj()).Append(id).Append(baa.bgq.Nu()).Append(shape.blocks != null ? baa.bgq.aDk() : baa.bgq.aDK())
            .Append(id).Append(baa.bgq.aDL());
        sb.Append(baa.bgq.aDl());
        sb.Append(shape.blocks != null ? baa.bgq.aDm() : baa.bgq.aDM());
        sb.Append(baa.bgq.aDN());
        if (RallaLix.Java.Lang.JMath.Abs(shape.rotation) > 0.01f)
        {
            // A rotation under 0.01 degrees in magnitude is omitted. Otherwise it is normalised
            // into 0..360 and multiplied by 60000, so -90 gives 270 and then 16200000.
            sb.Append(baa.bgq.aDn()).Append(RallaLix.Java.Lang.JMath.Round((shape.rotation % 360f + 360f) % 360f * 60000f)).Append('"');
        }
        sb.Append(baa.bgq.aDO()).Append(w).Append(baa.bgq.Nq()).Append(h).Append(baa.bgq.aDo());
        if (shape.radius > 0)
        {
            // The corner radius becomes a share of the smaller side, scaled to 100000 and capped
            // at 50000; Max(1, …) keeps the divisor at least 1. Example: radius 10 on a 100 × 40
            // shape gives 25000, while radius 30 gives 75000, capped to 50000.
            long v = RallaLix.Java.Lang.JMath.Min(50000L, RallaLix.Java.Lang.JMath.Round(shape.radius * 100000.0 / RallaLix.Java.Lang.JMath.Max(1, RallaLix.Java.Lang.JMath.Min(shape.width, shape.height))));
            sb.Append(baa.bgq.aDP()).Append(v).Append(baa.bgq.aDp());
        }
        else
        {
            sb.Append(baa.bgq.aDQ());
        }
        // A gradient takes precedence over a solid fill; with neither, no-fill markup is written.
        if (shape.gradient != null)
        {
            AppendGradient(sb, shape.gradient);
        }
        else if (shape.fill >= 0)
        {
            sb.Append(baa.bgq.aDq()).Append(Hex(shape.fill)).Append('"');
            // Fill alpha below 255 is scaled to 100000 in the same way as for gradient stops.
            if (shape.fillAlpha < 255)
            {
                sb.Append(baa.bgq.abX()).Append(RallaLix.Java.Lang.JMath.Round(shape.fillAlpha * 100000 / 255.0))
                    .Append(baa.bgq.abx());
            }
            else
            {
                sb.Append(baa.bgq.pZ());
            }
            sb.Append(baa.bgq.aDR());
        }
        else
        {
            sb.Append(baa.bgq.aDr());
        }
        if (shape.line != null)
        {
            // The line width is width8 × 1587. Two specific style values add extra markup, and
            // other styles add none.
            sb.Append(baa.bgq.aDS()).Append(shape.line.width8 * 1587).Append(baa.bgq.aDs()).Append(Hex(shape.line.color)).Append(baa.bgq.aDT());
            if (RallaLix.Java.Lang.JString.Equals(baa.bgq.aDt(), shape.line.style))
            {
                sb.Append(baa.bgq.aDU());
            }
            else if (RallaLix.Java.Lang.JString.Equals(baa.bgq.aDu(), shape.line.style))
            {
                sb.Append(baa.bgq.aDV());
            }
            sb.Append(baa.bgq.aDv());
        }
        else
        {
            sb.Append(baa.bgq.aDW());
        }
        // A shadow is written only when shadowColor is 0 or more.
        if (shape.shadowColor >= 0)
        {
            // The distance is the offset length times 635, and the direction is its angle in
            // 60000ths of a degree. Example: dx 3 and dy 4 give 3175 and round(53.1301 × 60000) =
            // 3187806.
            double dist = RallaLix.Java.Lang.JMath.Hypot(shape.shadowDx, shape.shadowDy) * 635;
            long dir = RallaLix.Java.Lang.JMath.Round((RallaLix.Java.Lang.JMath.ToDegrees(RallaLix.Java.Lang.JMath.Atan2(shape.shadowDy, shape.shadowDx)) + 360) % 360 * 60000.0);
            sb.Append(baa.bgq.aDw()).Append(shape.shadowBlur * 635).Append(baa.bgq.aDX()).Append(RallaLix.Java.Lang.JMath.Round(dist)).Append(baa.bgq.aDx()).Append(dir).Append('"');
            // Spread enlarges the shadow by a scale relative to the shape size: width 100 and
            // spread 5 give (100 + 10) × 100000 / 100 = 110000. A spread that would make the scale
            // negative is clamped to 0. Zero spread or a zero size writes the fixed default
            // instead.
            if (shape.shadowSpread != 0 && shape.width > 0 && shape.height > 0)
            {
                long sx = RallaLix.Java.Lang.JMath.Max(0, RallaLix.Java.Lang.JMath.Round((shape.width + 2.0 * shape.shadowSpread) * 100000.0 / shape.width));
                long sy = RallaLix.Java.Lang.JMath.Max(0, RallaLix.Java.Lang.JMath.Round((shape.height + 2.0 * shape.shadowSpread) * 100000.0 / shape.height));
                sb.Append(baa.bgq.aDY()).Append(sx).Append(baa.bgq.aDy()).Append(sy).Append(baa.bgq.aDZ());
            }
            else
            {
                sb.Append(baa.bgq.aDz());
            }
            sb.Append(baa.bgq.adA()).Append(Hex(shape.shadowColor)).Append('"');
            if (shape.shadowAlpha < 255)
            {
                sb.Append(baa.bgq.abX()).Append(RallaLix.Java.Lang.JMath.Round(shape.shadowAlpha * 100000.0 / 255.0)).Append(baa.bgq.abx());
            }
            else
            {
                sb.Append(baa.bgq.pZ());
            }
            sb.Append(baa.bgq.ada());
        }
        sb.Append(baa.bgq.adB());
        // Text-box content is written only for shapes with blocks. When that content is empty or
        // ends with a table, filler markup closes it.
        if (shape.blocks != null)
        {
            sb.Append(baa.bgq.adb());
            foreach (var tb in shape.blocks)
            {
                this.AppendBlock(sb, tb, null);
            }
            if (shape.blocks.IsEmpty() || !(shape.blocks.Get(shape.blocks.Size() - 1) is WordModel.Paragraph))
            {
                sb.Append(baa.bgq.adC());
            }
            sb.Append(baa.bgq.adc());
        }
        // A vertical value of 1, 2 or 3 chooses one of three text directions, and any other value
        // the default. Insets are multiplied by 635, and middle picks the anchoring value.
        sb.Append(baa.bgq.adD()).Append(shape.vertical == 1 ? baa.bgq.adF() : (shape.vertical == 2 ? baa.bgq.ade() : (shape.vertical == 3 ? baa.bgq.adE() : baa.bgq.@add())))
            .Append(baa.bgq.adf()).Append(shape.insetLeft * 635L).Append(baa.bgq.adG()).Append(shape.insetTop * 635L).Append(baa.bgq.adg())
            .Append(shape.insetRight * 635L).Append(baa.bgq.adH()).Append(shape.insetBottom * 635L).Append(baa.bgq.adh())
            .Append(shape.middle ? baa.bgq.adI() : baa.bgq.uA()).Append(baa.bgq.adi());
        sb.Append(baa.bgq.adJ());
    }

    /// <summary>
    /// Writes a form field: a list of options when options is set, otherwise one of two text forms
    /// chosen by multiLine.
    /// </summary>
    private void AppendFormText(StringBuilder sb, WordModel.FormText field)
    {
        sb.Append(baa.bgq.adj());
        if (field.options != null)
        {
            sb.Append(baa.bgq.adK());
            var seen = new RallaLix.Java.Util.HashSet<string>();
            foreach (var o0 in field.options)
            {
                // Blank or whitespace-only options are replaced by a fixed placeholder, and
                // duplicates are dropped after that replacement, so two blank options produce one
                // entry. Order of first appearance is kept.
                string o = RallaLix.Java.Lang.JString.IsEmpty(RallaLix.Java.Lang.JString.Trim(o0)) ? baa.bgq.adk() : o0;
                if (seen.Add(o))
                {
                    sb.Append(baa.bgq.adL()).Append(Xml(o)).Append(baa.bgq.adl()).Append(Xml(o)).Append(baa.bgq.Ma());
                }
            }
            sb.Append(baa.bgq.adM());
        }
        else
        {
            sb.Append(field.multiLine ? baa.bgq.adN() : baa.bgq.adm());
        }
        sb.Append(baa.bgq.adn());
        this.AppendRunProps(sb, field.props);
        // Split with limit -1 keeps trailing empty pieces. Pieces are joined by break markup, so
        // text ending with the separator writes a final empty text element.
        string[] parts = RallaLix.Java.Lang.JString.Split(field.text, baa.bgq.BY(), -1);
        for (int i = 0; i < parts.Length; i++)
        {
            if (i > 0)
            {
                sb.Append(baa.bgq.adO());
            }
            sb.Append(baa.bgq.LD()).Append(Xml(parts[i])).Append(baa.bgq.acY());
        }
        sb.Append(baa.bgq.ado());
    }

    /// <summary>
    /// Both kinds draw the box's glyph in the font named by adP(), copying only size, position and
    /// colour from the box's properties, or from defaults when they are null. A radio button is a
    /// plain run. A checkbox first writes its checked state as 1 or 0 and the symbols, then the
    /// glyph run.
    /// </summary>
    private void AppendCheckBox(StringBuilder sb, WordModel.CheckBox box)
    {
        string name = baa.bgq.adP();
        if (box.radio)
        {
            WordModel.RunProps rp = box.props != null ? box.props : new WordModel.RunProps();
            WordModel.RunProps wrp = new WordModel.RunProps();
            wrp.font = name;
            wrp.size = rp.size;
            wrp.position = rp.position;
            wrp.color = rp.color;
            sb.Append(baa.bgq.acv());
            this.AppendRunProps(sb, wrp);
            sb.Append(baa.bgq.aDA()).Append(box.Glyph()).Append(baa.bgq.adp());
            return;
        }
        string chfont = baa.bgq.adQ();
        string symbol = baa.bgq.adq();
        sb.Append(baa.bgq.adR()).Append(box.checked_ ? 1 : 0)
            .Append(baa.bgq.adr()).Append(chfont).Append(baa.bgq.adS()).Append(name).Append(baa.bgq.ads()).Append(symbol)
            .Append(baa.bgq.adS()).Append(name).Append(baa.bgq.adT());
        WordModel.RunProps rp2 = box.props != null ? box.props : new WordModel.RunProps();
        WordModel.RunProps sym2 = new WordModel.RunProps();
        sym2.font = name;
        sym2.size = rp2.size;
        sym2.position = rp2.position;
        sym2.color = rp2.color;
        this.AppendRunProps(sb, sym2);
        sb.Append(baa.bgq.aDA()).Append(box.Glyph()).Append(baa.bgq.adt());
    }

    /// <summary>
    /// Writes run properties in a fixed order, and null writes nothing. The single font is written
    /// into all four font slots. Each optional property appears only when set: color 0,
    /// letterSpacing 0, scale 100, position 0 and a negative background all count as unset.
    /// </summary>
    private void AppendRunProps(StringBuilder sb, WordModel.RunProps props)
    {
        if (props == null)
        {
            return;
        }
        sb.Append(baa.bgq.NC());
        sb.Append(baa.bgq.Ne()).Append(Xml(props.font)).Append(baa.bgq.NF()).Append(Xml(props.font)).Append(baa.bgq.acb())
            .Append(Xml(props.font)).Append(baa.bgq.Nf()).Append(Xml(props.font)).Append(baa.bgq.Ma());
        if (props.bold)
        {
            sb.Append(baa.bgq.adU());
        }
        if (props.italic)
        {
            sb.Append(baa.bgq.adu());
        }
        if (props.smallCaps)
        {
            sb.Append(baa.bgq.adV());
        }
        if (props.strike)
        {
            sb.Append(baa.bgq.LQ());
        }
        if (props.color != 0)
        {
            sb.Append(baa.bgq.ND()).Append(Hex(props.color)).Append(baa.bgq.Ma());
        }
        if (props.letterSpacing != 0)
        {
            sb.Append(baa.bgq.adv()).Append(props.letterSpacing).Append(baa.bgq.Ma());
        }
        if (props.scale != 100)
        {
            // Scale is clamped to 1..600, so 800 writes 600 and 0 writes 1.
            sb.Append(baa.bgq.adW()).Append(RallaLix.Java.Lang.JMath.Max(1, RallaLix.Java.Lang.JMath.Min(600, props.scale))).Append(baa.bgq.Ma());
        }
        if (props.kern)
        {
            sb.Append(baa.bgq.adw());
        }
        if (props.position != 0)
        {
            sb.Append(baa.bgq.mV()).Append(props.position).Append(baa.bgq.Ma());
        }
        sb.Append(baa.bgq.NG()).Append(props.size).Append(baa.bgq.acT()).Append(props.size).Append(baa.bgq.Ma());
        if (props.underline)
        {
            sb.Append(baa.bgq.Lp());
        }
        if (props.border != null)
        {
            AppendBorder(sb, baa.bgq.adX(), props.border);
        }
        if (props.background >= 0)
        {
            sb.Append(baa.bgq.MA()).Append(Hex(props.background)).Append(baa.bgq.Ma());
        }
        if (props.vertAlign != null)
        {
            sb.Append(baa.bgq.adx()).Append(props.vertAlign).Append(baa.bgq.Ma());
        }
        if (props.rtl)
        {
            sb.Append(baa.bgq.Nb());
        }
        if (props.ligatures != null)
        {
            sb.Append(baa.bgq.adY()).Append(props.ligatures).Append(baa.bgq.Ma());
        }
        if (props.numForm != null)
        {
            sb.Append(baa.bgq.ady()).Append(props.numForm).Append(baa.bgq.Ma());
        }
        if (props.numSpacing != null)
        {
            sb.Append(baa.bgq.adZ()).Append(props.numSpacing).Append(baa.bgq.Ma());
        }
        if (props.styleSet > 0)
        {
            sb.Append(baa.bgq.adz()).Append(props.styleSet).Append(baa.bgq.aEA());
        }
        if (props.contextualAlternates)
        {
            sb.Append(baa.bgq.aEa());
        }
        sb.Append(baa.bgq.Nc());
    }

    /// <summary>
    /// Writes a shape as an inline drawing with the same 635 scaling and a new drawing id. A
    /// picture value of 0 or more fills it with image picture + 1, the 1-based image numbering;
    /// otherwise it has no fill. Null blocks are treated as empty, and filler markup is added when
    /// the content is empty or ends without a paragraph.
    /// </summary>
    private void AppendInlineShape(StringBuilder sb, WordModel.Shape shape)
    {
        long w = shape.width * 635L;
        long h = shape.height * 635L;
        int id = this.drawingId++;
        sb.Append(baa.bgq.acv());
        this.AppendRunProps(sb, shape.props);
        sb.Append(baa.bgq.aEB());
        sb.Append(baa.bgq.aDi()).Append(w).Append(baa.bgq.Nq()).Append(h).Append(baa.bgq.Ma());
        sb.Append(baa.bgq.aEb());
        sb.Append(baa.bgq.aDj()).Append(id).Append(baa.bgq.aEC()).Append(id).Append(baa.bgq.aDL());
        sb.Append(baa.bgq.aDl());
        sb.Append(baa.bgq.aEc()).Append(w).Append(baa.bgq.Nq()).Append(h).Append(baa.bgq.aED());
        if (shape.picture >= 0)
        {
            sb.Append(baa.bgq.aEd()).Append(shape.picture + 1).Append(baa.bgq.aEE());
        }
        else
        {
            sb.Append(baa.bgq.aDr());
        }
        sb.Append(baa.bgq.aEe());
        sb.Append(baa.bgq.adb());
        var blocks = shape.blocks ?? new RallaLix.Java.Util.ArrayList<WordModel.Block>();
        foreach (var tb in blocks)
        {
            this.AppendBlock(sb, tb, null);
        }
        if (blocks.IsEmpty() || !(blocks.Get(blocks.Size() - 1) is WordModel.Paragraph))
        {
            sb.Append(baa.bgq.adC());
        }
        sb.Append(baa.bgq.adc());
        sb.Append(baa.bgq.aEF()).Append(shape.insetLeft * 635L).Append(baa.bgq.adG()).Append(shape.insetTop * 635L).Append(baa.bgq.adg())
            .Append(shape.insetRight * 635L).Append(baa.bgq.adH()).Append(shape.insetBottom * 635L).Append(baa.bgq.aEf());
        sb.Append(baa.bgq.aEG());
    }

    /// <summary>
    /// Writes an inline picture. Alt text is added only when non-empty, and decorative images get
    /// extra markup.
    /// </summary>
    private void AppendImage(StringBuilder sb, WordModel.Image image)
    {
        long w = image.width * 635L;
        long h = image.height * 635L;
        int id = this.drawingId++;
        // The relationship id is built from the drawing id, not the image index; the image itself
        // is referenced through AppendPicture's imageIndex + 1.
        string rid = baa.bgq.aEg() + id.ToString();
        sb.Append(baa.bgq.acv());
        this.AppendRunProps(sb, image.props);
        sb.Append(baa.bgq.aEB());
        sb.Append(baa.bgq.aDi()).Append(w).Append(baa.bgq.Nq()).Append(h).Append(baa.bgq.Ma());
        sb.Append(baa.bgq.aEb());
        sb.Append(baa.bgq.aDj()).Append(id).Append(baa.bgq.Nu()).Append(rid).Append('"');
        if (image.alt != null && RallaLix.Java.Lang.JString.Length(image.alt) > 0)
        {
            sb.Append(baa.bgq.aEH()).Append(Xml(image.alt)).Append('"');
        }
        if (image.decorative)
        {
            sb.Append(baa.bgq.aEh()).Append(baa.bgq.aEI()).Append(baa.bgq.aEi());
        }
        else
        {
            sb.Append(baa.bgq.pZ());
        }
        sb.Append(baa.bgq.aEJ());
        this.AppendPicture(sb, id, rid, image.id, w, h);
        sb.Append(baa.bgq.aEj());
    }

    /// <summary>
    /// Writes a floating picture. Wrap distances, position and size are all multiplied by 635,
    /// stacking comes from ZOrder, and wrap chooses between two wrap forms.
    /// </summary>
    private void AppendAnchored(StringBuilder sb, WordModel.Anchored image)
    {
        long w = image.width * 635L;
        long h = image.height * 635L;
        int id = this.drawingId++;
        string rid = baa.bgq.aEg() + id.ToString();
        sb.Append(baa.bgq.acv());
        this.AppendRunProps(sb, image.props);
        sb.Append(baa.bgq.aEK()).Append(image.distTop * 635L).Append(baa.bgq.aEk()).Append(image.distBottom * 635L).Append(baa.bgq.aEL())
            .Append(image.distLeft * 635L).Append(baa.bgq.aEl()).Append(image.distRight * 635L).Append(baa.bgq.aEM())
            .Append(ZOrder(id, image.behind, w, h)).Append(baa.bgq.aDC()).Append(image.behind ? 1 : 0).Append(baa.bgq.aEm());
        sb.Append(baa.bgq.aDd());
        sb.Append(baa.bgq.aDh()).Append(image.x * 635L).Append(baa.bgq.aDG());
        sb.Append(baa.bgq.aDI()).Append(image.y * 635L).Append(baa.bgq.aDH());
        sb.Append(baa.bgq.aDi()).Append(w).Append(baa.bgq.Nq()).Append(h).Append(baa.bgq.Ma());
        sb.Append(baa.bgq.aEb());
        sb.Append(image.wrap ? baa.bgq.aEn() : baa.bgq.aEN());
        sb.Append(baa.bgq.aDj()).Append(id).Append(baa.bgq.Nu()).Append(rid).Append(baa.bgq.Ma());
        sb.Append(baa.bgq.aEJ());
        this.AppendPicture(sb, id, rid, image.id, w, h);
        sb.Append(baa.bgq.aEO());
    }

    /// <summary>
    /// Shared picture markup. It holds the drawing id and relationship id and the image's 1-based
    /// number imageIndex + 1, matching DocumentRelationships. It adds an SVG reference with the
    /// same number when the image has one, then the extent.
    /// </summary>
    private void AppendPicture(StringBuilder sb, int id, string rid, int imageIndex, long width, long height)
    {
        sb.Append(baa.bgq.aEo());
        sb.Append(baa.bgq.aEP()).Append(id).Append(baa.bgq.Nu()).Append(rid).Append(baa.bgq.aEp());
        sb.Append(baa.bgq.aEQ()).Append(imageIndex + 1).Append('"');
        if (this.document.images.Get(imageIndex).svg != null)
        {
            sb.Append(baa.bgq.aEq()).Append(imageIndex + 1).Append(baa.bgq.aER());
        }
        else
        {
            sb.Append(baa.bgq.pZ());
        }
        sb.Append(baa.bgq.aEr());
        sb.Append(baa.bgq.aES()).Append(width).Append(baa.bgq.Nq()).Append(height).Append(baa.bgq.aEs());
        sb.Append(baa.bgq.aET());
    }

    /// <summary>
    /// Writes the table properties, the grid and the rows. The table width is the sum of the column
    /// widths, so columns of 2000 and 3000 give 5000.
    /// </summary>
    private void AppendTable(StringBuilder sb, WordModel.Table table)
    {
        int total = 0;
        foreach (int v in table.columns)
        {
            total += v;
        }
        sb.Append(baa.bgq.aEt());
        sb.Append(baa.bgq.MB()).Append(total).Append(baa.bgq.aEU());
        if (table.rtl)
        {
            sb.Append(baa.bgq.aEu());
        }
        if (table.cellSpacing > 0)
        {
            sb.Append(baa.bgq.aEV()).Append(table.cellSpacing).Append(baa.bgq.aEU());
        }
        sb.Append(baa.bgq.aEv()).Append(table.indent).Append(baa.bgq.aEU());
        sb.Append(baa.bgq.aEW());
        AppendBorder(sb, baa.bgq.Mm(), table.borderTop);
        AppendBorder(sb, baa.bgq.mb(), table.borderLeft);
        AppendBorder(sb, baa.bgq.Mn(), table.borderBottom);
        AppendBorder(sb, baa.bgq.Lg(), table.borderRight);
        // The two inner border kinds are always written in the empty form.
        AppendBorder(sb, baa.bgq.aEw(), null);
        AppendBorder(sb, baa.bgq.aEX(), null);
        sb.Append(baa.bgq.aEx());
        if (table.shading >= 0)
        {
            sb.Append(baa.bgq.MA()).Append(Hex(table.shading)).Append(baa.bgq.Ma());
        }
        sb.Append(baa.bgq.aEY());
        sb.Append(baa.bgq.aEy());
        sb.Append(baa.bgq.aEZ());
        sb.Append(baa.bgq.aEz());
        foreach (int v in table.columns)
        {
            sb.Append(baa.bgq.MD()).Append(v).Append(baa.bgq.Ma());
        }
        sb.Append(baa.bgq.aeA());
        foreach (var row in table.rows)
        {
            sb.Append(baa.bgq.aea());
            // Cell spacing, when set, is repeated on every row as well as on the table.
            if (table.cellSpacing > 0)
            {
                sb.Append(baa.bgq.aEV()).Append(table.cellSpacing).Append(baa.bgq.aEU());
            }
            // Exact rows write exactHeight with one rule value and other rows write height with
            // the other, the same pair AppendParagraph uses for line height.
            sb.Append(baa.bgq.aeB()).Append(row.exact ? row.exactHeight : row.height)
                .Append(baa.bgq.aeb()).Append(row.exact ? baa.bgq.acP() : baa.bgq.mi()).Append(baa.bgq.Ma());
            // Header rows are flagged only in accessible output.
            if (row.header && this.document.accessible)
            {
                sb.Append(baa.bgq.aeC());
            }
            sb.Append(baa.bgq.aec());
            foreach (var cell in row.cells)
            {
                this.AppendCell(sb, cell);
            }
            sb.Append(baa.bgq.aeD());
        }
        sb.Append(baa.bgq.aed());
    }

    /// <summary>
    /// Writes the cell properties, then the content. A gridSpan above 1 spans columns; vMerge 1 and
    /// 2 write two different merge forms, and other values write none.
    /// </summary>
    private void AppendCell(StringBuilder sb, WordModel.Cell cell)
    {
        sb.Append(baa.bgq.aeE());
        sb.Append(baa.bgq.aee()).Append(cell.width).Append(baa.bgq.aEU());
        if (cell.gridSpan > 1)
        {
            sb.Append(baa.bgq.MJ()).Append(cell.gridSpan).Append(baa.bgq.Ma());
        }
        if (cell.vMerge == 1)
        {
            sb.Append(baa.bgq.MP());
        }
        else if (cell.vMerge == 2)
        {
            sb.Append(baa.bgq.aeF());
        }
        sb.Append(baa.bgq.aef());
        AppendBorder(sb, baa.bgq.Mm(), cell.borderTop);
        AppendBorder(sb, baa.bgq.mb(), cell.borderLeft);
        AppendBorder(sb, baa.bgq.Mn(), cell.borderBottom);
        AppendBorder(sb, baa.bgq.Lg(), cell.borderRight);
        sb.Append(baa.bgq.aeG());
        if (cell.shading >= 0)
        {
            sb.Append(baa.bgq.MA()).Append(Hex(cell.shading)).Append(baa.bgq.Ma());
        }
        sb.Append(baa.bgq.aeg()).Append(cell.paddingTop).Append(baa.bgq.aeH()).Append(cell.paddingLeft).Append(baa.bgq.aeh())
            .Append(cell.paddingBottom).Append(baa.bgq.aeI()).Append(cell.paddingRight).Append(baa.bgq.aei());
        if (cell.vertical != 0)
        {
            // A vertical value of 2 or 3 picks one of two directions, and any other non-zero value
            // picks a third.
            sb.Append(baa.bgq.aeJ()).Append(cell.vertical == 2 ? baa.bgq.aek() : (cell.vertical == 3 ? baa.bgq.aeK() : baa.bgq.aej())).Append(baa.bgq.Ma());
        }
        if (cell.valign != 0)
        {
            // valign 1 uses Lf(), the value Justification gives align 1; any other non-zero value
            // uses Mn(), the bottom-side name.
            sb.Append(baa.bgq.aeL()).Append(cell.valign == 1 ? baa.bgq.Lf() : baa.bgq.Mn()).Append(baa.bgq.Ma());
        }
        sb.Append(baa.bgq.ael());
        var blocks = cell.blocks;
        // An empty cell gets one paragraph with line height 15, so the cell always holds a block;
        // the model's own list is not changed.
        if (blocks.IsEmpty())
        {
            blocks = new RallaLix.Java.Util.ArrayList<WordModel.Block>(1);
            var p = new WordModel.Paragraph();
            p.lineHeight = 15;
            blocks.Add(p);
        }
        foreach (var block in blocks)
        {
            this.AppendBlock(sb, block, null);
        }
        sb.Append(baa.bgq.aeM());
    }

    /// <summary>
    /// A null border writes the side with fixed empty markup; otherwise it writes style, width8,
    /// space and the hex colour.
    /// </summary>
    private static void AppendBorder(StringBuilder sb, string side, WordModel.Border border)
    {
        if (border == null)
        {
            sb.Append(baa.bgq.LV()).Append(side).Append(baa.bgq.aem());
            return;
        }
        sb.Append(baa.bgq.LV()).Append(side).Append(baa.bgq.aeN()).Append(border.style).Append(baa.bgq.MT())
            .Append(border.width8).Append(baa.bgq.mF()).Append(border.space).Append(baa.bgq.Mt())
            .Append(Hex(border.color)).Append(baa.bgq.Ma());
    }

    /// <summary>
    /// Maps align to a value. Values 1 and 3 ignore direction, while 2 and the default use the same
    /// texts as the right and left border sides, swapped for right-to-left. Example: align 0 gives
    /// mb() for left-to-right and Lg() for right-to-left.
    /// </summary>
    private static string Justification(int align, bool rtl)
    {
        return align switch
        {
            1 => baa.bgq.Lf(),
            2 => rtl ? baa.bgq.mb() : baa.bgq.Lg(),
            3 => baa.bgq.mC(),
            _ => rtl ? baa.bgq.Lg() : baa.bgq.mb(),
        };
    }

    /// <summary>
    /// Makes a name from arbitrary text. Characters other than letters, digits and underscore
    /// become underscores, and at most 40 are copied. A b is prefixed if the result is empty or
    /// does not start with a letter, and the result is then cut back to 40. Example: "1 top" gives
    /// "b1_top", and 40 digits give b plus 39 digits.
    /// </summary>
    public static string BookmarkName(string name)
    {
        StringBuilder f = new StringBuilder(RallaLix.Java.Lang.JString.Length(name));
        for (int i = 0; i < RallaLix.Java.Lang.JString.Length(name) && f.Length() < 40; i++)
        {
            char c = RallaLix.Java.Lang.JString.CharAt(name, i);
            f.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
        }
        if (f.Length() == 0 || !char.IsLetter(f.CharAt(0)))
        {
            f.Insert(0, 'b');
        }
        if (f.Length() <= 40)
        {
            return f.ToString();
        }
        return f.Substring(0, 40);
    }

    /// <summary>
    /// Keeps the low 24 bits, upper-cases the hex and pads it on the left with FB() while it is
    /// shorter than 6 characters. Any alpha byte is discarded, so -1 gives FFFFFF.
    /// </summary>
    public static string Hex(int rgb)
    {
        string h = RallaLix.Java.Lang.JString.ToUpperCase(RallaLix.Java.Lang.JInteger.ToHexString(rgb & 16777215));
        for (; RallaLix.Java.Lang.JString.Length(h) < 6; h = baa.bgq.FB() + h) { }
        return h;
    }

    public static string Xml(string s)
    {
        StringBuilder sb = new StringBuilder(RallaLix.Java.Lang.JString.Length(s) + 16);
        for (int i = 0; i < RallaLix.Java.Lang.JString.Length(s); i++)
        {
            char c = RallaLix.Java.Lang.JString.CharAt(s, i);
            switch (c)
            {
                case '<':
                    sb.Append(baa.bgq.hW());
                    continue;

                case '>':
                    sb.Append(baa.bgq.hw());
                    continue;

                case '&':
                    sb.Append(baa.bgq.hv());
                    continue;

                case '"':
                    sb.Append(baa.bgq.kZ());
                    continue;
            }
            if (c >= ' ' || c == '\t' || c == '\n' || c == '\r')
            {
                sb.Append(c);
            }
        }
        return sb.ToString();
    }
}
