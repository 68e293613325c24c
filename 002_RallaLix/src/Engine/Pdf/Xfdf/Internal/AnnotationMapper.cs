/*
 * Converts annotations between PDF dictionary form and XfdfAnnotation objects in both directions,
 * using a two-way table of subtype and element names that the static constructor fills once.
 * Export starts at ToXfdf. It looks up the element name, copies the attributes shared by all
 * annotations, then copies those of the particular subtype, and recurses into a nested popup
 * dictionary. Import starts at ApplyToCOS, which mirrors those steps through WriteCommonAttributes
 * and WriteSubtypeAttributes on a target dictionary. The small helpers skip null values, so data
 * absent on one side leaves no entry on the other, and the parse helpers fall back to defaults
 * instead of throwing.
 */
namespace RallaLix.Engine.Pdf.Xfdf.Internal {
    /// <summary>
    /// Maps between XFDF annotation elements and PDF annotation dictionaries in both directions.
    /// </summary>
    /// <remarks>
    /// Forward direction (<see cref="ToXfdf(RallaLix.Engine.Pdf.Cos.COSDictionary, int)"/>) converts a PDF
    /// annotation dictionary into an <see cref="XfdfAnnotation"/> for serialization.  Reverse direction
    /// (<see cref="ApplyToCOS(XfdfAnnotation, RallaLix.Engine.Pdf.Cos.COSDictionary, RallaLix.Engine.Pdf.Cos.COSDocument)"/>)
    /// converts an <see cref="XfdfAnnotation"/> back into a PDF annotation dictionary for import.
    /// </remarks>
    public sealed class AnnotationMapper {
        // PDF subtype -> XFDF element name.
        private static readonly RallaLix.Java.Util.Map<string, string> subtypeToElement;

        // XFDF element name -> PDF subtype.
        private static readonly RallaLix.Java.Util.Map<string, string> elementToSubtype;

        /// <summary>
        /// Runs once before the class is first used and fills both tables with 19 pairs. ToXfdf,
        /// ApplyToCOS and IsSupportedSubtype all depend on these entries, so a subtype that is not
        /// registered here is neither exported nor imported.
        /// </summary>
        static AnnotationMapper() {
            // Register fills both maps together, so each element name leads back to the subtype it
            // was registered with.
            subtypeToElement = new RallaLix.Java.Util.HashMap<string, string>();
            elementToSubtype = new RallaLix.Java.Util.HashMap<string, string>();
            Register(baa.bgq.QO(), baa.bgq.KF());
            Register(baa.bgq.Qo(), baa.bgq.hr());
            Register(baa.bgq.QP(), baa.bgq.Qp());
            Register(baa.bgq.QQ(), baa.bgq.KO());
            Register(baa.bgq.Qq(), baa.bgq.je());
            Register(baa.bgq.QR(), baa.bgq.jT());
            Register(baa.bgq.Qr(), baa.bgq.jU());
            Register(baa.bgq.QS(), baa.bgq.Ko());
            Register(baa.bgq.Qs(), baa.bgq.QT());
            Register(baa.bgq.Qt(), baa.bgq.QU());
            Register(baa.bgq.Qu(), baa.bgq.QV());
            Register(baa.bgq.Qv(), baa.bgq.QW());
            Register(baa.bgq.Qw(), baa.bgq.QX());
            Register(baa.bgq.Qx(), baa.bgq.QY());
            Register(baa.bgq.Qy(), baa.bgq.QZ());
            Register(baa.bgq.pJ(), baa.bgq.ps());
            Register(baa.bgq.Qz(), baa.bgq.qA());
            Register(baa.bgq.qa(), baa.bgq.qB());
            Register(baa.bgq.qb(), baa.bgq.qC());
        }

        /// <summary>Registers a subtype ↔ element pair in both maps.</summary>
        private static void Register(string subtype, string element) {
            // Writing both directions in one call keeps the two tables inverse to each other for
            // each registered pair.
            subtypeToElement.Put(subtype, element);
            elementToSubtype.Put(element, subtype);
        }

        /// <summary>
        /// The private constructor means the class can only be used through its static members.
        /// </summary>
        private AnnotationMapper() {
        }

        /// <summary>Returns true when the given PDF subtype is supported by XFDF import/export.</summary>
        public static bool IsSupportedSubtype(string subtype) {
            // Reads the same table that ToXfdf uses, so a true result means ToXfdf will produce an
            // element for that subtype rather than null.
            return subtypeToElement.ContainsKey(subtype);
        }

        /// <summary>Converts a PDF annotation dictionary into an <see cref="XfdfAnnotation"/> for export.</summary>
        public static XfdfAnnotation ToXfdf(RallaLix.Engine.Pdf.Cos.COSDictionary annot, int pageIndex) {
            // The subtype name chooses both the element name and which branch of
            // CopySubtypeAttributes runs later.
            string subtype = annot.GetNameAsString(baa.bgq.pI());
            string element = subtypeToElement.Get(subtype);
            // An unregistered subtype yields null instead of an element. The popup step below
            // relies on this when it checks the result of the recursive call.
            if (element == null) {
                return null;
            }
            XfdfAnnotation result = new XfdfAnnotation(element);
            result.SetPage(pageIndex);
            // Common attributes are copied first, then the branch chosen by the subtype adds its
            // own.
            CopyCommonAttributes(annot, result);
            CopySubtypeAttributes(annot, result, subtype);
            // The nested dictionary is read under the same name that it must also carry as its
            // subtype. That name is registered in the static constructor, so the recursive call
            // finds an element for it. A dictionary with any other subtype under this key is
            // ignored.
            RallaLix.Engine.Pdf.Cos.COSDictionary popupDict = annot.GetDictionary(baa.bgq.pJ());
            if (popupDict != null && RallaLix.Java.Lang.JString.Equals(baa.bgq.pJ(), popupDict.GetNameAsString(baa.bgq.pI()))) {
                // Popup annotations are expressed as a nested popup element.
                XfdfAnnotation popup = ToXfdf(popupDict, pageIndex);
                if (popup != null) {
                    result.SetPopup(popup);
                }
            }
            return result;
        }

