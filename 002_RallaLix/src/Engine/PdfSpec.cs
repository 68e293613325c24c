using RallaLix.Java.Lang;
using RallaLix.Java.Lang.Reflect;
using RallaLix.Engine.Util;

namespace RallaLix.Engine
{
    /// <summary>
    /// This class is a type-safe enum of PDF versions and PDF/A and PDF/UA conformance levels.
    /// </summary>
    /// <remarks>
    /// This class is a type-safe enum of PDF versions and PDF/A and PDF/UA conformance levels.
    /// <para />
    /// It is immutable and operates in a 'combining' mode, meaning that a PDF version can be
    /// combined with a conformance level by 'PdfSpec.PDF_1_7.Combine(PdfSpec.PDFA_1B)' (note the combination operation, not assignment).
    /// </remarks>
    public sealed class PdfSpec
    {
        /// <summary>
        /// Version constants use ids 100 to 200, with the first digits giving the version (170 is
        /// 1.7); conformance levels use ids below 100, which double as bit positions in xid.
        /// </summary>
        public string name;
        public int id;

        /// <summary>
        /// Combines this spec with a PDF/A or PDF/UA level, returning a new instance that carries both.
        /// </summary>
        /// <param name="spec">the PDF/A or PDF/UA level to add</param>
        /// <returns>the combined spec</returns>
        /// <exception cref="PdfSpecUnsupportedException">if spec is a PDF version below 1.4</exception>
        /// <exception cref="PdfSpecViolationException">if the combination is not allowed</exception>
        public PdfSpec Combine(PdfSpec spec)
        {
            // A bare conformance level has no version; the copy constructor first gives it the
            // version that level needs, keeping its bit, and the combine then runs on that copy.
            if (!HasPdfVersion())
            {
                //PDF/A was set before the base PDF version; take that version as base, but keep PDF/A flag
                return new PdfSpec(this).Combine(spec);
            }
            //base version cannot be lower, older than 1.4
            if ((spec.id >= PDF_1_0.id) && (spec.id < PDF_1_4.id))
            {
                // Versions 1.0 to 1.3 (ids 100 to 139) are refused as an argument outright.
                throw new PdfSpec.PdfSpecUnsupportedException("< 1.4 PDF version");
            }
            //a plain PDF version cannot be combined
            if (spec.id >= PDF_1_4.id && spec.id <= PDF_2_0.id)
            {
                // Any version from 1.4 to 2.0, including the 1.7 extension levels, is refused,
                // because this instance already carries a version.
                throw new PdfSpec.PdfSpecViolationException("already at least at " + id);
            }
            if (spec.IsPdfa())
            {
                //PDF/A-1 is 1.4
                if (spec.IsPdfa1() && id < PDF_1_4.id)
                {
                    throw new PdfSpec.PdfSpecViolationException("cannot upgrade below 1.4" +
                                                                id);
                }
                //PDF/A-2 and PDF/A-3 are based on PDF 1.7
                if (spec.IsPdfa23() && id < PDF_1_7.id)
                {
                    throw new PdfSpec.PdfSpecViolationException("cannot upgrade below 1.7" +
                                                                id);
                }
                //PDF/A-4 is based on PDF 2.0
                if (spec.IsPdfa4() && id < PDF_2_0.id)
                {
                    throw new PdfSpec.PdfSpecViolationException("cannot upgrade below 2.0" +
                                                                id);
                }
            }
            else
            {
                //PDF/UA-1 is 1.4
                if (spec.IsPdfua1() && id < PDF_1_4.id)
                {
                    throw new PdfSpec.PdfSpecViolationException("cannot upgrade below 1.4" +
                                                                id);
                }
                //PDF/UA-2 is 2.0
                if (spec.IsPdfua2() && id < PDF_2_0.id)
                {
                    throw new PdfSpec.PdfSpecViolationException("cannot upgrade below 2.0" +
                                                                id);
                }
            }
            //cannot mix UA-2 and PDF/A-1 to 3, in either order
            if ((spec.IsPdfua2() && IsPdfa123()) || (spec.IsPdfa123() && IsPdfua2()))
            {
                throw new PdfSpec.PdfSpecViolationException("cannot combine PDFUA-2 and PDF/A-1-3");
            }
            // A PDF/UA spec accepts only an 'a' level PDF/A-1 to 3, or PDF/A-4, which has no a
            // and b levels, added on top, since UA requires tagging and 'b' or 'u' levels do not.
            if (!spec.IsPdfa123a() && !spec.IsPdfa4() && IsPdfua())
            {
                throw new PdfSpec.PdfSpecViolationException("cannot mix PDF/UA and PDF/A levels a and b");
            }
            //now, if the previous level was a one, new one must be the similar
            if (IsPdfa123a() && !spec.IsPdfua())
            {
                throw new PdfSpec.PdfSpecViolationException("'a' level PDF/A-" + GetPdfaVersion() + " cannot be upgraded to 'b' level");
            }

            if (IsPdfa123b() && spec.IsPdfua())
            {
                throw new PdfSpec.PdfSpecViolationException("'b' level PDF/A-" + GetPdfaVersion() + " cannot be upgraded to " + spec.name);
            }

            if (IsPdfa123b())
            {
                throw new PdfSpec.PdfSpecViolationException("'b' level PDF/A-" + GetPdfaVersion() + " cannot be upgraded");
            }
            try
            {
                PdfSpec combined;
                combined = (PdfSpec)this.Clone();
                //always wins
                combined.xid = combined.xid | 1 << spec.id;
                return combined;
            }
            catch (CloneNotSupportedException)
            {
            }
            //be silent
            return this;
        }

