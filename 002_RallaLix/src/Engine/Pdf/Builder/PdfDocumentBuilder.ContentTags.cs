/*
 * Builds the tagged-PDF structure tree while a document is written. The public Start/End pairs for
 * text, hyperlinks, figures and artifacts create structure elements as dictionaries registered in
 * xref, and keep the open ones on structElementStack, so End calls must come in reverse order of
 * their Start calls. When the element on top has a tag that is not one of a few accepted
 * containers, a P wrapper is pushed first and flagged with the bgq.BSE() entry. The End methods
 * look for that flag and close the wrapper as well. Annotation, form and link elements are also
 * recorded in the flat parent-tree array under currentStructElement, keyed by the annotation's
 * struct-parent number, so an annotation can be paired with its element.
 */
using System;
using static RallaLix.Engine.Html.Doc.Render.To.Context;
using RallaLix.Engine.Pdf.Parser;
using RallaLix.Engine.Pdf.Parser.Obj;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using baa;
using Array = RallaLix.Engine.Pdf.Parser.Obj.Array;

namespace RallaLix.Engine.Pdf.Builder
{
    public sealed partial class PdfDocumentBuilder : PdfDoc
    {
        /// <summary>
        /// Opens a heading or span element for marked-content id, inside a P wrapper when the
        /// current top cannot hold it directly; EndText(id) must be called to close it and any
        /// wrapper.
        /// </summary>
        public void StartText(string title, float width, float height, int id, string lang, 
            string extras)
        {
            InitStructNodeRoot();

            // The wrapper test reads the top element's tag through bgq.qp(). Tags equal to
            // bgq.BSD() or bgq.Bjm(), or starting with bgq.BSd(), take the element directly; any
            // other tag gets the wrapper.
            String parentTag = structElementStack.Peek().Get(bgq.qp()).ToString();
            if (!JString.Equals(parentTag, bgq.BSD()) &&
                !JString.Equals(parentTag, bgq.Bjm()) &&!JString.StartsWith(parentTag, bgq.BSd()))
            {
                // create an additional structure node because do not work with "Span" as an independent structure element
                StartStructNode(StructTag.P, title, null, lang, width, height, extras);
                // tag the "Span" with MCID
                structElementStack.Peek().Set(bgq.BSE(), new Name(bgq.BSe()));
            }

            // extras equal to bgq.LT() selects H; any other value, including null, gives Span.
            StructTag tag = JString.Equals(bgq.LT(), extras) ? StructTag.H : StructTag.Span;
            StartStructNode(tag, id, lang);
            // Marked content is begun only after the element is pushed, so it belongs to the new
            // element and not to its parent.
            StartMarkedContent(id, false);
        }

        public void EndText(int id)
        {
            // After this pop the top is either the wrapper StartText added or the original parent,
            // which the flag check below tells apart.
            EndStructNode(StructTag.Span, id);

            DictObject d = structElementStack.Peek();
            if (d.Get(bgq.BSE())!=null)
            { // the additional structure node has to be closed too
                // The flag is removed before the wrapper is closed, so the finished wrapper
                // carries no leftover entry and a later End call cannot mistake the parent for
                // another wrapper.
                d.Remove(bgq.BSE());
                EndStructNode();
            }
        }

        // id < 0: no MCID is defined
        public void StartHyperlink(string url, bool decorated, string title, float width, float height, int id, string lang, string extras) {
            InitStructNodeRoot();

            String parentTag = structElementStack.Peek().Get(bgq.qp()).ToString();
            // Unlike StartText, bgq.Bjm() is not accepted here, so a parent with that tag still
            // gets a P wrapper before the link.
            if (!JString.Equals(parentTag, bgq.BSD()) && !JString.StartsWith(parentTag, bgq.BSd()))
            {
                // create an additional structure node because do not work with "Link" as an independent structure element
                StartStructNode(StructTag.P, title, null, lang, width, height, extras);
                // tag the "Link" with MCID
                structElementStack.Peek().Set(bgq.BSE(), new Name(bgq.BSe()));
            }

            // Pushes the Link element, which pairs itself with the last entry of itemsToMCIDRefs.
            StartHyperlinkStructNode(title, null, lang, width, height, extras);

            if (id >= 0) {
                // With a valid id the text element nests under the link; StartText then applies
                // its own wrapper test to the Link element now on top.
                StartText(title, width, height, id, lang, extras);
            }
        }