        /// <summary>Copies the common annotation attributes from the PDF dictionary to the XFDF element.</summary>
        private static void CopyCommonAttributes(RallaLix.Engine.Pdf.Cos.COSDictionary annot, XfdfAnnotation target) {
            // Only a four-number array is exported; any other length leaves the element without a
            // rect. On import, WriteCommonAttributes writes the rect back at whatever length
            // GetRect returns.
            float[] rect = ToFloats(annot.GetArray(baa.bgq.qc()));
            if (rect != null && rect.Length == 4) {
                target.SetRect(rect);
            }

            // Each of these lines copies a string stored under one key into a named attribute.
            // PutAttribute drops nulls, so a key missing from the dictionary produces no
            // attribute. The key read here is also read from the parent dictionary below, and
            // WriteCommonAttributes fills it from GetName.
            PutAttribute(target, baa.bgq.hM(), annot.GetString(baa.bgq.pj()));
            PutAttribute(target, baa.bgq.DA(), annot.GetString(baa.bgq.Dz()));
            PutAttribute(target, baa.bgq.qD(), annot.GetString(baa.bgq.qd()));
            PutAttribute(target, baa.bgq.qE(), annot.GetString(baa.bgq.Dv()));
            PutAttribute(target, baa.bgq.qe(), annot.GetString(baa.bgq.qF()));
            // ColorUtil turns the colour arrays into hex text; when ToHex returns null, the
            // attribute is skipped.
            PutAttribute(target, baa.bgq.qf(), ColorUtil.ToHex(annot.GetArray(baa.bgq.qG())));
            PutAttribute(target, baa.bgq.qg(), ColorUtil.ToHex(annot.GetArray(baa.bgq.qH())));

            // This value is exported only when its key exists, so an annotation without the key
            // gets no explicit default. The fallback of 1 matters only when the stored value
            // cannot be read as a float.
            if (annot.ContainsKey(baa.bgq.qh())) {
                PutAttribute(target, baa.bgq.Jy(), Format(annot.GetFloat(baa.bgq.qh(), 1f)));
            }
            // Unlike the value above, the flags are read with a default of 0 even when the key is
            // missing. Whatever FlagsUtil.ToFlagsString returns is passed on, subject only to the
            // null check in PutAttribute.
            PutAttribute(target, baa.bgq.qI(), FlagsUtil.ToFlagsString(annot.GetInt(baa.bgq.Ei(), 0)));

            // Border data comes either from an effect dictionary or from a border style
            // dictionary; CopyBorderAttributes decides which one wins.
            CopyBorderAttributes(annot, target);

            string contents = annot.GetString(baa.bgq.pa());
            if (contents != null) {
                target.SetContents(contents);
            }

            // Rich text is stored with its leading prefix removed by StripRichTextPrefix.
            // WriteCommonAttributes writes it back without restoring that prefix.
            string richText = annot.GetString(baa.bgq.qi());
            if (richText != null) {
                target.SetContentsRichText(StripRichTextPrefix(richText));
            }

            RallaLix.Engine.Pdf.Cos.COSBase parent = annot.GetDictionaryObject(baa.bgq.pm());
            if (parent is RallaLix.Engine.Pdf.Cos.COSDictionary) {
                string parentName = ((RallaLix.Engine.Pdf.Cos.COSDictionary)parent).GetString(baa.bgq.pj());
                if (parentName != null) {
                    PutAttribute(target, baa.bgq.po(), parentName);
                }
            }
            // Only two reply-type names are recognised, and each becomes its own value under one
            // attribute name; any other or missing value adds nothing. WriteCommonAttributes maps
            // the two values back, comparing them without regard to case.
            string replyType = annot.GetNameAsString(baa.bgq.qJ());
            if (RallaLix.Java.Lang.JString.Equals(baa.bgq.qj(), replyType)) {
                PutAttribute(target, baa.bgq.qK(), baa.bgq.qk());
            } else if (RallaLix.Java.Lang.JString.Equals(baa.bgq.qL(), replyType)) {
                PutAttribute(target, baa.bgq.qK(), baa.bgq.ql());
            }
            // The boolean is exported as one of two fixed texts, and only when its key is present.
            // On import, any text other than the first one (compared ignoring case) becomes false.
            if (annot.ContainsKey(baa.bgq.qM())) {
                PutAttribute(target, baa.bgq.qm(), annot.GetBoolean(baa.bgq.qM(), false) ? baa.bgq.qn() : baa.bgq.qN());
            }
            // The name is copied as it is; when the key is absent it is null, and no attribute is
            // added.
            PutAttribute(target, baa.bgq.qO(), annot.GetNameAsString(baa.bgq.qo()));
        }