        /// <summary>if this PDF/XX version is lower than the baseline version, it will be moved to the baseline version</summary>
        /// <param name="version">minimum allowed PDF version, which downgraded PDF/XX can be represented by. PDF/XX will be applied in any case, if it is specified</param>
        /// <returns>updated pdf version (same instance if no change was needed)</returns>
        public PdfSpec WithMinimumVersion(PdfSpec version)
        {
            // Leaves bare levels (id below 100) and specs already at or above the minimum as they
            // are. For example, 1.4 carrying PDF/A-1b with a minimum of 1.7 becomes 1.7 with the
            // same xid.
            if (id < PDF_1_0.id || id >= version.id)
            {
                return this;
            }
            return new PdfSpec(version.name, version.id, xid);
        }

        private PdfSpec(string name, int id)
        {
            this.name = name;
            this.id = id;
            // A version id is at least 100, so it sets no bit, while a level's id gives its own
            // bit. For example, PDFA_1B with id 2 gets xid 4, and PDFUA_1 with id 21 gets bit 21.
            this.xid = id < 100 ? (1 << id) : 0;
        }

        /// <summary>
        /// Used when xid has to be set independently of id, as for clones and the invoice presets.
        /// </summary>
        private PdfSpec(string name, int id, int xid)
        {
            this.name = name;
            this.id = id;
            this.xid = xid;
        }

        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Creates a spec with the PDF version required by the given PDF/A or PDF/UA level, carrying that level.
        /// </summary>
        /// <param name="spec">PdfSpec</param>
        /// <exception cref="PdfSpecUnsupportedException">if spec is a PDF version below 1.4 or has no base version</exception>
        public PdfSpec(PdfSpec spec)
        {
            // The version picked matches the minimum versions enforced in Combine: 1.4 for PDF/A-1
            // and UA-1, 1.7 for PDF/A-2 and 3, and 2.0 for PDF/A-4 and UA-2.
            if (spec.id >= PDF_1_0.id && spec.id < PDF_1_4.id)
            {
                throw new PdfSpec.PdfSpecUnsupportedException("< 1.4 PDF version");
            }
            else if (spec.id >= PDF_1_4.id && spec.id <= PDF_2_0.id)
            { // native PDF level allowed
                name = spec.name;
                id = spec.id;
            }
            else if (spec.IsPdfa())
            { // 1.4 PDF 1-3 or 2.0 PDF like 4
                if (spec.IsPdfa1())
                {
                    name = PDF_1_4.name;
                    id = PDF_1_4.id;
                }
                else if (spec.IsPdfa23())
                {
                    name = PDF_1_7.name;
                    id = PDF_1_7.id;
                }
                else
                {
                    name = PDF_2_0.name;
                    id = PDF_2_0.id;
                }

                // Only the bit of the given level is kept, so any other bits already in spec's xid
                // are not carried over.
                xid = 1 << spec.id; //sets the immutable PDF bit for a-level
            }
            else if (spec.IsPdfua1())
            {// standard basic version
                name = PDF_1_4.name;
                id = PDF_1_4.id;
                xid = 1 << spec.id; //sets the immutable PDF bit for ua-level
            }
            else if (spec.IsPdfua2())
            { // standard basic version
                name = PDF_2_0.name;
                id = PDF_2_0.id;
                xid = 1 << spec.id; //sets the immutable PDF bit for ua-level
            }
            else
            {
                throw new PdfSpec.PdfSpecUnsupportedException("base too low");
            }
        }