        public void EndHyperlink(bool decorated, int id) {
            if (id >= 0) {
                // Must run before the link is closed, mirroring StartHyperlink, so the text
                // element and any wrapper StartText added are popped first.
                this.EndText(id);
            }

            // Pops the Link element, or the existing element that StartHyperlinkStructNode pushed
            // in its place.
            this.EndStructNode();

            DictObject d = structElementStack.Peek();
            // Same flag check as in EndText, here for the wrapper StartHyperlink may have added.
            if (d.Get(bgq.BSE())!=null)
            { // the additional structure node has to be closed too
                d.Remove(bgq.BSE());
                EndStructNode();
            }
        }
        /// <summary>
        /// Opens a figure in two steps; EndFigureTag closes it with two pops in the reverse order.
        /// </summary>
        public void StartFigureTag(int id, String title, String alt, String lang, float width, float height) {
            StartStructNode(StructTag.Figure, id, lang);
            // When the top's tag equals bgq.BSF(), this call only copies a missing title, alt and
            // lang onto that element and pushes nothing.
            StartStructNode(StructTag.Figure, title, alt, lang, width, height, null);
            StartMarkedContent(id, false);
        }

        public void EndFigureTag() {
            EndStructNode(StructTag.Figure);
            EndStructNode();
        }

        /// <summary>
        /// The artifact tag comes from extras: if it contains bgq.asd() the tag is Page, otherwise
        /// if it starts with bgq.dk() it is Pagination, and null or any other value gives Layout.
        /// The containment test runs first, so extras matching both gives Page.
        /// </summary>
        public void StartArtifact(String title, float width, float height, String lang, String extras) {
            StructTag tag = StructTag.Layout;
            if (extras != null) {
                if (JString.IndexOf(extras, bgq.asd()) >= 0) {
                    tag = StructTag.Page;
                }
                else if (JString.StartsWith(extras, bgq.dk())) {
                    tag = StructTag.Pagination;
                }
            }
            StartStructNode(tag);
        }

