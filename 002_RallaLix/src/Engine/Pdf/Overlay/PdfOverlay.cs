/*
 * Stamps selected pages of a source PDF onto selected pages of a destination PDF, either as an
 * overlay or an underlay, and carries across the source pages' link annotations. Apply pairs each
 * chosen destination page with a source page, cycling through the chosen source pages. Each source
 * page is turned once into a Form XObject that is imported into the destination, and later
 * pairings reuse it. StampForm then registers that form in the destination page's resources and
 * adds a small content stream that draws it. All new objects pass through one COSObjectImporter
 * per call, so imported indirect objects are shared for the whole call.
 */
using System;
using RallaLix.Engine.Pdf.Cos;
using RallaLix.Engine.Pdf.Cos.Util;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Pdf.Overlay {

    public sealed class PdfOverlay {

        /// <summary>
        /// Encodes the generated drawing operators to bytes. The operators are plain ASCII, so each
        /// character becomes one byte.
        /// </summary>
        private static readonly RallaLix.Java.Nio.Charset.Charset PdfGsOcgCharset =
            RallaLix.Java.Nio.Charset.Charset.ForName("ISO-8859-1");

        /// <summary>
        /// Only static members are used, so no instance is ever created.
        /// </summary>
        private PdfOverlay() { }

        public static void Apply(COSDocument destDoc,
                                 COSDocument srcDoc,
                                 bool[] destScope,
                                 bool[] srcScope,
                                 int opacity,
                                 bool underlay) {
            // A source scope with no selected pages leaves the destination untouched, which also
            // keeps the modulo below from dividing by zero.
            int[] srcIndices = SelectedPageIndices(srcScope);
            if (srcIndices.Length == 0) {
                return;
            }

            COSDictionary destCatalog = destDoc.GetCatalog();
            COSDictionary srcCatalog = srcDoc.GetCatalog();
            if (destCatalog == null) {
                throw new PdfOverlayException("Overlay destination document has no trailer /Root dictionary.");
            }
            if (srcCatalog == null) {
                throw new PdfOverlayException("Overlay source document has no trailer /Root dictionary.");
            }

            // Cache key is the source page index, so a source page stamped on several destination
            // pages becomes a single shared form object.
            COSObjectImporter importer = new COSObjectImporter(destDoc);
            Map<int?, COSObject> srcFormCache = new HashMap<int?, COSObject>();
            int srcCursor = 0;
            int opacityCounter = 0;

            for (int destPageIndex = 0; destPageIndex < destScope.Length; destPageIndex++) {
                if (!destScope[destPageIndex]) {
                    continue;
                }
                // Source pages repeat in cycles. With source indices [0, 2] and destination pages
                // 0, 1 and 2 selected, the destination pages receive source pages 0, 2 and 0. The
                // cursor advances before the page lookups, so a destination page that cannot be
                // found still uses up its source page.
                int srcPageIndex = srcIndices[srcCursor % srcIndices.Length];
                srcCursor++;

                // A selected index beyond the destination's page count finds no page and is
                // skipped rather than raising an error.
                COSDictionary destPage = PageTree.FindPage(destCatalog, destPageIndex);
                if (destPage == null) {
                    continue;
                }
                COSDictionary srcPage = PageTree.FindPage(srcCatalog, srcPageIndex);
                if (srcPage == null) {
                    continue;
                }

                COSObject formObject = srcFormCache.Get(srcPageIndex);
                if (formObject == null) {
                    formObject = BuildFormXObjectFromPage(importer, srcDoc, srcPage);
                    srcFormCache.Put(srcPageIndex, formObject);
                }

                // The counter gives each stamp its own XObject and ExtGState names. Names already
                // in the page resources are skipped, so earlier calls keep their entries.
                opacityCounter++;
                StampForm(importer, destPage, formObject, opacity, underlay, opacityCounter);
                CopyPageAnnotations(importer, srcDoc, srcPage, destDoc, destPage);
            }
        }

        /// <summary>
        /// The form's bounding box is the source page's MediaBox, inherited from ancestors when the
        /// page lacks one, and no BBox is set if none is found. Resources come from the same
        /// inherited lookup, with an empty dictionary as the fallback. The decoded page content
        /// becomes the form's data. Read and parse failures are rethrown as PdfOverlayException,
        /// and the form is returned as a newly allocated indirect object.
        /// </summary>
        private static COSObject BuildFormXObjectFromPage(COSObjectImporter importer,
                                                          COSDocument srcDoc,
                                                          COSDictionary srcPage) {
            COSStream form = new COSStream();
            form.SetName(COSName.TYPE, COSName.XOBJECT);
            form.SetName(COSName.SUBTYPE, "Form");

            COSArray mediaBox = PageAttributes.GetInheritedArray(srcPage, COSName.MEDIA_BOX);
            if (mediaBox != null) {
                form.SetItem(COSName.BBOX, importer.ImportValue(srcDoc, mediaBox));
            }

            COSDictionary srcResources = PageAttributes.GetInheritedResources(srcPage);
            form.SetItem(COSName.RESOURCES,
                         srcResources != null
                             ? importer.ImportValue(srcDoc, srcResources)
                             : new COSDictionary());

            try {
                form.SetRawData(ReadContentBytes(srcPage));
            } catch (System.IO.IOException e) {
                throw new PdfOverlayException("Failed to read overlay source page content.", e);
            } catch (COSException e) {
                throw new PdfOverlayException("Failed to interpret overlay source page content.", e);
            }

            return importer.Allocate(form);
        }

        /// <summary>
        /// A single stream yields its decoded bytes. An array has its stream parts joined with a
        /// newline after each, so operators at the end of one part and the start of the next do not
        /// run together. Non-stream array items are ignored, and a missing or other kind of
        /// /Contents gives an empty array.
        /// </summary>
        private static sbyte[] ReadContentBytes(COSDictionary page) {
            COSBase contents = page.GetDictionaryObject(COSName.CONTENTS);
            if (contents is COSStream) {
                return ((COSStream) contents).GetDecodedBytes();
            }
            if (contents is COSArray) {
                ByteArrayOutputStream buffer = new ByteArrayOutputStream();
                foreach (COSBase item in (COSArray) contents) {
                    COSBase resolved = item.Resolve();
                    if (resolved is COSStream) {
                        buffer.Write(((COSStream) resolved).GetDecodedBytes());
                        buffer.Write('\n');
                    }
                }
                return buffer.ToByteArray();
            }
            return new sbyte[0];
        }

        private static void StampForm(COSObjectImporter importer,
                                      COSDictionary destPage,
                                      COSObject formObject,
                                      int opacity,
                                      bool underlay,
                                      int opacityCounter) {
            // Every name and graphics state is added to the page's own resources, so the drawing
            // operators added below can refer to them.
            COSDictionary resources = EnsureInheritedResources(importer, destPage);
            COSDictionary xobjects = GetOrCreateDictionary(resources, COSName.XOBJECT);

            // The suffix starts at the call's stamp counter and goes up until the name is free.
            // For example, if counter 3 meets a name ending in 3 left by an earlier Apply call,
            // the name ending in 4 is used.
            int xobjectSuffix = opacityCounter;
            while (xobjects.GetItem("PD4MLOverlayXObject" + xobjectSuffix) != null) {
                xobjectSuffix++;
            }
            string xobjectName = "PD4MLOverlayXObject" + xobjectSuffix;
            xobjects.SetItem(xobjectName, formObject);

            string invokeOperators;
            // Opacity is on a 0–255 scale. Below 255, an ExtGState sets both stroke and fill
            // alpha, so 128 gives about 0.502. At 255 or above, the form is drawn without any gs
            // operator.
            if (opacity < 255) {
                COSDictionary extGStates = GetOrCreateDictionary(resources, COSName.EXT_G_STATE);
                COSDictionary extGState = new COSDictionary();
                float alpha = opacity / 255.0f;
                extGState.SetFloat(COSName.CA, alpha);
                extGState.SetFloat(COSName.CA_NS, alpha);
                int extGStateSuffix = opacityCounter;
                while (extGStates.GetItem("PD4MLOverlayExtGState" + extGStateSuffix) != null) {
                    extGStateSuffix++;
                }
                string extGStateName = "PD4MLOverlayExtGState" + extGStateSuffix;
                extGStates.SetItem(extGStateName, extGState);
                // q and Q save and restore the graphics state, so the alpha and any state changes
                // made by the form do not leak into the page content before or after it.
                invokeOperators = "q /" + extGStateName + " gs /" + xobjectName + " Do Q ";
            } else {
                invokeOperators = "q /" + xobjectName + " Do Q ";
            }

            COSStream drawStream = new COSStream();
            drawStream.SetRawData(JString.GetBytes(invokeOperators, PdfGsOcgCharset));
            COSObject drawObject = importer.Allocate(drawStream);

            // Putting the stream first draws it before the existing content, which then paints
            // over it as an underlay. Appending it draws it last, on top.
            COSArray contents = ContentsAsArray(destPage);
            if (underlay) {
                contents.Add(0, drawObject);
            } else {
                contents.Add(drawObject);
            }
        }

        /// <summary>
        /// A /Resources entry that resolves to a dictionary is used as it stands. Otherwise a new
        /// dictionary built from the inherited resources, or an empty one, is allocated and set
        /// directly on the page. This replaces any entry that is not a dictionary.
        /// </summary>
        private static COSDictionary EnsureInheritedResources(COSObjectImporter importer, COSDictionary page) {
            COSBase item = page.GetItem(COSName.RESOURCES);
            if (item != null) {
                COSBase resolved = item.Resolve();
                if (resolved is COSDictionary) {
                    return (COSDictionary) resolved;
                }
            }

            COSDictionary inherited = PageAttributes.GetInheritedResources(page);
            COSDictionary copy = inherited != null
                ? new COSDictionary(inherited)
                : new COSDictionary();
            COSObject dict = importer.Allocate(copy);
            page.SetItem(COSName.RESOURCES, dict);
            return copy;
        }

        /// <summary>
        /// A missing entry, or one that does not resolve to a dictionary, is replaced by a new
        /// direct dictionary stored under the name.
        /// </summary>
        private static COSDictionary GetOrCreateDictionary(COSDictionary parent, string name) {
            COSBase item = parent.GetItem(name);
            if (item != null) {
                COSBase resolved = item.Resolve();
                if (resolved is COSDictionary) {
                    return (COSDictionary) resolved;
                }
            }
            COSDictionary created = new COSDictionary();
            parent.SetItem(name, created);
            return created;
        }

        /// <summary>
        /// A single content stream is wrapped in a new array. If it was referenced indirectly, the
        /// reference is kept instead of the resolved stream. A missing entry, or one of any other
        /// type, is replaced by an empty array, and the page's earlier value under that key is
        /// lost.
        /// </summary>
        private static COSArray ContentsAsArray(COSDictionary page) {
            COSBase contents = page.GetItem(COSName.CONTENTS);
            if (contents != null) {
                COSBase resolved = contents.Resolve();
                if (resolved is COSArray) {
                    return (COSArray) resolved;
                }
                if (resolved is COSStream) {
                    COSArray array = new COSArray();
                    array.Add(contents is COSObject ? contents : resolved);
                    page.SetItem(COSName.CONTENTS, array);
                    return array;
                }
            }
            COSArray fresh = new COSArray();
            page.SetItem(COSName.CONTENTS, fresh);
            return fresh;
        }

        /// <summary>
        /// Only annotations whose subtype is Link are copied, and entries that do not resolve to a
        /// dictionary are skipped. An annotation that has an object key is imported as an indirect
        /// object through the importer. One without a key is imported by value and then allocated,
        /// so each appended entry is an indirect object.
        /// </summary>
        private static void CopyPageAnnotations(COSObjectImporter importer,
                                                COSDocument srcDoc,
                                                COSDictionary srcPage,
                                                COSDocument destDoc,
                                                COSDictionary destPage) {
            COSArray srcAnnots = srcPage.GetArray(COSName.ANNOTS);
            if (srcAnnots == null) {
                return;
            }

            COSArray destAnnots = EnsureArray(destPage);
            foreach (COSBase entry in srcAnnots) {
                COSBase resolved = entry.Resolve();
                if (!(resolved is COSDictionary)) {
                    continue;
                }
                if (!JString.Equals("Link", ((COSDictionary) resolved).GetNameAsString(COSName.SUBTYPE))) {
                    continue;
                }
                COSObjectKey key = resolved.GetKey();
                COSObject copy = key != null
                    ? importer.ImportIndirect(srcDoc, new COSObject(srcDoc, key))
                    : importer.Allocate(importer.ImportValue(srcDoc, resolved));
                destAnnots.Add(copy);
            }
        }

        /// <summary>
        /// Despite its general name, this method always reads and creates the /Annots entry.
        /// </summary>
        private static COSArray EnsureArray(COSDictionary dict) {
            COSBase item = dict.GetItem(COSName.ANNOTS);
            if (item != null) {
                COSBase resolved = item.Resolve();
                if (resolved is COSArray) {
                    return (COSArray) resolved;
                }
            }
            COSArray created = new COSArray();
            dict.SetItem(COSName.ANNOTS, created);
            return created;
        }

        /// <summary>
        /// Two passes, one counting and one filling, give an exact-size array of the true
        /// positions. For example, [false, true, true] gives [1, 2].
        /// </summary>
        private static int[] SelectedPageIndices(bool[] scope) {
            int count = 0;
            foreach (bool b in scope) {
                if (b) {
                    count++;
                }
            }
            int[] result = new int[count];
            int j = 0;
            for (int i = 0; i < scope.Length; i++) {
                if (scope[i]) {
                    result[j++] = i;
                }
            }
            return result;
        }
    }

}
