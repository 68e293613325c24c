/*
 * Resolves the PDF font objects that PdfDocumentBuilder uses. GetFontObject and
 * GetEmbeddedFontObject share the fonts map, which is keyed by a metrics alias, so each alias
 * yields one object. That object is added to xref before it is stored in the map. GetFontObject
 * also creates new aliases from fontCounter and can raise the version of pdfFormat, so it reads
 * and writes builder state. GetColorGlyphs gives colour glyph data only for TrueType metrics, and
 * CreateDifferencesEncoding builds a new encoding dictionary with a fixed code table on every
 * call.
 */
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Pdf.Parser;
using RallaLix.Engine.Pdf.Parser.Obj;
using Strings = baa.bgq;

namespace RallaLix.Engine.Pdf.Builder {
    public sealed partial class PdfDocumentBuilder : PdfDoc {
        /// <summary>
        /// Returns null unless the metrics are TrueType, have a tt table and report colour tables,
        /// so callers must treat null as meaning no colour glyphs.
        /// </summary>
        private ColorGlyphs GetColorGlyphs(CachedFontMetrics metrics) {
            if (metrics == null || !metrics.IsTTF() || metrics.tt == null || !metrics.tt.HasColorTables()) {
                return null;
            }

            return metrics.tt.GetColorGlyphs(fontCache);
        }

        /// <summary>
        /// Returns the single font object for these metrics, creating and registering it on first
        /// use. The alias is the key into fonts, so the same metrics always map to the same object.
        /// </summary>
        private PdfFontObject GetFontObject(CachedFontMetrics metrics) {
            // The alias is made once per metrics object and stored on it, so later calls skip this
            // block. The counter is read and then incremented: if fontCounter is 3, the alias is
            // the prefix followed by 3 and fontCounter becomes 4, so no two metrics get the same
            // generated alias.
            string alias = metrics.GetAlias();
            if (alias == null) {
                string prefix = Strings.pq();
                int counter = fontCounter;
                fontCounter = counter + 1;
                alias = prefix + counter;
                metrics.SetAlias(alias);
            }

            // A miss means this is the first request for the alias. A hit returns the object built
            // earlier, which may be one made by GetEmbeddedFontObject.
            PdfFontObject font = fonts.Get(alias);
            if (font == null) {
                if (metrics.IsTTF()) {
                    // Embedding is forced whenever the format reports PDF/A or PDF/UA, whatever
                    // fontCache.embedTTFs says. Each new object gets its own subset tag.
                    bool embed = fontCache.embedTTFs || pdfFormat.IsPdfa() || pdfFormat.IsPdfua();
                    font = new PdfTrueTypeFontObject(xref, fontCache, metrics, NewSubsetFontTag(), embed, fontCache.embedAllGlyphs,
                        pdfFormat.RequiresReliableUnicodeSemantics());
                    // An embedded font whose tt data has cff set moves pdfFormat to the result of
                    // WithMinimumVersion(PDF_1_6). The field is reassigned, so the change affects
                    // all output after this point. The null check stops cff from being read on a
                    // null tt.
                    if ((metrics.tt != null && metrics.tt.cff) & embed) {
                        pdfFormat = pdfFormat.WithMinimumVersion(PdfSpec.PDF_1_6);
                    }
                } else {
                    // Non-TrueType fonts are built from the metrics alone. Under PDF/A the font is
                    // reported in two ways, a log entry at level 8 under the pedantic policy that
                    // names the font face and status message 2, but the object is still created
                    // and returned.
                    font = new PdfFontObject(xref, metrics);
                    if (pdfFormat.IsPdfa()) {
                        Log(8, fontCache.fileCache.errorPolicy, Constants.ErrorPolicy.PEDANTIC,
                            Strings.BQl() + metrics.fontFace);
                        renderContext.statusMessages.Add(StatusMessage.GetMessage(2, null));
                    }
                }

                // The object is added to xref before it goes into fonts, so anything cached there
                // already has a cross-reference entry.
                xref.Add(font);
                fonts.Put(alias, font);
            }

            return font;
        }