        protected internal object Clone()
        {
            return new PdfSpec(name, id, xid);
        }

        /// <summary>returns true if any version of PDF/A is required</summary>
        /// <returns>Is PDF/A</returns>
        public bool IsPdfa()
        {
            // The low 16 bits belong to PDF/A levels, which use ids 1 to 10; the PDF/UA bits 21
            // and 22 lie outside this mask.
            return (xid & 65535) != 0;
        }

        /// <returns>Is PDF/A-1</returns>
        public bool IsPdfa1()
        {
            // The masks below are sums of 1 << id. For example, 6 is bits 1 and 2 (1a, 1b), and
            // 448 is bits 6 to 8 (3a, 3b, 3u).
            return (xid & 6) != 0;
        }

        /// <returns>Is PDF/A-1a</returns>
        public bool IsPdfa1a()
        {
            return (xid & 2) != 0;
        }

        /// <returns>Is PDF/A-1b</returns>
        public bool IsPdfa1b()
        {
            return (xid & 4) != 0;
        }

        /// <returns>Is PDF/A-2</returns>
        public bool IsPdfa2()
        {
            return (xid & 56) != 0;
        }

        /// <returns>Is PDF/A-3</returns>
        public bool IsPdfa3()
        {
            return (xid & 448) != 0;
        }

        /// <returns>Is PDF/A 1 and 2</returns>
        public bool IsPdfa12()
        {
            return (xid & 62) != 0;
        }

        /// <returns>Is PDF/A 1a and 2a</returns>
        public bool IsPdfa12a()
        {
            return (xid & 10) != 0;
        }

        /// <returns>Is PDF/A-2u</returns>
        public bool IsPdfa2u()
        {
            return (xid & 32) != 0;
        }

        /// <returns>Is PDF/A 1, 2 and 3</returns>
        public bool IsPdfa123()
        {
            return (xid & 510) != 0;
        }

        /// <returns>Is PDF/A 1a, 2a and 3a</returns>
        public bool IsPdfa123a()
        {
            return (xid & 74) != 0;
        }

        /// <returns>Is PDF/A 2 and 3</returns>
        public bool IsPdfa23()
        {
            return (xid & 504) != 0;
        }

        /// <returns>Is PDF/A 2a and 3a</returns>
        public bool IsPdfa23a()
        {
            return (xid & 72) != 0;
        }

        /// <returns>Is PDF/A 2b and 3b</returns>
        public bool IsPdfa23b()
        {
            return (xid & 144) != 0;
        }

        /// <returns>Is PDF/A 2u and 3u</returns>
        public bool IsPdfa23u()
        {
            return (xid & 288) != 0;
        }

        /// <returns>Is PDF/A 1b, 2b and 3b</returns>
        public bool IsPdfa123b()
        {
            return (xid & 148) != 0;
        }