        /// <summary>Copies the border style, width and border effect attributes from the PDF dictionary.</summary>
        private static void CopyBorderAttributes(RallaLix.Engine.Pdf.Cos.COSDictionary annot, XfdfAnnotation target) {
            // When the effect dictionary carries the matching style name, the effect wins. Style
            // and intensity come from the effect, and width comes from the border style
            // dictionary. Because of the early return, the border style's own style name is never
            // exported in this case.
            RallaLix.Engine.Pdf.Cos.COSDictionary effect = annot.GetDictionary(baa.bgq.qP());
            if (effect != null && RallaLix.Java.Lang.JString.Equals(baa.bgq.qG(), effect.GetNameAsString(baa.bgq.qp()))) {
                PutAttribute(target, baa.bgq.hR(), baa.bgq.qQ());
                if (effect.ContainsKey(baa.bgq.qq())) {
                    // Intensity is exported only when its key exists; 0 is used only when the
                    // stored value cannot be read.
                    PutAttribute(target, baa.bgq.qR(), Format(effect.GetFloat(baa.bgq.qq(), 0f)));
                }
                // GetBorderWidth gives 1 when there is no border style dictionary, so the effect
                // path still exports a width.
                PutAttribute(target, baa.bgq.jX(), Format(GetBorderWidth(annot)));
                return;
            }
            // Without a matching effect, both width and style come from the border style
            // dictionary. Width defaults to 1, and a style name that BorderStyleToXfdf does not
            // recognise yields null and therefore no style attribute.
            RallaLix.Engine.Pdf.Cos.COSDictionary borderStyle = annot.GetDictionary(baa.bgq.qr());
            if (borderStyle != null) {
                PutAttribute(target, baa.bgq.jX(), Format(borderStyle.GetFloat(baa.bgq.qS(), 1f)));
                PutAttribute(target, baa.bgq.hR(), BorderStyleToXfdf(borderStyle.GetNameAsString(baa.bgq.qp())));
            }
        }

        /// <summary>Reads the border width from the annotation's border style dictionary, defaulting to 1.</summary>
        private static float GetBorderWidth(RallaLix.Engine.Pdf.Cos.COSDictionary annot) {
            RallaLix.Engine.Pdf.Cos.COSDictionary borderStyle = annot.GetDictionary(baa.bgq.qr());
            if (borderStyle == null) {
                return 1f;
            }
            return borderStyle.GetFloat(baa.bgq.qS(), 1f);
        }

        /// <summary>Maps a PDF border style name to its XFDF equivalent; returns null for unrecognized values.</summary>
        private static string BorderStyleToXfdf(string style) {
            if (style == null) {
                return null;
            }
            // C# string equality is case-sensitive and compares against five PDF names, each
            // mapped to one XFDF name. BorderStyleToPdf holds the inverse of the same five pairs.
            if (style == baa.bgq.qp()) {
                return baa.bgq.qU();
            }
            if (style == baa.bgq.qs()) {
                return baa.bgq.qu();
            }
            if (style == baa.bgq.qT()) {
                return baa.bgq.jg();
            }
            if (style == baa.bgq.qq()) {
                return baa.bgq.qV();
            }
            if (style == baa.bgq.qt()) {
                return baa.bgq.QU();
            }
            return null;
        }

        /// <summary>Maps an XFDF border style name back to its PDF equivalent; returns null for unrecognized values.</summary>
        private static string BorderStyleToPdf(string style) {
            if (style == null) {
                return null;
            }
            // Lower-casing with the root locale lets import accept any letter case. The lowered
            // text is then compared with the five names that BorderStyleToXfdf produces.
            string lower = RallaLix.Java.Lang.JString.ToLowerCase(style, RallaLix.Java.Util.Locale.ROOT);
            if (lower == baa.bgq.qU()) {
                return baa.bgq.qp();
            }
            if (lower == baa.bgq.qu()) {
                return baa.bgq.qs();
            }
            if (lower == baa.bgq.jg()) {
                return baa.bgq.qT();
            }
            if (lower == baa.bgq.qV()) {
                return baa.bgq.qq();
            }
            if (lower == baa.bgq.QU()) {
                return baa.bgq.qt();
            }
            return null;
        }