        /// <summary>
        /// Builds a new dictionary on each call and adds it to objects before returning it. Nothing
        /// here caches it, so every call registers another copy.
        /// </summary>
        private DictObject CreateDifferencesEncoding(Objects objects) {
            DictObject encoding = new DictObject(objects);
            encoding.Set(Strings.Rl(), new Name(Strings.BQM()));
            // Each Int starts a run, and the names after it take consecutive codes. Traced: 24
            // takes eight names (24 to 31); 39, 96, 160, 164 and 166 take one each; 128 takes 31
            // (128 to 158); 168 takes three; 172 takes ten (172 to 181); 183 takes four; 188 takes
            // three; 192 takes 64 and ends at 255. Adding or removing a name shifts every later
            // code in its run.
            global::RallaLix.Engine.Pdf.Parser.Obj.Array differences = new global::RallaLix.Engine.Pdf.Parser.Obj.Array(objects);
            differences.Add(new Int(24));
            differences.Add(new Name(Strings.us()));
            differences.Add(new Name(Strings.uW()));
            differences.Add(new Name(Strings.ur()));
            differences.Add(new Name(Strings.uT()));
            differences.Add(new Name(Strings.uV()));
            differences.Add(new Name(Strings.uv()));
            differences.Add(new Name(Strings.uU()));
            differences.Add(new Name(Strings.Hj()));
            differences.Add(new Int(39));
            differences.Add(new Name(Strings.uh()));
            differences.Add(new Int(96));
            differences.Add(new Name(Strings.uR()));
            differences.Add(new Int(128));
            differences.Add(new Name(Strings.uN()));
            differences.Add(new Name(Strings.Hr()));
            differences.Add(new Name(Strings.ul()));
            differences.Add(new Name(Strings.up()));
            differences.Add(new Name(Strings.uw()));
            differences.Add(new Name(Strings.uL()));
            differences.Add(new Name(Strings.uG()));
            differences.Add(new Name(Strings.uf()));
            differences.Add(new Name(Strings.uJ()));
            differences.Add(new Name(Strings.uj()));
            differences.Add(new Name(Strings.gN()));
            differences.Add(new Name(Strings.uQ()));
            differences.Add(new Name(Strings.uO()));
            differences.Add(new Name(Strings.uI()));
            differences.Add(new Name(Strings.uo()));
            differences.Add(new Name(Strings.UT()));
            differences.Add(new Name(Strings.UB()));
            differences.Add(new Name(Strings.un()));
            differences.Add(new Name(Strings.VD()));
            differences.Add(new Name(Strings.uK()));
            differences.Add(new Name(Strings.uk()));
            differences.Add(new Name(Strings.uY()));
            differences.Add(new Name(Strings.uy()));
            differences.Add(new Name(Strings.Hh()));
            differences.Add(new Name(Strings.Vp()));
            differences.Add(new Name(Strings.VQ()));
            differences.Add(new Name(Strings.VA()));
            differences.Add(new Name(Strings.Va()));
            differences.Add(new Name(Strings.VB()));
            differences.Add(new Name(Strings.HI()));
            differences.Add(new Name(Strings.BQm()));
            differences.Add(new Int(160));
            differences.Add(new Name(Strings.awK()));
            differences.Add(new Int(164));
            differences.Add(new Name(Strings.uH()));
            differences.Add(new Int(166));
            differences.Add(new Name(Strings.VG()));
            differences.Add(new Int(168));
            differences.Add(new Name(Strings.ut()));
            differences.Add(new Name(Strings.Vj()));
            differences.Add(new Name(Strings.ux()));
            differences.Add(new Int(172));
            differences.Add(new Name(Strings.Vc()));
            differences.Add(new Name(Strings.tX()));
            differences.Add(new Name(Strings.VI()));
            differences.Add(new Name(Strings.uS()));
            differences.Add(new Name(Strings.Vg()));
            differences.Add(new Name(Strings.Ve()));
            differences.Add(new Name(Strings.Vh()));
            differences.Add(new Name(Strings.VJ()));
            differences.Add(new Name(Strings.FL()));
            differences.Add(new Name(Strings.GP()));
            differences.Add(new Int(183));
            differences.Add(new Name(Strings.uM()));
            differences.Add(new Name(Strings.uu()));
            differences.Add(new Name(Strings.VC()));
            differences.Add(new Name(Strings.uZ()));
            differences.Add(new Int(188));
            differences.Add(new Name(Strings.Vf()));
            differences.Add(new Name(Strings.VE()));
            differences.Add(new Name(Strings.VH()));
            differences.Add(new Int(192));
            differences.Add(new Name(Strings.FR()));
            differences.Add(new Name(Strings.Fr()));
            differences.Add(new Name(Strings.VK()));
            differences.Add(new Name(Strings.Fs()));
            differences.Add(new Name(Strings.Vk()));
            differences.Add(new Name(Strings.Ft()));
            differences.Add(new Name(Strings.uX()));
            differences.Add(new Name(Strings.VL()));
            differences.Add(new Name(Strings.FV()));
            differences.Add(new Name(Strings.Fv()));
            differences.Add(new Name(Strings.Vl()));
            differences.Add(new Name(Strings.VM()));
            differences.Add(new Name(Strings.FX()));
            differences.Add(new Name(Strings.Fx()));
            differences.Add(new Name(Strings.Vm()));
            differences.Add(new Name(Strings.VN()));
            differences.Add(new Name(Strings.Vd()));
            differences.Add(new Name(Strings.Fz()));
            differences.Add(new Name(Strings.fA()));
            differences.Add(new Name(Strings.fa()));
            differences.Add(new Name(Strings.Vn()));
            differences.Add(new Name(Strings.fb()));
            differences.Add(new Name(Strings.VO()));
            differences.Add(new Name(Strings.Vi()));
            differences.Add(new Name(Strings.fD()));
            differences.Add(new Name(Strings.fd()));
            differences.Add(new Name(Strings.fE()));
            differences.Add(new Name(Strings.Vo()));
            differences.Add(new Name(Strings.VP()));
            differences.Add(new Name(Strings.ff()));
            differences.Add(new Name(Strings.VF()));
            differences.Add(new Name(Strings.Vb()));
            differences.Add(new Name(Strings.fH()));
            differences.Add(new Name(Strings.fh()));
            differences.Add(new Name(Strings.Vq()));
            differences.Add(new Name(Strings.fi()));
            differences.Add(new Name(Strings.VR()));
            differences.Add(new Name(Strings.fj()));
            differences.Add(new Name(Strings.uz()));
            differences.Add(new Name(Strings.Vr()));
            differences.Add(new Name(Strings.fL()));
            differences.Add(new Name(Strings.fl()));
            differences.Add(new Name(Strings.VS()));
            differences.Add(new Name(Strings.Vs()));
            differences.Add(new Name(Strings.fN()));
            differences.Add(new Name(Strings.fn()));
            differences.Add(new Name(Strings.VT()));
            differences.Add(new Name(Strings.Vt()));
            differences.Add(new Name(Strings.fP()));
            differences.Add(new Name(Strings.fp()));
            differences.Add(new Name(Strings.fQ()));
            differences.Add(new Name(Strings.fq()));
            differences.Add(new Name(Strings.VU()));
            differences.Add(new Name(Strings.fr()));
            differences.Add(new Name(Strings.Vu()));
            differences.Add(new Name(Strings.fs()));
            differences.Add(new Name(Strings.fT()));
            differences.Add(new Name(Strings.ft()));
            differences.Add(new Name(Strings.fU()));
            differences.Add(new Name(Strings.VV()));
            differences.Add(new Name(Strings.Vv()));
            differences.Add(new Name(Strings.fv()));
            differences.Add(new Name(Strings.fW()));
            differences.Add(new Name(Strings.VW()));
            // The array is stored under its key only once it is complete, and the dictionary is
            // added to objects after that.
            encoding.Set(Strings.BQN(), differences);
            objects.Add(encoding);
            return encoding;
        }

        /// <summary>
        /// Resolves one object per alias through the shared fonts map, as GetFontObject does. This
        /// method uses the alias already set on the metrics and does not create one. It always
        /// embeds TrueType fonts with embedAllGlyphs off and builds other fonts from the given
        /// reference. Whichever of the two methods first sees an alias decides the kind of object
        /// the other gets back.
        /// </summary>
        private DictObject GetEmbeddedFontObject(Ref reference, CachedFontMetrics metrics) {
            PdfFontObject font = fonts.Get(metrics.GetAlias());
            if (font == null) {
                font = metrics.IsTTF()
                    ? new PdfTrueTypeFontObject(xref, fontCache, metrics, NewSubsetFontTag(), true, false,
                        pdfFormat.RequiresReliableUnicodeSemantics())
                    : new PdfFontObject(xref, reference);
                // Uses the same order as GetFontObject, xref first and then the map.
                xref.Add(font);
                fonts.Put(metrics.GetAlias(), font);
            }

            return font;
        }
    }
}