        public void EndArtifact() {
            // The close goes through EndArtifactStructNode rather than EndStructNode, so it must
            // pair with StartArtifact only.
            EndArtifactStructNode();
        }
        /// <summary>
        /// Creates a structure element, links it under the current top of structElementStack, and pushes it. It
        /// returns false only when a Figure is merged into a Figure parent, in which case nothing
        /// is pushed.
        /// </summary>
        private Boolean StartStructNode(StructTag? tag, String title, String alt, String lang,
            double width, double height, String extras) {
            InitStructNodeRoot();

            DictObject parent = structElementStack.Peek();
            // A Figure inside a parent tagged bgq.BSF() is merged into that parent. Only entries
            // the parent lacks are filled, so the first title, alt or lang written wins.
            if (tag == StructTag.Figure && JString.Equals(parent.Get(bgq.qp()).ToString(), bgq.BSF()))
            {
                if (title!=null && parent.Get(bgq.Dz())==null)
                {
                    parent.Set(bgq.Dz(), new Str(title));
                }
                if (alt != null && parent.Get(bgq.rF())==null)
                {
                    parent.Set(bgq.rF(), new Str(alt));
                }
                if (lang!=null && parent.Get(bgq.xo())==null)
                {
                    parent.Set(bgq.xo(), new Str(lang));
                }
                return false; // to avoid an additional entry in getCurrentPage().structParents
            }
            else if (tag == StructTag.Caption && JString.Equals(parent.Get(bgq.qp()).ToString(), bgq.BSF()) && title!=null)
            {
                // Unlike the Figure merge, this overwrites the parent's bgq.rF() entry even if it
                // is already set. The Caption element itself is still created below.
                parent.Set(bgq.rF(), new Str(title));// the caption does not define a new structure node
            }
            if (tag == StructTag.Figure || tag == StructTag.Caption)
            {
                String t = parent.Get(bgq.qp()).ToString();
                // Same accepted-container test as in StartText, applied to Figure and Caption.
                if (!JString.Equals(t, bgq.BSD()) && !JString.Equals(t, bgq.Bjm()) && !JString.StartsWith(t, bgq.BSd()))
                {
                    // create an additional structure node because do not work with "Caption" or "Figure" as an independent structure element
                    StartStructNode(StructTag.P, title, null, lang, width, height, extras);
                    // The parent is re-read so the new element hangs under the wrapper. The nested
                    // call uses P, which is neither Figure nor Caption, so it cannot wrap again.
                    parent = structElementStack.Peek();
                    // tag the "Figure" with MCID
                    parent.Set(bgq.BSE(), new Name(bgq.BSe()));
                }
            }
            // Adding the dictionary to xref gives it the id used below for the Ref entries in the
            // parent and the kids array.
            DictObject current = new DictObject(xref);
            xref.Add(current);
            current.Set(bgq.Rl(), new Name(bgq.rE()));
            current.Set(bgq.qp(), new Name(tag.ToString()));
            if (title != null)
            {
                current.Set(bgq.Dz(), new Str(title));
            }
            if (alt != null)
            {
                current.Set(bgq.rF(), new Str(alt));
            }
            if (lang != null)
            {
                current.Set(bgq.xo(), new Str(lang));
            }

            switch (tag){
                case StructTag.L:
                {
                    String type = null;
                    // This default numbering stays in place when extras is null or matches none of
                    // the cases.
                    String listNumbering = bgq.BSf();
                    if (extras != null)
                    {
                        type = JString.ToString(extras);
                        // The first four pairs are compared case-sensitively and the later values
                        // ignoring case; the first match wins. Both bgq.aMr() and bgq.qu() map to
                        // bgq.BSI().
                        if (JString.Equals(type, bgq.Ut()) || JString.Equals(type, bgq.api()))
                        {
                            listNumbering = bgq.BSG();
                        }
                        else if (JString.Equals(type, bgq.UO()) || JString.Equals(type, bgq.apj()))
                        {
                            listNumbering = bgq.BSg();
                        }
                        else if (JString.Equals(type, bgq.UW()) || JString.Equals(type, bgq.apk()))
                        {
                            listNumbering = bgq.BSH();
                        }
                        else if (JString.Equals(type, bgq.qq()) || JString.Equals(type, bgq.apL()))
                        {
                            listNumbering = bgq.BSh();
                        }
                        else if (JString.EqualsIgnoreCase(type, bgq.aMr()))
                        {
                            listNumbering = bgq.BSI();
                        }
                        else if (JString.EqualsIgnoreCase(type, bgq.jT()))
                        {
                            listNumbering = bgq.QR();
                        }
                        else if (JString.EqualsIgnoreCase(type, bgq.je()))
                        {
                            listNumbering = bgq.Qq();
                        }
                        else if (JString.EqualsIgnoreCase(type, bgq.qu()))
                        {
                            listNumbering = bgq.BSI();
                        }
                        else if (JString.EqualsIgnoreCase(type, bgq.jB()))
                        {
                            listNumbering = bgq.RN();
                        }
                    }
                    // List attributes are stored as a single dictionary under bgq.UO(), whereas
                    // the default case stores an array under the same key.
                    DictObject attributes = new DictObject(xref);
                    attributes.Set(bgq.TG(), new Name(bgq.BSi()));
                    attributes.Set(bgq.BSJ(), new Name(listNumbering));
                    current.Set(bgq.UO(), attributes);
                    break;
                }
                case StructTag.P:
                // P and Link elements get no attributes, whatever extras, width or height hold.
                case StructTag.Link:
                {
                    break;
                }
                default :
                {
                    Array attributesArray = new Array(xref);
                    if (tag == StructTag.TH || tag == StructTag.TD)
                    {
                        // The index must be greater than 0, so a colon as the first character is
                        // ignored. For "2:3" the cell gets 2 under bgq.BSK() and 3 under
                        // bgq.BSk().
                        if (extras != null && JString.IndexOf(extras, ':') > 0)
                        {
                            //Set table cell span e.g. 2:3 => 2 columns 3 rows
                            string[] values = JString.Split(extras, bgq.dA());
                            DictObject attributes = new DictObject(xref);
                            attributes.Set(bgq.TG(), new Name(bgq.BSj()));
                            // Each span is raised to at least 1: "0:4" gives 1 and 4.
                            attributes.Set(bgq.BSK(), new Int(JMath.Max(1, JInteger.ParseInt(values[0]))));
                            attributes.Set(bgq.BSk(), new Int(JMath.Max(1, JInteger.ParseInt(values[1]))));
                            if (tag == StructTag.TH && values.Length > 2)
                            {
                                // A third part is kept only for TH and stored as a name.
                                attributes.Set(bgq.BSL(), new Name(values[2]));
                            }
                            attributesArray.Add(attributes);
                        }
                    }
                    // Size attributes are written only when both values are positive. For width
                    // 120 and height 40 this gives 120 under bgq.ST(), 40 under bgq.St(), and the
                    // array 0 0 120 40 under bgq.Sg().
                    if (width > 0 && height > 0)
                    {
                        DictObject attributes = new DictObject(xref);
                        attributes.Set(bgq.TG(), new Name(bgq.BSl()));
                        attributes.Set(bgq.ST(), new Real(width));
                        attributes.Set(bgq.St(), new Real(height));
                        Array borderStyleArray = new Array(xref);
                        if (width > 0)
                        {
                            borderStyleArray.Add(new Int(0));
                        }
                        if (height > 0)
                        {
                            borderStyleArray.Add(new Int(0));
                        }
                        if (width > 0)
                        {
                            borderStyleArray.Add(new Real(width));
                        }
                        if (height > 0)
                        {
                            borderStyleArray.Add(new Real(height));
                        }
                        attributes.Set(bgq.Sg(), borderStyleArray);
                        attributesArray.Add(attributes);
                    }

                    // The attribute entry is set only when at least one attribute dictionary was
                    // added.
                    if (!attributesArray.IsEmpty())
                    {
                        current.Set(bgq.UO(), attributesArray);
                    }
                    break;
                }
            }

            // The element is tied to the current page and to its parent, which may be the wrapper
            // created above.
            current.Set(bgq.rD(), new Ref(currentPage.id, xref));
            current.Set(bgq.Pw(), new Ref(parent.id, xref));
            // The parent's kids array is created on its first child; later children are appended
            // in call order.
            Array parentKids = (Array)parent.Get(bgq.re());
            if (parentKids == null)
            {
                parentKids = new Array(xref);
                parent.Set(bgq.re(), parentKids);
            }
            parentKids.Add(new Ref(current.id, xref));
            // The element is pushed only on this path, and the matching End call pops it.
            structElementStack.Push(current);
            return true;
        }