        /// <returns>Is PDF/A-4e</returns>
        public bool IsPdfa4e()
        {
            return (xid & 1024) != 0;
        }

        /// <returns>Is PDF/A-4f</returns>
        public bool IsPdfa4f()
        {
            return (xid & 2048) != 0;
        }

        /// <returns>Is PDF/A-4</returns>
        public bool IsPdfa4()
        {
            // 3584 is bits 9 to 11; bit 11 belongs to no constant defined here, and PDFA_4E, with
            // id 10, is the one IsPdfa4e tests.
            return (xid & 3584) != 0;
        }

        /// <returns>Is PDF/A 1, 2, 3 and 4</returns>
        public bool IsPdfa1234()
        {
            return (xid & 4094) != 0;
        }

        /// <returns>Is PDF/A 2, 3 and 4</returns>
        public bool IsPdfa234()
        {
            return (xid & 4088) != 0;
        }

        /// <returns>true if either PDF/UA-1 or PDF/UA-2 is required</returns>
        public bool IsPdfua()
        {
            // PDF/UA bits come from the constants' ids and are not hard-coded masks, so moving
            // those ids stays consistent here.
            return (xid & ((1 << PDFUA_1.id) | (1 << PDFUA_2.id))) != 0;
        }

        /// <returns>Is PDF/UA-1</returns>
        public bool IsPdfua1()
        {
            return (xid & (1 << PDFUA_1.id)) != 0;
        }

        /// <returns>Is PDF/UA-2</returns>
        public bool IsPdfua2()
        {
            return (xid & (1 << PDFUA_2.id)) != 0;
        }

        /// <summary>
        /// Transparency is not allowed for PDF/A-1.
        /// </summary>
        /// <returns>Allows transparency</returns>
        public bool AllowsTransparency()
        {
            return !IsPdfa1();
        }

        /// <returns>Allows attachments</returns>
        public bool AllowsAttachments()
        {
            return !IsPdfa12();
        }

        /// <returns>Allows document level attachments</returns>
        public bool AllowsDocLevelAttachments()
        {
            // This checks the version id, so 2.0 allows document-level attachments with or without
            // a conformance level.
            return IsPdfa3() || id >= PDF_2_0.id;
        }

        /// <returns>Allows encryption</returns>
        public bool AllowsEncryption()
        {
            return !IsPdfa1234();
        }

        /// <returns>Allows Pdf forms</returns>
        public bool AllowsPdfForms()
        {
            return !IsPdfa1234();
        }

        /// <returns>Requires tagging</returns>
        public bool RequiresTagging()
        {
            return IsPdfa123a() || IsPdfua();
        }

        /// <returns>Requires colorspace</returns>
        public bool RequiresColorspace()
        {
            return IsPdfa123b() || IsPdfa23u() || IsPdfa4();
        }

        /// <returns>Requires metadata</returns>
        public bool RequiresMetadata()
        {
            return IsPdfa() || IsPdfua();
        }

        /// <returns>Requires output intent</returns>
        public bool RequiresOutputInternet()
        {
            return IsPdfa() || IsPdfua();
        }

        /// <returns>Allows external hyperlinking</returns>
        public bool AllowsExternalHyperlinking()
        {
            return true;
        }

        /// <summary>Requires fonts that have correct Unicode character mappings and/or applicable ActualText Tags</summary>
        /// <returns>Requires reliable unicode semantics</returns>
        public bool RequiresReliableUnicodeSemantics()
        {
            return IsPdfa1();
        }

        /// <returns>whether Pdf has a version</returns>
        public bool HasPdfVersion()
        {
            return this.id >= PDF_1_0.id;
        }