        /// <summary>Copies subtype-specific attributes (line endings, vertices, ink/quad points, ...) from the PDF dictionary.</summary>
        private static void CopySubtypeAttributes(RallaLix.Engine.Pdf.Cos.COSDictionary annot, XfdfAnnotation target, string subtype) {
            // A null subtype returns before any comparison. The branches are tried in order and at
            // most one runs. Registered subtypes with no branch here, such as the first one
            // registered, carry only the common attributes.
            if (subtype == null) {
                return;
            }
            if (subtype == baa.bgq.QP()) {
                // A missing alignment number defaults to 0, which QuaddingName turns into its
                // default name, so this attribute is written even when the key is absent.
                PutAttribute(target, baa.bgq.qv(), QuaddingName(annot.GetInt(baa.bgq.qW(), 0)));
                // The integer is written as decimal text even when its key is absent, in which
                // case it becomes "0".
                PutAttribute(target, baa.bgq.qw(), RallaLix.Java.Lang.JString.ValueOf(annot.GetInt(baa.bgq.qX(), 0)));
                // Both lists go through FormatList, which returns null for a missing array, so an
                // absent array adds no attribute.
                PutAttribute(target, baa.bgq.qx(), FormatList(ToFloats(annot.GetArray(baa.bgq.qY()))));
                PutAttribute(target, baa.bgq.qy(), FormatList(ToFloats(annot.GetArray(baa.bgq.qZ()))));
                // The same name serves as both the dictionary key and the attribute name, here and
                // in several branches below. Import writes it back as a PDF name through PutName.
                PutAttribute(target, baa.bgq.qz(), annot.GetNameAsString(baa.bgq.qz()));
                string appearance = annot.GetString(baa.bgq.RA());
                if (appearance != null) {
                    target.SetDefaultAppearance(appearance);
                }
            } else if (subtype == baa.bgq.QQ()) {
                // A four-number array is split into two pairs, each joined with the same separator
                // that FormatList uses. For example, [10, 20, 30, 40] gives one attribute holding
                // 10 and 20 and another holding 30 and 40. Any other length exports neither.
                // Import parses each pair with an expected count of 2.
                float[] coords = ToFloats(annot.GetArray(baa.bgq.Ra()));
                if (coords != null && coords.Length == 4) {
                    PutAttribute(target, baa.bgq.Ku(), XfdfAnnotation.FormatFloatList(new float[]{
                        coords[0],
                        coords[1]
                    }, baa.bgq.Cn()));
                    PutAttribute(target, baa.bgq.KU(), XfdfAnnotation.FormatFloatList(new float[]{
                        coords[2],
                        coords[3]
                    }, baa.bgq.Cn()));
                }
                RallaLix.Engine.Pdf.Cos.COSArray endings = annot.GetArray(baa.bgq.RB());
                // The ending names are exported only from a two-entry array. An entry for which
                // GetName returns null is skipped, while the other entry is still written.
                if (endings != null && endings.Size() == 2) {
                    PutAttribute(target, baa.bgq.hp(), endings.GetName(0) != null ? endings.GetName(0).GetName() : null);
                    PutAttribute(target, baa.bgq.Rb(), endings.GetName(1) != null ? endings.GetName(1).GetName() : null);
                }
                PutAttribute(target, baa.bgq.qz(), annot.GetNameAsString(baa.bgq.qz()));
                // The flag is exported only when its key is present, using the same two fixed
                // texts as the boolean in CopyCommonAttributes.
                if (annot.ContainsKey(baa.bgq.RC())) {
                    PutAttribute(target, baa.bgq.Rc(), annot.GetBoolean(baa.bgq.RC(), false) ? baa.bgq.qn() : baa.bgq.qN());
                }
            } else if (subtype == baa.bgq.Qq() || subtype == baa.bgq.QR()) {
                // Beyond the common attributes, these two subtypes carry only the list under the
                // same key as the fringe list in the first branch.
                PutAttribute(target, baa.bgq.qy(), FormatList(ToFloats(annot.GetArray(baa.bgq.qZ()))));
            } else if (subtype == baa.bgq.Qr() || subtype == baa.bgq.QS()) {
                // Vertices are kept as a flat float array; when the array is missing, null is
                // passed to SetVertices.
                target.SetVertices(ToFloats(annot.GetArray(baa.bgq.RD())));
                PutAttribute(target, baa.bgq.qz(), annot.GetNameAsString(baa.bgq.qz()));
            } else if (subtype == baa.bgq.Qo() || subtype == baa.bgq.Qs() || subtype == baa.bgq.Qt()
                    || subtype == baa.bgq.Qu() || subtype == baa.bgq.Qv()) {
                // When the array is missing, null is passed to SetQuadPoints. Only the first of
                // these five subtypes also goes through CopyAdditionalAttributes.
                target.SetQuadPoints(ToFloats(annot.GetArray(baa.bgq.Rd())));
                if (RallaLix.Java.Lang.JString.Equals(baa.bgq.Qo(), subtype)) {
                    CopyAdditionalAttributes(annot, target);
                }
            } else if (subtype == baa.bgq.Qy()) {
                // Each stroke becomes its own float array; ToFloatArrays follows references and
                // skips items that are not arrays.
                target.SetInkList(ToFloatArrays(annot.GetArray(baa.bgq.RE())));
            } else if (subtype == baa.bgq.qb()) {
                // This branch combines quad points, a string, a flag written only when present,
                // and the default appearance string.
                target.SetQuadPoints(ToFloats(annot.GetArray(baa.bgq.Rd())));
                PutAttribute(target, baa.bgq.Re(), annot.GetString(baa.bgq.RF()));
                if (annot.ContainsKey(baa.bgq.Rf())) {
                    PutAttribute(target, baa.bgq.RG(), annot.GetBoolean(baa.bgq.Rf(), false) ? baa.bgq.qn() : baa.bgq.qN());
                }
                string appearance = annot.GetString(baa.bgq.RA());
                if (appearance != null) {
                    target.SetDefaultAppearance(appearance);
                }
            } else if (subtype == baa.bgq.Qz()) {
                // For this subtype, the attributes come from its file specification dictionary
                // rather than from the annotation itself.
                CopyFileSpecification(annot, target);
            }
        }

        /// <summary>Hook for further subtype attributes; currently copies nothing.</summary>
        private static void CopyAdditionalAttributes(RallaLix.Engine.Pdf.Cos.COSDictionary annot, XfdfAnnotation target) {
        }