        /// <summary>
        /// Creates an element tagged bgq.SG() for annot and links it both under its parent and in
        /// the parent tree. The element is never pushed, so no End call is needed.
        /// </summary>
        private void StartAnnotStructNode(DictObject annot, string title, string alt, string lang, double width, double height, string extras) {
            InitStructNodeRoot();

            DictObject parent = structElementStack.Peek();
            Boolean addendum = false;
            String pTag = parent.Get(bgq.qp()).ToString();
            if (!JString.Equals(pTag, bgq.BSD()) && !JString.StartsWith(pTag, bgq.BSd()))
            {
                // create additional "P" structure to be PDF/UA conform since otherwise we would get directly structure elements that are not allowed at the document root (except NonStruct and Private)
                this.StartStructNode(StructTag.P, title, null, lang, width, height, extras);
                // addendum records that a wrapper was pushed, so it can be popped before
                // returning.
                addendum = true;
                parent = structElementStack.Peek();
            }
            DictObject current = new DictObject(xref);
            xref.Add(current);
            current.Set(bgq.Rl(), new Name(bgq.rE()));
            current.Set(bgq.qp(), new Name(bgq.SG()));
            if (title != null) {
                current.Set(bgq.Dz(), new Str(title));
            }
            if (alt != null) {
                current.Set(bgq.rF(), new Str(alt));
            }
            if (lang != null) {
                current.Set(bgq.xo(), new Str(lang));
            }

            // add new kid entry to parent first!
            Array globalParentTree = (Array)currentStructElement.Get(bgq.rB());
            // The parent tree is a flat list of key/value pairs. If the page's structID is not yet
            // a key, the key and an empty array are appended.
            Int structParent = new Int(this.currentPage.structID);
            Array parentTree = (Array) globalParentTree.GetFollowing(structParent);
            if (parentTree == null) {
                globalParentTree.Add(structParent);
                parentTree = new Array(xref);
                globalParentTree.Add(parentTree);
            }

            current.Set(bgq.rD(), new Ref(currentPage.id, xref));

            Array kids = new Array(xref);
            // This object reference stays inline in kids and is not added to xref, unlike the one
            // in StartHyperlinkStructNode.
            DictObject objref = new DictObject(xref);

            objref.Set(bgq.Rl(), new Name(bgq.rc()));
            // The page entry is copied from the parent's bgq.rD() entry rather than taken from
            // currentPage.
            objref.Set(bgq.rD(), parent.Get(bgq.rD()));
            objref.Set(bgq.rd(), new Ref(annot.id, xref));

            kids.Add(objref);
            if (title != null)
            {
                annot.Set(bgq.sl(), new Str(title));
            }

            // annot must already hold an Int under bgq.rf(). That number becomes a parent-tree key
            // mapping to the new element.
            Int annotStructParent = (Int) annot.Get(bgq.rf());
            globalParentTree.Add(annotStructParent);
            globalParentTree.Add(new Ref(current.id, xref)); // add the new structure element!
            current.Set(bgq.re(), kids);

            // add kid entry to parent
            current.Set(bgq.Pw(), new Ref(parent.id, xref));
            kids = (Array)parent.Get(bgq.re());
            if (kids == null) {
                kids = new Array(xref);
                parent.Set(bgq.re(), kids);
            }
            kids.Add(new Ref(current.id, xref));

            currentPage.Set(bgq.BSM(), new Name(bgq.qp()));

            if (addendum) {
                // Pops the wrapper so the stack top is the same as before the call.
                EndStructNode();
            }
        }