        /// <returns>Pdf version label</returns>
        public string GetPdfVersionLabel()
        {
            // Integer division turns the id into tenths of a version. For example, 150 gives 15,
            // which gives "1.5", and the 1.7 extensions 171 to 179 give 17, which gives "1.7".
            int i = this.id / 10;
            // The extensions 180 and 181 divide to 18, which would print "1.8", so they are mapped
            // back to 1.7.
            if (i == 18)
            {
                return "1.7";
            }
            else if (i == 20)
            {
                return "2.0";
            }

            return "1." + (i - 10);
        }

        /// <returns>Pdf Extension Level</returns>
        public int GetPdfExtLevel()
        {
            // Returns the extension number. For example, 175 gives 5 and 181 gives 11; plain 1.7
            // (170) gives 0.
            if (this.id / 10 == 17 || this.id == PDF_1_7_10.id || this.id == PDF_1_7_11.id)
            {
                return this.id - 170;
            }

            return 0;
        }

        /// <returns>Pdfa version</returns>
        public int GetPdfaVersion()
        {
            if (IsPdfa1())
            {
                return 1;
            }
            else if (IsPdfa2())
            {
                return 2;
            }
            else if (IsPdfa3())
            {
                return 3;
            }
            else if (IsPdfa4())
            {
                return 4;
            }

            return 0;
        }

        /// <returns>Pdfua version</returns>
        public int GetPdfuaVersion()
        {
            if (IsPdfua1())
            {
                return 1;
            }
            else if (IsPdfua2())
            {
                return 2;
            }

            return 0;
        }

        /// <summary>Incompatible pdf version settings</summary>
        private static bool validatePdfAMoves(PdfSpec spec1, PdfSpec spec2)
        {
            // This is true when a PDF/A-4 level is paired with a base version below 2.0.
            return spec1.id < PDF_2_0.id && spec2.IsPdfa4();
        }

        /// <summary>Incompatible pdfua version settings</summary>
        private static bool validatePdfUaMoves(PdfSpec spec1, PdfSpec spec2)
        {
            return (spec1.IsPdfua2() && spec2.IsPdfa123()) ||
                   (spec2.IsPdfua2() && spec1.IsPdfa123());
        }