        /// <summary>Copies the file specification and embedded file details from the PDF dictionary, if present.</summary>
        private static void CopyFileSpecification(RallaLix.Engine.Pdf.Cos.COSDictionary annot, XfdfAnnotation target) {
            // Without a file specification dictionary nothing more is exported for this subtype.
            RallaLix.Engine.Pdf.Cos.COSDictionary fileSpec = annot.GetDictionary(baa.bgq.Rg());
            if (fileSpec == null) {
                return;
            }
            // The file name comes from the first key, falling back to the second.
            // WriteFileSpecification writes the same name under both keys, so either lookup finds
            // it after a round trip.
            string fileName = fileSpec.GetString(baa.bgq.RH());
            if (fileName == null) {
                fileName = fileSpec.GetString(baa.bgq.Ei());
            }
            PutAttribute(target, baa.bgq.Rh(), fileName);
            RallaLix.Engine.Pdf.Cos.COSDictionary embedded = fileSpec.GetDictionary(baa.bgq.RI());
            // The embedded stream is reached only through a nested dictionary. If either level is
            // missing, only the file name is exported.
            RallaLix.Engine.Pdf.Cos.COSStream stream = embedded != null ? embedded.GetStream(baa.bgq.Ei()) : null;
            if (stream != null) {
                string streamSubtype = stream.GetNameAsString(baa.bgq.pI());
                // The stream's own subtype name is preferred; without one, the file name is used
                // for this attribute.
                PutAttribute(target, baa.bgq.Ri(), streamSubtype != null ? streamSubtype : fileName);
                RallaLix.Engine.Pdf.Cos.COSDictionary parameters = stream.GetDictionary(baa.bgq.RJ());
                if (parameters != null) {
                    PutAttribute(target, baa.bgq.Rj(), parameters.GetString(baa.bgq.Dv()));
                    PutAttribute(target, baa.bgq.RK(), parameters.GetString(baa.bgq.DW()));
                    // The integer is exported only when its key is present, as decimal text.
                    if (parameters.ContainsKey(baa.bgq.Rk())) {
                        PutAttribute(target, baa.bgq.RL(), RallaLix.Java.Lang.JString.ValueOf(parameters.GetInt(baa.bgq.Rk(), 0)));
                    }
                }
            }
        }

        /// <summary>Writes an <see cref="XfdfAnnotation"/> back onto a (typically freshly created) PDF annotation dictionary.</summary>
        public static void ApplyToCOS(XfdfAnnotation x, RallaLix.Engine.Pdf.Cos.COSDictionary target, RallaLix.Engine.Pdf.Cos.COSDocument targetDoc) {
            // The element type of x selects the subtype. An unregistered element returns here and
            // leaves target unchanged.
            string subtype = elementToSubtype.Get(x.GetType());
            if (subtype == null) {
                return;
            }
            // The type and subtype names are set before the attribute writers run, so these two
            // entries exist even when the element carries no other data.
            target.SetName(baa.bgq.Rl(), baa.bgq.RM());
            target.SetName(baa.bgq.pI(), subtype);
            WriteCommonAttributes(x, target);
            WriteSubtypeAttributes(x, target, subtype);
        }

        /// <summary>Writes the common annotation attributes from an <see cref="XfdfAnnotation"/> back onto the PDF dictionary.</summary>
        private static void WriteCommonAttributes(XfdfAnnotation source, RallaLix.Engine.Pdf.Cos.COSDictionary annot) {
            // Unlike export, the rect is written back at any length.
            float[] rect = source.GetRect();
            if (rect != null) {
                annot.SetItem(baa.bgq.qc(), ToCosArray(rect));
            }
            // GetName is written under the key that CopyCommonAttributes reads it from; PutString
            // skips nulls.
            PutString(annot, baa.bgq.pj(), source.GetName());
            PutString(annot, baa.bgq.Dz(), source.GetAttribute(baa.bgq.DA()));
            PutString(annot, baa.bgq.qd(), source.GetAttribute(baa.bgq.qD()));
            PutString(annot, baa.bgq.Dv(), source.GetAttribute(baa.bgq.qE()));
            PutString(annot, baa.bgq.qF(), source.GetAttribute(baa.bgq.qe()));
            // When ToColorArray returns null, no entry is set, and any colour already on target
            // stays.
            RallaLix.Engine.Pdf.Cos.COSArray color = ColorUtil.ToColorArray(source.GetAttribute(baa.bgq.qf()));
            if (color != null) {
                annot.SetItem(baa.bgq.qG(), color);
            }
            RallaLix.Engine.Pdf.Cos.COSArray interiorColor = ColorUtil.ToColorArray(source.GetAttribute(baa.bgq.qg()));
            if (interiorColor != null) {
                annot.SetItem(baa.bgq.qH(), interiorColor);
            }
            // Unreadable text falls back to 1. For example, "0.5" becomes 0.5f and "abc" becomes
            // 1f.
            string opacity = source.GetAttribute(baa.bgq.Jy());
            if (opacity != null) {
                annot.SetFloat(baa.bgq.qh(), ParseFloat(opacity, 1f));
            }
            // FlagsUtil.ParseFlags parses the flags text, and the result is stored as an integer.
            string flags = source.GetAttribute(baa.bgq.qI());
            if (flags != null) {
                annot.SetInt(baa.bgq.Ei(), FlagsUtil.ParseFlags(flags));
            }

            WriteBorderAttributes(source, annot);

            if (source.GetContents() != null) {
                annot.SetString(baa.bgq.pa(), source.GetContents());
            }
            if (source.GetContentsRichText() != null) {
                annot.SetString(baa.bgq.qi(), source.GetContentsRichText());
            }
            // EqualsIgnoreCase matches the two exported reply-type values in any letter case;
            // other values leave the entry unset.
            string replyType = source.GetAttribute(baa.bgq.qK());
            if (RallaLix.Java.Lang.JString.EqualsIgnoreCase(baa.bgq.qk(), replyType)) {
                annot.SetName(baa.bgq.qJ(), baa.bgq.qj());
            } else if (RallaLix.Java.Lang.JString.EqualsIgnoreCase(baa.bgq.ql(), replyType)) {
                annot.SetName(baa.bgq.qJ(), baa.bgq.qL());
            }
            // When the attribute is present, any text other than the fixed "true" text, compared
            // ignoring case, is stored as false.
            string open = source.GetAttribute(baa.bgq.qm());
            if (open != null) {
                annot.SetBoolean(baa.bgq.qM(), RallaLix.Java.Lang.JString.EqualsIgnoreCase(baa.bgq.qn(), open));
            }
            string intent = source.GetAttribute(baa.bgq.qO());
            if (intent != null) {
                annot.SetName(baa.bgq.qo(), intent);
            }
        }