        /// <summary>
        /// Form-field variant of StartAnnotStructNode: the tag is bgq.RM(), the title fills both
        /// bgq.Dz() and bgq.rF(), alt is ignored, the wrapper gets no title, and the title is not
        /// copied into annot.
        /// </summary>
        private void StartFormStructNode(DictObject annot, string title, string alt, string lang, float width, float height, string extras) {
            InitStructNodeRoot();

            DictObject parent = structElementStack.Peek();
            Boolean addendum = false;
            String pTag = parent.Get(bgq.qp()).ToString();
            if (!JString.Equals(pTag, bgq.BSD()) && !JString.StartsWith(pTag, bgq.BSd()))
            {
                // create additional "P" structure to be PDF/UA conform since otherwise we would get directly structure elements that are not allowed at the document root (except NonStruct and Private)
                this.StartStructNode(StructTag.P, null, null, lang, width, height, extras);
                addendum = true;
                parent = structElementStack.Peek();
            }
            DictObject current = new DictObject(xref);
            xref.Add(current);
            current.Set(bgq.Rl(), new Name(bgq.rE()));
            current.Set(bgq.qp(), new Name(bgq.RM()));
            if (title != null) {
                current.Set(bgq.Dz(), new Str(title));
                current.Set(bgq.rF(), new Str(title));
            }
            if (lang != null) {
                current.Set(bgq.xo(), new Str(lang));
            }

            // add new kid entry to parent first!
            Array globalParentTree = (Array)currentStructElement.Get(bgq.rB());
            Int structParent = new Int(this.currentPage.structID);
            // Same page-key lookup as in StartAnnotStructNode; the key and an empty array are
            // appended when missing.
            Array parentTree = (Array) globalParentTree.GetFollowing(structParent);
            if (parentTree == null) {
                globalParentTree.Add(structParent);
                parentTree = new Array(xref);
                globalParentTree.Add(parentTree);
            }

            current.Set(bgq.rD(), new Ref(currentPage.id, xref));

            Array kids = new Array(xref);
            DictObject objref = new DictObject(xref);

            objref.Set(bgq.Rl(), new Name(bgq.rc()));
            objref.Set(bgq.rD(), parent.Get(bgq.rD()));
            objref.Set(bgq.rd(), new Ref(annot.id, xref));

            kids.Add(objref);

            // As above, annot must carry an Int under bgq.rf(), which becomes the key for the new
            // element.
            Int annotStructParent = (Int) annot.Get(bgq.rf());
            globalParentTree.Add(annotStructParent);
            globalParentTree.Add(new Ref(current.id, xref)); // add the new structure element!
            current.Set(bgq.re(), kids);

            // add kid entry to parent
            current.Set(bgq.Pw(), new Ref(parent.id, xref));
            kids = (Array)parent.Get(bgq.re());
            if (kids == null) {
                kids = new Array(xref);
                parent.Set(bgq.re(), kids);
            }
            kids.Add(new Ref(current.id, xref));

            currentPage.Set(bgq.BSM(), new Name(bgq.qp()));

            if (addendum) {
                // Pops the wrapper, leaving the stack as it was before the call.
                EndStructNode();
            }
        }