        /// <summary>
        /// Checks whether a PDF version and two PDF/A or PDF/UA levels can be used together.
        /// </summary>
        public static bool AreCompatible(PdfSpec pdf, PdfSpec pdfa1, PdfSpec pdfa2)
        {
            if (pdf != null)
            {
                if (pdfa1 != null && validatePdfAMoves(pdf, pdfa1))
                {
                    return false;
                }
                if (pdfa2 != null && validatePdfAMoves(pdf, pdfa2))
                {
                    return false;
                }
                if (pdfa1 != null && pdfa2 != null &&
                    validatePdfUaMoves(pdfa1, pdfa2))
                {
                    return false;
                }
            }
            else
            {
                if (pdfa1 != null && pdfa2 != null &&
                    validatePdfUaMoves(pdfa1, pdfa2))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Get a PdfSpec type by label</summary>
        public static PdfSpec GetByLabel(string label)
        {
            // Only three-character labels such as "1.5" can match a version; anything else falls
            // back to 1.7.
            if (label == null || JString.Length(label) != 3)
            {
                return PDF_1_7; //sensible default
            }
            // This scans all static readonly fields by reflection; the first declared match wins,
            // so declaration order matters for ids shared by several constants.
            Field[] fields = JClass.GetDeclaredFields(typeof(PdfSpec));
            foreach (var f in fields)
            {
                int m = f.GetModifiers();
                try
                {
                    if (Modifier.IsStatic(m) && Modifier.IsFinal(m) &&
                        ((PdfSpec)f.Get(null)).GetPdfVersionLabel().Equals(label))
                    {
                        return (PdfSpec)f.Get(null);
                    }
                }
                catch (IllegalArgumentException e)
                {
                    ThrowableMethods.PrintStackTrace(e);
                }
                catch (IllegalAccessException e)
                {
                    ThrowableMethods.PrintStackTrace(e);
                }
            }
            return PDF_1_7; //sensible default
        }

        /// <returns>PdfSpec object ready to use in combine(), or PDF 1.7 by default</returns>
        public static PdfSpec GetInstance(string label)
        {
            // This matches the constant name shown by ToString, ignoring case, such as "pdfa2b" or
            // "factur-x".
            if (label == null)
            {
                return PDF_1_7; //sensible default
            }
            Field[] fields = JClass.GetDeclaredFields(typeof(PdfSpec));
            foreach (var f in fields)
            {
                int m = f.GetModifiers();
                try
                {
                    if (Modifier.IsStatic(m) && Modifier.IsFinal(m) &&
                        JString.EqualsIgnoreCase(((PdfSpec)f.Get(null)).ToString(), label))
                    {
                        return (PdfSpec)f.Get(null);
                    }
                }
                catch (IllegalArgumentException e)
                {
                    ThrowableMethods.PrintStackTrace(e);
                }
                catch (IllegalAccessException e)
                {
                    ThrowableMethods.PrintStackTrace(e);
                }
            }
            return PDF_1_7; //sensible default
        }

        /// <summary>Gets a constant PdfSpec object by id</summary>
        /// <param name="id">id</param>
        /// <returns>PdfSpec corresponding to the id</returns>
        public static PdfSpec GetByID(int id)
        {
            // Ids 100 and above, which are versions, are above PDFUA_2's id and return null here,
            // so this only looks up conformance levels.
            if (id < 1 || id > PDFUA_2.id)
            {
                return null;
            }
            Field[] fields = JClass.GetDeclaredFields(typeof(PdfSpec));
            foreach (var f in fields)
            {
                int m = f.GetModifiers();
                try
                {
                    if (Modifier.IsStatic(m) && Modifier.IsFinal(m))
                    {
                        if (((PdfSpec)f.Get(null)).id == id)
                        {
                            return (PdfSpec)f.Get(null);
                        }
                    }
                }
                catch (IllegalArgumentException e)
                {
                    ThrowableMethods.PrintStackTrace(e);
                }
                catch (IllegalAccessException e)
                {
                    ThrowableMethods.PrintStackTrace(e);
                }
            }
            return null;
        }

        /// <returns>a comma separated list of the quoted keywords of the specs</returns>
        public static string ListKeywords()
        {
            StringBuilder listKW = new StringBuilder();
            Field[] fields = JClass.GetDeclaredFields(typeof(PdfSpec));
            foreach (var f in fields)
            {
                int m = f.GetModifiers();
                try
                {
                    if (Modifier.IsStatic(m) && Modifier.IsFinal(m))
                    {
                        // This skips versions 1.0 to 1.3.
                        if ((((PdfSpec)f.Get(null)).id >= PdfSpec.PDF_1_4.id) ||
                            (((PdfSpec)f.Get(null)).id < PdfSpec.PDF_1_0.id)
                           )
                        {
                            listKW.Append("\'").Append(((PdfSpec)f.Get(null)).ToString()).Append("\', ");
                        }
                    }
                }
                catch (IllegalArgumentException e)
                {
                    ThrowableMethods.PrintStackTrace(e);
                }
                catch (IllegalAccessException e)
                {
                    ThrowableMethods.PrintStackTrace(e);
                }
            }
            return listKW.ToString();
        }

        public static readonly PdfSpec PDF_1_0 = new PdfSpec("1.0", 100);
        public static readonly PdfSpec PDF_1_1 = new PdfSpec("1.1", 110);
        public static readonly PdfSpec PDF_1_2 = new PdfSpec("1.2", 120);
        public static readonly PdfSpec PDF_1_3 = new PdfSpec("1.3", 130);
        public static readonly PdfSpec PDF_1_4 = new PdfSpec("1.4", 140);
        public static readonly PdfSpec PDF_1_5 = new PdfSpec("1.5", 150);
        public static readonly PdfSpec PDF_1_6 = new PdfSpec("1.6", 160);
        public static readonly PdfSpec PDF_1_7 = new PdfSpec("1.7", 170);
        public static readonly PdfSpec PDF_1_7_1 = new PdfSpec("1.7-pdfadobe1", 171);
        public static readonly PdfSpec PDF_1_7_2 = new PdfSpec("1.7-pdfadobe2", 172);
        public static readonly PdfSpec PDF_1_7_3 = new PdfSpec("1.7-pdfadobe3", 173);
        public static readonly PdfSpec PDF_1_7_4 = new PdfSpec("1.7-pdfadobe4", 174);
        public static readonly PdfSpec PDF_1_7_5 = new PdfSpec("1.7-pdfadobe5", 175);
        public static readonly PdfSpec PDF_1_7_6 = new PdfSpec("1.7-pdfadobe6", 176);
        public static readonly PdfSpec PDF_1_7_7 = new PdfSpec("1.7-pdfadobe7", 177);
        public static readonly PdfSpec PDF_1_7_8 = new PdfSpec("1.7-pdfadobe8", 178);
        public static readonly PdfSpec PDF_1_7_9 = new PdfSpec("1.7-pdfadobe9", 179);
        public static readonly PdfSpec PDF_1_7_10 = new PdfSpec("1.7-pdfadobe10", 180);
        public static readonly PdfSpec PDF_1_7_11 = new PdfSpec("1.7-pdfadobe11", 181);
        public static readonly PdfSpec PDF_2_0 = new PdfSpec("2.0", 200);
        public static readonly PdfSpec PDFA_1A = new PdfSpec("pdfa1a", 1);
        public static readonly PdfSpec PDFA_1B = new PdfSpec("pdfa1b", 2);
        public static readonly PdfSpec PDFA_2A = new PdfSpec("pdfa2a", 3);
        public static readonly PdfSpec PDFA_2B = new PdfSpec("pdfa2b", 4);
        public static readonly PdfSpec PDFA_2U = new PdfSpec("pdfa2u", 5);
        public static readonly PdfSpec PDFA_3A = new PdfSpec("pdfa3a", 6);
        public static readonly PdfSpec PDFA_3B = new PdfSpec("pdfa3b", 7);
        public static readonly PdfSpec PDFA_3U = new PdfSpec("pdfa3u", 8);
        public static readonly PdfSpec PDFA_4 = new PdfSpec("pdfa4", 9);
        public static readonly PdfSpec PDFA_4E = new PdfSpec("pdfa4e", 10);
        public static readonly PdfSpec PDFUA_1 = new PdfSpec("pdfua1", 21);
        public static readonly PdfSpec PDFUA_2 = new PdfSpec("pdfua2", 22);
        /// <summary>PDF format with level B conventions for PDF/A-3</summary>
        public static readonly PdfSpec ZUGFeRD = new PdfSpec("zugferd", 170, 128);
        /// <summary>PDF format with level A conventions for PDF/A-3</summary>
        public static readonly PdfSpec ZUGFeRD_a = new PdfSpec("zugferda", 170, 64);
        /// <summary>PDF format with level B conventions for PDF/A-3</summary>
        public static readonly PdfSpec FacturX = new PdfSpec("factur-x", 170, 128);
        /// <summary>PDF format with level A conventions for PDF/A-3</summary>
        public static readonly PdfSpec FacturX_a = new PdfSpec("factur-xa", 170, 64);

        /// <summary>Custom exception to denote a valid but inadequate in this context PDF version</summary>
        public class PdfSpecViolationException : global::System.IO.IOException
        {
            public PdfSpecViolationException(string string_) : base(string_)
            {
            }
        }

        /// <summary>Custom exception to denote a valid but incompatible PDF version</summary>
        public class PdfSpecUnsupportedException : global::System.IO.IOException
        {
            public PdfSpecUnsupportedException(string string_) : base(string_)
            {
            }
        }

        /// <summary>
        /// Bit flags for PDF/XX compliance level attached to the document; 1 &lt;&lt; id is this value (id &lt; 16 refer to A categories)
        /// </summary>
        public int xid = 0;
    }
}