        /// <summary>Writes the border style, width and border effect attributes from an <see cref="XfdfAnnotation"/> back onto the PDF dictionary.</summary>
        private static void WriteBorderAttributes(XfdfAnnotation source, RallaLix.Engine.Pdf.Cos.COSDictionary annot) {
            // Style and width are read as a pair; when both are missing, no border entries are
            // written at all.
            string style = source.GetAttribute(baa.bgq.hR());
            string width = source.GetAttribute(baa.bgq.jX());
            if (style == null && width == null) {
                return;
            }
            // The effect dictionary is created for only one style value, matched ignoring case.
            // Its style name is the same one that CopyBorderAttributes checks, so export
            // recognises it again.
            if (RallaLix.Java.Lang.JString.EqualsIgnoreCase(baa.bgq.qQ(), style)) {
                RallaLix.Engine.Pdf.Cos.COSDictionary effect = new RallaLix.Engine.Pdf.Cos.COSDictionary();
                effect.SetName(baa.bgq.qp(), baa.bgq.qG());
                string intensity = source.GetAttribute(baa.bgq.qR());
                if (intensity != null) {
                    // Unreadable intensity text falls back to 0.
                    effect.SetFloat(baa.bgq.qq(), ParseFloat(intensity, 0f));
                }
                annot.SetItem(baa.bgq.qP(), effect);
            }
            // Once either attribute is present, a new typed border style dictionary is written,
            // even for the effect style. Width is parsed with a fallback of 1, and a style that
            // BorderStyleToPdf does not know leaves the style entry out.
            RallaLix.Engine.Pdf.Cos.COSDictionary borderStyle = new RallaLix.Engine.Pdf.Cos.COSDictionary();
            borderStyle.SetName(baa.bgq.Rl(), baa.bgq.Rm());
            if (width != null) {
                borderStyle.SetFloat(baa.bgq.qS(), ParseFloat(width, 1f));
            }
            string pdfStyle = BorderStyleToPdf(style);
            if (pdfStyle != null) {
                borderStyle.SetName(baa.bgq.qp(), pdfStyle);
            }
            annot.SetItem(baa.bgq.qr(), borderStyle);
        }