        /// <summary>
        /// Builds a Link element and pushes it. It expects the last entry of itemsToMCIDRefs to be the link
        /// annotation this element belongs to.
        /// </summary>
        private void StartHyperlinkStructNode(string title, string alt, string lang, 
            float width, float height, string extras) {
            InitStructNodeRoot();

            // No wrapper is added here, because StartHyperlink has already done so when one is
            // needed.
            DictObject current = structElementStack.Peek();
            DictObject link = new DictObject(xref);
            xref.Add(link);
            link.Set(bgq.Rl(), new Name(bgq.rE()));
            link.Set(bgq.qp(), new Name(bgq.Qo())); // type Link is needed for correct Annot/Structure pairing
            if (title !=null) {
                link.Set(bgq.Dz(), new Str(title));
            }
            if (alt != null) {
                link.Set(bgq.rF(), new Str(alt));
            }
            if (lang != null) {
                link.Set(bgq.xo(), new Str(lang));
            }

            // add new kid entry to parent first!
            Array globalParentTree = (Array) currentStructElement.Get(bgq.rB());
            Int structParent = new Int(this.currentPage.structID);
            Array parentTree = (Array) globalParentTree.GetFollowing(structParent);
            if (parentTree == null) {
                globalParentTree.Add(structParent);
                parentTree = new Array(xref);
                globalParentTree.Add(parentTree);
            }

            Boolean addLink = true;

            link.Set(bgq.Pw(), new Ref(current.id, xref));
            link.Set(bgq.rD(), new Ref(currentPage.id, xref));
            Array kids = new Array(xref);
            link.Set(bgq.re(), kids);

            if (itemsToMCIDRefs != null) {
                DictObject annot = itemsToMCIDRefs.Get(itemsToMCIDRefs.Size() - 1);
                Ref annotRef = new Ref(annot.id, xref);
                DictObject objref = new DictObject(xref);
                // Here the object reference is registered in xref and referenced indirectly from
                // kids.
                xref.Add(objref);
                objref.Set(bgq.Rl(), new Name(bgq.rc()));
                objref.Set(bgq.rD(), current.Get(bgq.rD()));
                objref.Set(bgq.rd(), annotRef);
                kids.Add(new Ref(objref.id, xref));
                // The title is written to the annotation only when it has no bgq.pa() entry yet.
                if (title != null && annot.Get(bgq.pa()) == null) {
                    annot.Set(bgq.pa(), new Str(title));
                }

                Int annotStructParent = (Int) annot.Get(bgq.rf());
                Obj existing = globalParentTree.GetFollowing(annotStructParent);
                // For the first link on this annotation key, the key maps to the new link and
                // addLink becomes false, so the link is attached below. If the key already exists,
                // the element fetched from xref replaces link and is pushed instead, so later text
                // nests under the first Link. If the fetch throws InvalidPdfFileFormatException,
                // the new link is kept but not attached.
                if (existing == null) {
                    globalParentTree.Add(annotStructParent);
                    globalParentTree.Add(new Ref(link.id, xref)); // add the new structure element!
                    addLink = false;
                } else {
                    try {
                        link = (DictObject) xref.FetchIfRef(existing);
                    } catch (InvalidPdfFileFormatException) {
                    }
                }
            }

            // When itemsToMCIDRefs is null, addLink stays true and the new link is never attached to the
            // parent, although it is still pushed.
            if (!addLink) {
                // add kid entry to parent
                kids = (Array)current.Get(bgq.re());
                if (kids == null) {
                    kids = new Array(xref);
                    current.Set(bgq.re(), kids);
                }
                kids.Add(new Ref(link.id, xref));
            }

            currentPage.Set(bgq.BSM(), new Name(bgq.qp()));
            // The link is pushed in every case, and EndHyperlink pops it.
            structElementStack.Push(link);
        }
    }
}