        /// <summary>Writes the subtype-specific attributes (line endings, vertices, ink/quad points, ...) from an <see cref="XfdfAnnotation"/> back onto the PDF dictionary.</summary>
        private static void WriteSubtypeAttributes(XfdfAnnotation source, RallaLix.Engine.Pdf.Cos.COSDictionary annot, string subtype) {
            if (subtype == null) {
                return;
            }
            if (subtype == baa.bgq.QP()) {
                // The alignment name is parsed ignoring case; an unknown name becomes 0.
                string quadding = source.GetAttribute(baa.bgq.qv());
                if (quadding != null) {
                    annot.SetInt(baa.bgq.qW(), ParseQuadding(quadding));
                }
                string rotation = source.GetAttribute(baa.bgq.qw());
                if (rotation != null) {
                    // Unreadable rotation text becomes 0.
                    annot.SetInt(baa.bgq.qX(), ParseInt(rotation, 0));
                }
                // The callout list is parsed with -1 as the expected count and the fringe list
                // with 4. Whenever ParseFloatList returns null, the entry stays unset.
                float[] callout = XfdfAnnotation.ParseFloatList(source.GetAttribute(baa.bgq.qx()), -1);
                if (callout != null) {
                    annot.SetItem(baa.bgq.qY(), ToCosArray(callout));
                }
                float[] fringe = XfdfAnnotation.ParseFloatList(source.GetAttribute(baa.bgq.qy()), 4);
                if (fringe != null) {
                    annot.SetItem(baa.bgq.qZ(), ToCosArray(fringe));
                }
                PutName(annot, baa.bgq.qz(), source.GetAttribute(baa.bgq.qz()));
                if (source.GetDefaultAppearance() != null) {
                    annot.SetString(baa.bgq.RA(), source.GetDefaultAppearance());
                }
            } else if (subtype == baa.bgq.QQ()) {
                // Both pairs must parse; if either is null, no coordinate array is written.
                float[] start = XfdfAnnotation.ParseFloatList(source.GetAttribute(baa.bgq.Ku()), 2);
                float[] end = XfdfAnnotation.ParseFloatList(source.GetAttribute(baa.bgq.KU()), 2);
                if (start != null && end != null) {
                    annot.SetItem(baa.bgq.Ra(), ToCosArray(new float[]{
                        start[0],
                        start[1],
                        end[0],
                        end[1]
                    }));
                }
                string head = source.GetAttribute(baa.bgq.hp());
                string tail = source.GetAttribute(baa.bgq.Rb());
                // The endings array is written when at least one end is given. A missing side is
                // filled with the default name RN(), so the array always has the two entries that
                // export checks for.
                if (head != null || tail != null) {
                    RallaLix.Engine.Pdf.Cos.COSArray endings = new RallaLix.Engine.Pdf.Cos.COSArray();
                    endings.Add(RallaLix.Engine.Pdf.Cos.COSName.GetPDFName(head != null ? head : baa.bgq.RN()));
                    endings.Add(RallaLix.Engine.Pdf.Cos.COSName.GetPDFName(tail != null ? tail : baa.bgq.RN()));
                    annot.SetItem(baa.bgq.RB(), endings);
                }
                PutName(annot, baa.bgq.qz(), source.GetAttribute(baa.bgq.qz()));
                string caption = source.GetAttribute(baa.bgq.Rc());
                if (caption != null) {
                    annot.SetBoolean(baa.bgq.RC(), RallaLix.Java.Lang.JString.EqualsIgnoreCase(baa.bgq.qn(), caption));
                }
            } else if (subtype == baa.bgq.Qq() || subtype == baa.bgq.QR()) {
                // Same fringe handling as the first branch, with an expected count of 4.
                float[] fringe = XfdfAnnotation.ParseFloatList(source.GetAttribute(baa.bgq.qy()), 4);
                if (fringe != null) {
                    annot.SetItem(baa.bgq.qZ(), ToCosArray(fringe));
                }
            } else if (subtype == baa.bgq.Qr() || subtype == baa.bgq.QS()) {
                // Vertices are written as a flat float array only when the element has them.
                if (source.GetVertices() != null) {
                    annot.SetItem(baa.bgq.RD(), ToCosArray(source.GetVertices()));
                }
                PutName(annot, baa.bgq.qz(), source.GetAttribute(baa.bgq.qz()));
            } else if (subtype == baa.bgq.Qo() || subtype == baa.bgq.Qs() || subtype == baa.bgq.Qt()
                    || subtype == baa.bgq.Qu() || subtype == baa.bgq.Qv()) {
                // Quad points are written only when present, as one flat array.
                if (source.GetQuadPoints() != null) {
                    annot.SetItem(baa.bgq.Rd(), ToCosArray(source.GetQuadPoints()));
                }
            } else if (subtype == baa.bgq.Qy()) {
                // Each stroke becomes a nested COS array, in order, mirroring the nesting that
                // ToFloatArrays reads.
                if (source.GetInkList() != null) {
                    RallaLix.Engine.Pdf.Cos.COSArray strokes = new RallaLix.Engine.Pdf.Cos.COSArray();
                    foreach (float[] stroke in source.GetInkList()) {
                        strokes.Add(ToCosArray(stroke));
                    }
                    annot.SetItem(baa.bgq.RE(), strokes);
                }
            } else if (subtype == baa.bgq.qb()) {
                if (source.GetQuadPoints() != null) {
                    annot.SetItem(baa.bgq.Rd(), ToCosArray(source.GetQuadPoints()));
                }
                // The string and flag mirror the ones exported in CopySubtypeAttributes. The flag
                // is set only when the attribute exists.
                PutString(annot, baa.bgq.RF(), source.GetAttribute(baa.bgq.Re()));
                string repeat = source.GetAttribute(baa.bgq.RG());
                if (repeat != null) {
                    annot.SetBoolean(baa.bgq.Rf(), RallaLix.Java.Lang.JString.EqualsIgnoreCase(baa.bgq.qn(), repeat));
                }
                if (source.GetDefaultAppearance() != null) {
                    annot.SetString(baa.bgq.RA(), source.GetDefaultAppearance());
                }
            } else if (subtype == baa.bgq.Qz()) {
                // Only the file name is written for this subtype; see WriteFileSpecification.
                WriteFileSpecification(source, annot);
            }
        }

        /// <summary>Writes the file specification attributes from an <see cref="XfdfAnnotation"/> back onto the PDF dictionary.</summary>
        private static void WriteFileSpecification(XfdfAnnotation source, RallaLix.Engine.Pdf.Cos.COSDictionary annot) {
            // Without a file name nothing is written. Embedded stream details exported by
            // CopyFileSpecification are not recreated on import.
            string fileName = source.GetAttribute(baa.bgq.Rh());
            if (fileName == null) {
                return;
            }
            RallaLix.Engine.Pdf.Cos.COSDictionary fileSpec = new RallaLix.Engine.Pdf.Cos.COSDictionary();
            // The new dictionary is typed, and the name is stored under both keys that
            // CopyFileSpecification reads from.
            fileSpec.SetName(baa.bgq.Rl(), baa.bgq.Rn());
            fileSpec.SetString(baa.bgq.Ei(), fileName);
            fileSpec.SetString(baa.bgq.RH(), fileName);
            annot.SetItem(baa.bgq.Rg(), fileSpec);
        }

        /// <summary>Removes a recognised leading prefix from a rich text value, returning the original string when it is absent.</summary>
        private static string StripRichTextPrefix(string value) {
            // Trimming first means leading whitespace does not block the prefix match. The result
            // starts two characters after the position where the marker begins and is trimmed
            // again; for a marker at index 10, the substring starts at 12. When the prefix or the
            // marker is missing, the original value, whitespace included, is returned.
            string trimmed = RallaLix.Java.Lang.JString.Trim(value);
            if (!RallaLix.Java.Lang.JString.StartsWith(trimmed, baa.bgq.RO())) {
                return value;
            }
            int index = RallaLix.Java.Lang.JString.IndexOf(trimmed, baa.bgq.Ro());
            if (index >= 0) {
                return RallaLix.Java.Lang.JString.Trim(RallaLix.Java.Lang.JString.Substring(trimmed, index + 2));
            }
            return value;
        }

        /// <summary>Sets an XML attribute on the element when the value is not null.</summary>
        private static void PutAttribute(XfdfAnnotation target, string name, string value) {
            // Skipping nulls lets callers pass lookups directly, so a missing source value leaves
            // no attribute.
            if (value != null) {
                target.SetAttribute(name, value);
            }
        }

        /// <summary>Sets a string on the PDF dictionary when the value is not null.</summary>
        private static void PutString(RallaLix.Engine.Pdf.Cos.COSDictionary annot, string key, string value) {
            // Null values are skipped, so a missing attribute leaves the key unset rather than
            // writing an empty string.
            if (value != null) {
                annot.SetString(key, value);
            }
        }

        /// <summary>Sets a name on the PDF dictionary when the value is not null.</summary>
        private static void PutName(RallaLix.Engine.Pdf.Cos.COSDictionary annot, string key, string value) {
            // Same null rule as PutString, but the value is stored as a PDF name.
            if (value != null) {
                annot.SetName(key, value);
            }
        }

        /// <summary>Converts a PDF array into a float[]; returns null for a null array.</summary>
        private static float[] ToFloats(RallaLix.Engine.Pdf.Cos.COSArray array) {
            // A null array stays null, so callers such as FormatList and SetVertices receive null
            // for a missing entry.
            if (array == null) {
                return null;
            }
            return array.ToFloatArray();
        }

        /// <summary>Converts a PDF array of float arrays (e.g. ink strokes) into a list of float[].</summary>
        private static RallaLix.Java.Util.List<float[]> ToFloatArrays(RallaLix.Engine.Pdf.Cos.COSArray array) {
            if (array == null) {
                return null;
            }
            // Each entry is resolved before the type test, so references to arrays are followed.
            // Entries that do not resolve to arrays are skipped, so the list can be shorter than
            // the source. An empty source gives an empty list, not null.
            RallaLix.Java.Util.List<float[]> result = new RallaLix.Java.Util.ArrayList<float[]>();
            foreach (RallaLix.Engine.Pdf.Cos.COSBase item in array) {
                RallaLix.Engine.Pdf.Cos.COSBase resolved = item.Resolve();
                if (resolved is RallaLix.Engine.Pdf.Cos.COSArray) {
                    result.Add(((RallaLix.Engine.Pdf.Cos.COSArray)resolved).ToFloatArray());
                }
            }
            return result;
        }

        /// <summary>Converts a float[] into a PDF array of floats.</summary>
        private static RallaLix.Engine.Pdf.Cos.COSArray ToCosArray(float[] values) {
            // Values are added in order as COSFloat entries; every caller checks for null before
            // calling.
            RallaLix.Engine.Pdf.Cos.COSArray result = new RallaLix.Engine.Pdf.Cos.COSArray();
            foreach (float value in values)
            {
                result.Add(new RallaLix.Engine.Pdf.Cos.COSFloat(value));
            }
            return result;
        }

        /// <summary>Formats a float array as an XFDF list.</summary>
        private static string FormatList(float[] values) {
            // Null stays null. Otherwise the values are joined with the same separator that the
            // line coordinates use.
            if (values == null) {
                return null;
            }
            return XfdfAnnotation.FormatFloatList(values, baa.bgq.Cn());
        }

        /// <summary>
        /// Delegates to XfdfAnnotation.FormatFloat so that single values and lists share the same
        /// number text.
        /// </summary>
        private static string Format(float value) {
            return XfdfAnnotation.FormatFloat(value);
        }

        /// <summary>Parses a float, returning the fallback on any parse failure (including null).</summary>
        private static float ParseFloat(string text, float fallback) {
            // Trim runs inside the try block, so null text raises a NullReferenceException that is
            // caught. For example, " 2.5 " gives 2.5f, while "x" or null gives the fallback.
            try {
                return RallaLix.Java.Lang.JFloat.ParseFloat(RallaLix.Java.Lang.JString.Trim(text));
            } catch (RallaLix.Java.Lang.NumberFormatException) {
                return fallback;
            } catch (System.NullReferenceException) {
                return fallback;
            }
        }

        /// <summary>Parses an int, returning the fallback on any parse failure (including null).</summary>
        private static int ParseInt(string text, int fallback) {
            // Works like ParseFloat: "90" gives 90, while "1.5" fails with NumberFormatException
            // and gives the fallback.
            try {
                return RallaLix.Java.Lang.JInteger.ParseInt(RallaLix.Java.Lang.JString.Trim(text));
            } catch (RallaLix.Java.Lang.NumberFormatException) {
                return fallback;
            } catch (System.NullReferenceException) {
                return fallback;
            }
        }

        /// <summary>Maps a numeric text alignment (1, 2, anything else) to its XFDF name.</summary>
        private static string QuaddingName(int quadding) {
            // 0 and every number other than 1 or 2 share the default name. For example, 5 exports
            // as that name and imports back as 0 through ParseQuadding.
            switch (quadding) {
                case 1:
                    return baa.bgq.RP();
                case 2:
                    return baa.bgq.Lg();
                default:
                    return baa.bgq.mb();
            }
        }

        /// <summary>Maps an XFDF text alignment name back to its number (1, 2, otherwise 0).</summary>
        private static int ParseQuadding(string name) {
            // The match ignores case; any name matching neither of the two returns 0.
            if (RallaLix.Java.Lang.JString.EqualsIgnoreCase(baa.bgq.RP(), name)) {
                return 1;
            }
            if (RallaLix.Java.Lang.JString.EqualsIgnoreCase(baa.bgq.Lg(), name)) {
                return 2;
            }
            return 0;
        }
    }
}
