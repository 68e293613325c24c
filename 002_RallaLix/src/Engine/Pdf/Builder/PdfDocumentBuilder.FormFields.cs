/*
 * Writes HTML form controls into the PDF being built as interactive fields. AddFormElement finds
 * or creates the form dictionary under the document root and gives the field a unique name. It
 * then builds one widget dictionary for the control, with its rectangle, appearance streams and
 * type-specific entries. The widget is added to the form's fields array and to the current page's
 * annotations, and gets a structure node. Radio buttons use a two-pass path in which a group call
 * creates or reuses a shared parent and then recurses to add the individual button. RegisterFont
 * adds the field font, keyed by the name from GetPSName, to the form's font resources.
 */
using System;
using RallaLix.Awt;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Html.Doc;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Pdf.Parser;
using RallaLix.Engine.Pdf.Parser.Obj;
using Array = RallaLix.Engine.Pdf.Parser.Obj.Array;

namespace RallaLix.Engine.Pdf.Builder
{
    public sealed partial class PdfDocumentBuilder : PdfDoc
    {
        /// <summary>
        /// Type codes passed to AddFormElement as its type argument. A code not listed here, such
        /// as 2 or 6, keeps the default field type and gets only the common widget entries and its
        /// name, with no type-specific dictionary.
        /// </summary>
        private const int FormTextField = 0;
        private const int FormButton = 1;
        private const int FormRadioGroup = 3;
        private const int FormCheckbox = 4;
        private const int FormPassword = 5;
        private const int FormTextArea = 7;
        private const int FormSelectList = 8;
        private const int FormSelectCombo = 9;
        private const int FormRadioButton = 10;
        private const int FormResetButton = 12;
        private const int FormSignature = 14;

        /// <summary>
        /// Adds one form control at position on the current page; position is in layout units and
        /// is scaled by currentPage.scale and translated to physical coordinates here. checked_,
        /// options, multiselect and size matter only to the types that read them.
        /// </summary>
        public void AddFormElement(int type, BBox position, string value, string name, bool checked_, List<TargetRenderContext.Option> options, bool multiselect, bool readOnly, int size, Html.Doc.Color color, int align, AffineTransform transform, CachedFontMetrics formFont, string title, string lang, string extras)
        {
            // When the output format does not allow forms, nothing is written and no counter or
            // name changes.
            if (!pdfFormat.AllowsPdfForms())
            {
                return;
            }

            // An empty name is replaced by a generated one that uses the imageCounter field, which
            // is also incremented.
            if (name == null || JString.Length(name) == 0)
            {
                name = baa.bgq.aaL() + (imageCounter++).ToString();
            }
            // A blank title, including one made only of spaces, falls back to the final name; this
            // title is passed to the structure node at the end.
            if (title == null || JString.Length(JString.Trim(title)) == 0)
            {
                title = name;
            }

            // The field type name is chosen from the control type; buttons, checkboxes, radios and
            // unlisted codes keep this default.
            string fieldType = baa.bgq.Rr();

            switch (type)
            {
                case FormTextField:
                case FormTextArea:
                case FormPassword:
                    fieldType = baa.bgq.Bqy();
                    break;
                case FormSignature:
                    fieldType = baa.bgq.RQ();
                    break;
                case FormSelectList:
                case FormSelectCombo:
                    fieldType = baa.bgq.Rq();
                    break;
            }

            // Radio buttons and groups skip renaming because every button of a group must share
            // the same name to be found under its parent.
            if (type != FormRadioButton && type != FormRadioGroup)
            {
                string newName = name;
                int count = 0;
                // Repeats until the name is free for this field type: if name is taken, it becomes
                // name plus the string from baa.bgq.dG() plus 1, then plus 2, and so on.
                while (ContainsFormElement(newName, fieldType))
                {
                    count++;
                    newName = name + baa.bgq.dG() + count.ToString();
                }
                name = newName;
            }

            DictObject f = null;
            // The form dictionary is created on first use and linked from the root; later calls
            // fetch the same object through its reference.
            Ref affRef = (Ref)rootObj.Get(baa.bgq.Ru());
            if (affRef == null)
            {
                f = new DictObject(xref);
                xref.Add(f);

                rootObj.Set(baa.bgq.Ru(), new Ref(f.id, xref));
            }
            else
            {
                try
                {
                    // A parse failure is printed and leaves f null, so the method returns without
                    // adding the control.
                    f = (DictObject)xref.FetchIfRef(affRef);
                }
                catch (InvalidPdfFileFormatException npe)
                {
                    JThrowable.PrintStackTrace((Exception)npe);
                }
            }

            if (f == null)
            {
                return;
            }

            formFont.GetFm();

            SetFont(formFont);

            // The fields array doubles as the marker for first-time setup: its absence means no
            // default resources or default appearance exist yet.
            Array fields = (Array)f.Get(baa.bgq.RV());

            if (fields == null)
            {
                fields = new Array(xref);
                f.Set(baa.bgq.RV(), fields);

                // Default resources hold an encoding reference and a font dictionary keyed by the
                // font alias, so fields created later can share them.
                Ref aff = new Ref(CreateDifferencesEncoding(xref).id, xref);
                Ref fontRef = new Ref(GetEmbeddedFontObject(aff, formFont).id, xref);

                DictObject defaultDR = new DictObject(xref);
                defaultDR.Set(baa.bgq.BqZ(), aff);

                DictObject fontDR = new DictObject(xref);
                fontDR.Set(formFont.GetAlias(), fontRef);
                defaultDR.Set(baa.bgq.So(), fontDR);

                f.Set(baa.bgq.SI(), defaultDR);
                // The font size in the default appearance string is scaled to the page; for
                // example a size of 12 on a page with scale 0.75 writes 9.
                f.Set(baa.bgq.RA(), new Str(baa.bgq.KV() + GetPSName(formFont) + baa.bgq.ba() + JString.ValueOf(formFont.size * currentPage.scale) + baa.bgq.Bqz()));
            }

            // Runs on every call, so the resource font dictionary also gets an entry under the
            // PostScript-style name used in appearance strings.
            RegisterFont(f, formFont);

            Ref affRef2 = new Ref(currentPage.id, xref);

            // The widget size in page units, used to size the appearance streams drawn below.
            double width = position.width * currentPage.scale;
            double height = position.height * currentPage.scale;

            // flags collects field bit values; the read-only bit 1 is set here and each type adds
            // its own bits later.
            int flags = 0;
            if (readOnly)
            {
                flags += 1;
            }
            DictObject widget = null;

            // Looks for an existing radio group parent with this exact name so that buttons can be
            // attached to it.
            for (var i = 0; i < fields.Size(); i++)
            {
                Ref oo = (Ref)fields.Get(i);

                try
                {
                    DictObject o = (DictObject)xref.FetchIfRef(oo);
                    PdfObject w = o.Get(baa.bgq.Dz());
                    Int ff = (Int)o.Get(baa.bgq.RU());

                    // 49152 is 32768 + 16384, the bits set on a new group parent below. A field
                    // matches only if it also has the name, a type entry equal to baa.bgq.BRA()
                    // and at least one of those bits.
                    if (w != null && w is Str && JString.Equals(((Str)w).GetString(), name) && o.Get(baa.bgq.Rv()) != null && JString.Equals(o.Get(baa.bgq.Rv()).ToString(), baa.bgq.BRA()) && (49152 & ff.value) != 0)
                    {
                        widget = o;
                        break;
                    }
                }
                catch (InvalidPdfFileFormatException ef)
                {
                    JThrowable.PrintStackTrace((Exception)ef);
                }
            }

            // A radio group call only ensures that the parent exists and records the checked
            // value; the visible button is added by the recursive call below.
            if (type == FormRadioGroup)
            {
                // A missing value gets a default state name, because the value is used as an
                // appearance state key and cannot be empty.
                if (value == null || JString.IsEmpty(value))
                {
                    value = baa.bgq.BRa();
                }

                // A new parent gets the group name, the page reference, the two group bits and an
                // empty kids array, and is listed in fields.
                if (widget == null)
                {
                    widget = new DictObject(xref);
                    xref.Add(widget);
                    widget.Set(baa.bgq.Rv(), new Name(fieldType));
                    widget.Set(baa.bgq.Ei(), new Int(4));
                    widget.Set(baa.bgq.Pw(), affRef2);
                    widget.Set(baa.bgq.RU(), new Int(flags + 32768 + 16384));
                    widget.Set(baa.bgq.Dz(), new Str(name));
                    widget.Set(baa.bgq.sl(), new Str(name));

                    Array kids = new Array(xref);
                    widget.Set(baa.bgq.pC(), kids);
                    fields.Add(new Ref(widget.id, xref));
                }

                // Only a checked button writes the group's selected value, so the last checked
                // button in a group decides the value.
                if (checked_)
                {
                    widget.Set(baa.bgq.RR(), new Name(value));
                    widget.Set(baa.bgq.BRB(), new Name(value));
                }

                // The recursive call with FormRadioButton finds this parent through the search
                // loop above and attaches the new button as one of its kids.
                AddFormElement(FormRadioButton, position, value, name, checked_, options, multiselect, readOnly, size, color, align, transform, formFont, title, lang, extras);
                return;
            }

            // Every control except a group parent ends up as this widget dictionary, which serves
            // as both annotation and field entry.
            DictObject kid = new DictObject(xref);
            xref.Add(kid);

            // A text color default is used when no color is given; otherwise the color's PDF form
            // is appended to the appearance string.
            string defColor = baa.bgq.BRb();

            if (color != null)
            {
                defColor = color.ToPdfString();
            }

            // The same font name and scaled size as the form default, plus the color, so each
            // widget has its own appearance string.
            kid.Set(baa.bgq.RA(), new Str(baa.bgq.KV() + GetPSName(formFont) + baa.bgq.ba() + JString.ValueOf(formFont.size * currentPage.scale) + baa.bgq.sA() + defColor));
            kid.Set(baa.bgq.Rl(), new Name(baa.bgq.RM()));
            kid.Set(baa.bgq.pI(), new Name(baa.bgq.pi()));
            kid.Set(baa.bgq.Pw(), affRef2);
            kid.Set(baa.bgq.Ei(), new Int(4));

            // Rectangle corners are the translated top-left and bottom-right of position, giving
            // four reals in physical page coordinates.
            Array rect = new Array(xref);
            rect.Add(new Real(currentPage.TranslateToPhysicalX(position.x)));
            rect.Add(new Real(currentPage.TranslateToPhysicalY(position.y)));
            rect.Add(new Real(currentPage.TranslateToPhysicalX(position.x + position.width)));
            rect.Add(new Real(currentPage.TranslateToPhysicalY(position.y + position.height)));

            kid.Set(baa.bgq.qc(), rect);

            // A radio button gets two drawn states (1 and 2) and no name of its own; it inherits
            // the name from its parent.
            if (type == FormRadioButton)
            {
                // Each GetApObject call creates a new appearance object, so every button owns its
                // own streams.
                Ref radioDown = new Ref(GetApObject(width, height, type, 1, false, null, null, formFont).id, xref);
                Ref radioUp = new Ref(GetApObject(width, height, type, 2, false, null, null, formFont).id, xref);

                DictObject nObject = new DictObject(xref);
                kid.Set(baa.bgq.Rs(), nObject);

                // This state map draws the off state with state 1 and the value state with state
                // 2.
                DictObject ndObject = new DictObject(xref);
                ndObject.Set(baa.bgq.RS(), radioDown);
                ndObject.Set(value, radioUp);

                // Both entries of this map point to state 2, so either state uses the same picture
                // in this appearance set.
                DictObject nuObject = new DictObject(xref);
                nuObject.Set(baa.bgq.RS(), radioUp);
                nuObject.Set(value, radioUp);

                nObject.Set(baa.bgq.RT(), ndObject);
                nObject.Set(baa.bgq.qs(), nuObject);
                nObject.Set(baa.bgq.qL(), ndObject);

                // The current state is the button's value when checked and the off-state name
                // otherwise; it must match a key in the maps above.
                if (checked_)
                {
                    kid.Set(baa.bgq.Rt(), new Name(value));
                }
                else
                {
                    kid.Set(baa.bgq.Rt(), new Name(baa.bgq.RS()));
                }

                // When no parent was found the button stays unlinked; otherwise it is appended to
                // the parent's kids and points back to it.
                if (widget != null)
                {
                    ((Array)widget.Get(baa.bgq.pC())).Add(new Ref(kid.id, xref));
                    kid.Set(baa.bgq.pb(), new Ref(widget.id, xref));
                }
            }
            else
            {
                // Non-radio widgets carry their unique name directly.
                kid.Set(baa.bgq.Dz(), new Str(name));

                // Push and reset buttons get three appearances; the third reuses the radio state-1
                // drawing.
                if (type == FormButton || type == FormResetButton)
                {
                    DictObject chNObject = new DictObject(xref);
                    kid.Set(baa.bgq.Rs(), chNObject);
                    chNObject.Set(baa.bgq.qs(), new Ref(GetApObject(width, height, type, 1, false, null, null, formFont).id, xref));
                    chNObject.Set(baa.bgq.qL(), new Ref(GetApObject(width, height, type, 2, false, null, null, formFont).id, xref));
                    chNObject.Set(baa.bgq.RT(), new Ref(GetApObject(width, height, FormRadioButton, 1, false, null, null, formFont).id, xref));
                }
            }

            // A checkbox is a single widget with no parent, so its value, current state and stored
            // value are all set on it directly.
            if (type == FormCheckbox)
            {
                if (value == null || JString.IsEmpty(value))
                {
                    value = baa.bgq.BRa();
                }
                kid.Set(baa.bgq.Rv(), new Name(fieldType));
                kid.Set(baa.bgq.RU(), new Int(flags));

                Ref chckAscDown = new Ref(GetApObject(width, height, type, 1, false, null, null, formFont).id, xref);
                Ref chckAscUp = new Ref(GetApObject(width, height, type, 2, false, null, null, formFont).id, xref);

                DictObject chckNObject = new DictObject(xref);
                kid.Set(baa.bgq.Rs(), chckNObject);

                DictObject chckDObject = new DictObject(xref);
                chckDObject.Set(baa.bgq.RS(), chckAscDown);
                // The off state draws state 1 and the value state draws state 2, as with radio
                // buttons.
                chckDObject.Set(value, chckAscUp);

                chckNObject.Set(baa.bgq.RT(), chckDObject);

                // When unchecked, all three entries use the off-state name, so the stored value
                // and the drawn state agree.
                if (checked_)
                {
                    kid.Set(baa.bgq.Rt(), new Name(value));
                    kid.Set(baa.bgq.RR(), new Name(value));
                    kid.Set(baa.bgq.BRB(), new Name(value));
                }
                else
                {
                    kid.Set(baa.bgq.Rt(), new Name(baa.bgq.RS()));
                    kid.Set(baa.bgq.RR(), new Name(baa.bgq.RS()));
                    kid.Set(baa.bgq.BRB(), new Name(baa.bgq.RS()));
                }
            }
            else if (type == FormButton)
            {
                // Default on and off strings, replaced by the first two options when at least two
                // options are given.
                string bStateOn = baa.bgq.BRC();
                string bStatOff = baa.bgq.aWM();
                // For example options ["a","b"] make bStateOn "a" and bStatOff "b"; a single
                // option leaves both defaults.
                if (options != null && options.Size() > 1)
                {
                    bStateOn = options.Get(0).ToString();
                    bStatOff = options.Get(1).ToString();
                }
                // buttonType is built from bStatOff alone: 12 or 4 from the first test, plus 256
                // or 32 unless bStatOff equals baa.bgq.BRD(). With fewer than two options bStatOff
                // is the aWM() default, which the else-if matches unless BRc() matched first.
                int buttonType = 0;
                if (JString.EqualsIgnoreCase(baa.bgq.BRc(), bStatOff))
                {
                    buttonType = 12;
                }
                else if (JString.EqualsIgnoreCase(baa.bgq.aWM(), bStatOff))
                {
                    buttonType = 4;
                }
                if (!JString.EqualsIgnoreCase(baa.bgq.BRD(), bStatOff))
                {
                    if (JString.EqualsIgnoreCase(baa.bgq.ap(), bStatOff))
                    {
                        buttonType += 256;
                    }
                    else if (JString.EqualsIgnoreCase(baa.bgq.pp(), bStatOff))
                    {
                        buttonType += 32;
                    }
                }
                kid.Set(baa.bgq.TF(), new Name(baa.bgq.Pw()));
                kid.Set(baa.bgq.Rv(), new Name(fieldType));
                // 65536 is added to the flags of both push and reset buttons.
                kid.Set(baa.bgq.RU(), new Int(flags + 65536));

                DictObject directDict = new DictObject(xref);
                directDict.Set(baa.bgq.Rl(), new Name(baa.bgq.BRd()));
                directDict.Set(baa.bgq.qp(), new Name(baa.bgq.BRE()));
                directDict.Set(baa.bgq.BRe(), new Int(buttonType));

                // The nested dictionary carries bStateOn as a string, so the on value chosen above
                // is stored in the button's action dictionary.
                DictObject directEiDic = new DictObject(xref);
                directEiDic.Set(baa.bgq.Rg(), new Name(baa.bgq.BRF()));
                directEiDic.Set(baa.bgq.Ei(), new Str(bStateOn));
                directDict.Set(baa.bgq.Ei(), directEiDic);
                kid.Set(baa.bgq.UO(), directDict);
            }
            else if (type == FormResetButton)
            {
                // A reset button gets an empty dictionary under baa.bgq.SI() and an action
                // dictionary whose type name differs from that of the push button.
                DictObject subDict = new DictObject(xref);
                kid.Set(baa.bgq.TF(), new Name(baa.bgq.Pw()));
                kid.Set(baa.bgq.SI(), subDict);
                kid.Set(baa.bgq.Rv(), new Name(fieldType));
                kid.Set(baa.bgq.RU(), new Int(flags + 65536));
                DictObject uo = new DictObject(xref);
                uo.Set(baa.bgq.Rl(), new Name(baa.bgq.BRd()));
                uo.Set(baa.bgq.qp(), new Name(baa.bgq.BRf()));
                kid.Set(baa.bgq.UO(), uo);
            }
            else if (type == FormTextField || type == FormTextArea || type == FormPassword)
            {
                // Text areas add 4096 and password fields add 8192 to the flags; plain text fields
                // keep only the read-only bit.
                if (type == FormTextArea)
                {
                    flags += 4096;
                }
                else if (type == FormPassword)
                {
                    flags += 8192;
                }

                kid.Set(baa.bgq.qW(), new Int(align));
                kid.Set(baa.bgq.Rv(), new Name(fieldType));
                kid.Set(baa.bgq.RU(), new Int(flags));

                // A null value writes no value entries; the appearance is still created, with a
                // null value.
                if (value != null)
                {
                    kid.Set(baa.bgq.RR(), new Str(value));
                    kid.Set(baa.bgq.BRB(), new Str(value));
                }

                // The text appearance is drawn from the value, font, color and alignment, starting
                // at offset 0.
                Ref r = new Ref(CreateFieldAppearance(width, height, type, value, null, formFont, color, align, 0).id, xref);

                DictObject rsObject = new DictObject(xref);
                rsObject.Set(baa.bgq.RT(), r);
                kid.Set(baa.bgq.Rs(), rsObject);
            }
            else if (type == FormSignature)
            {
                kid.Set(baa.bgq.Rv(), new Name(fieldType));

                // Signature widgets get a fixed three-element array of 1s and reuse the radio
                // state-1 drawing as their only appearance.
                DictObject apDict = new DictObject(xref);
                Array array = new Array(xref);
                array.Add(new Int(1));
                array.Add(new Int(1));
                array.Add(new Int(1));
                apDict.Set(baa.bgq.BRG(), array);
                kid.Set(baa.bgq.BRg(), apDict);

                DictObject dObject = new DictObject(xref);

                dObject.Set(baa.bgq.RT(), new Ref(GetApObject(width, height, FormRadioButton, 1, false, null, null, formFont).id, xref));
                kid.Set(baa.bgq.Rs(), dObject);
            }
            else if (type == FormSelectList || type == FormSelectCombo)
            {
                // Multiselect adds 2097152 and a combo adds 131072, so a multiselect combo carries
                // both.
                flags += (multiselect) ? 2097152 : 0;
                if (type == FormSelectCombo)
                {
                    flags += 131072;
                }

                Array i = new Array(xref);

                kid.Set(baa.bgq.Rv(), new Name(fieldType));
                kid.Set(baa.bgq.RU(), new Int(flags));

                DictObject dc = new DictObject(xref);
                Array bbArray = new Array(xref);
                bbArray.Add(new Int(1));
                bbArray.Add(new Int(1));
                bbArray.Add(new Int(1));
                dc.Set(baa.bgq.BRG(), bbArray);
                kid.Set(baa.bgq.BRg(), dc);
                Array opt = new Array(xref);
                kid.Set(baa.bgq.BRH(), opt);
                PdfObject def = null;
                int first = -1;
                int k = 0;

                // Builds the option pairs and collects selected indices. For options A, B and C
                // with B and C selected, multiselect gives indices [1,2], a value of [B,C] and
                // first = 1, while single select gives [1], B and 1.
                Iterator<TargetRenderContext.Option> optionIterator = options.Iterator();
                while (optionIterator.HasNext())
                {
                    TargetRenderContext.Option option = optionIterator.Next();
                    string t = option.GetText();
                    string x = option.GetValue();
                    // An option without its own value uses its text as its export value.
                    string opValue = (x == null) ? t : x;

                    Array optArray = new Array(xref);
                    optArray.Add(new Str(opValue));
                    optArray.Add(new Str(t));
                    opt.Add(optArray);

                    // Only selected options affect the indices, value and first; k counts every
                    // option, so indices are positions in opt.
                    if (option.IsSelected())
                    {
                        // The value starts as one string and becomes an array once a second
                        // selection appears; later selections append to that array.
                        if (multiselect)
                        {
                            i.Add(new Int(k));
                            if (def == null)
                            {
                                def = new Str(opValue);
                            }
                            else if (def is Array)
                            {
                                ((Array)def).Add(new Str(opValue));
                            }
                            else
                            {
                                Array array = new Array(xref);
                                array.Add(def);
                                array.Add(new Str(opValue));
                                def = array;
                            }
                        }
                        else
                        {
                            // In single select only the first selected option is kept; later
                            // selected options are ignored.
                            if (i.Size() == 0)
                            {
                                i.Add(new Int(k));
                            }
                            if (def == null)
                            {
                                def = new Str(opValue);
                            }
                        }
                        // first keeps the lowest selected index and stays -1 when none is
                        // selected.
                        if (first < 0)
                        {
                            first = k;
                        }
                    }
                    k++;
                }

                if (def != null)
                {
                    kid.Set(baa.bgq.RR(), def);
                    kid.Set(baa.bgq.BRB(), def);
                }

                kid.Set(baa.bgq.qq(), i);

                if (align != 0)
                {
                    kid.Set(baa.bgq.qW(), new Int(align));
                }

                // A top index is written only when the first selection is beyond the visible rows:
                // with size 4, first = 5 writes 5, while first = 2 writes nothing.
                if (first > 0 && first >= size)
                {
                    kid.Set(baa.bgq.BRh(), new Int(first));
                }

                // The appearance scrolls by the same rule, starting at first when the top index
                // was written and at 0 otherwise.
                Ref r = new Ref(CreateFieldAppearance(width, height, type, null, options, formFont, color, align, (first > 0 && first >= size) ? first : 0).id, xref);

                DictObject rsObject = new DictObject(xref);
                rsObject.Set(baa.bgq.RT(), r);
                kid.Set(baa.bgq.Rs(), rsObject);
            }

            // The widget is listed both in the form fields and in the current page's annotations,
            // so it appears in the form and on that page.
            fields.Add(new Ref(kid.id, xref));

            currentPage.GetAnnotationsArray().Add(new Ref(kid.id, xref));

            // Each widget takes the next page structure id and then opens a form structure node
            // with the title, language and extras.
            kid.AddEntry(baa.bgq.rf(), new Int(pageStructIdCounter++));
            StartFormStructNode(kid, title, null, lang, (float)position.width, (float)position.height, extras);
        }

        /// <summary>
        /// Builds the field font name from the font's PostScript name plus a style suffix; only one
        /// suffix applies, bold-italic being checked before bold or italic alone.
        /// </summary>
        private string GetPSName(CachedFontMetrics formFont)
        {
            Font f = formFont.GetFm().GetFont();
            string s = baa.bgq.M();
            if (f.IsBold() && f.IsItalic())
            {
                s += baa.bgq.Bce();
            }
            else if (f.IsBold())
            {
                s += baa.bgq.Bcd();
            }
            else if (f.IsItalic())
            {
                s += baa.bgq.BcE();
            }
            // Both the appearance strings and RegisterFont use this name, so the resource key
            // matches the font named in each field.
            return (f.GetPSName() + s);
        }

        /// <summary>
        /// Adds the font used by cm to the form's resource font dictionary under its
        /// PostScript-style name, if it is not there yet.
        /// </summary>
        private void RegisterFont(DictObject acroForm, CachedFontMetrics cm)
        {
            // Fonts not yet known under this alias are skipped, so nothing is registered for them.
            PdfFontObject font = fonts.Get(cm.GetAlias());
            if (font == null)
            {
                return;
            }

            try
            {
                // Each level may be stored directly or by reference, so both the resources and
                // their font dictionary are resolved through xref; if either is missing or not a
                // dictionary, nothing is added.
                Obj drobj = acroForm.Get(baa.bgq.SI()) == null ? null : xref.FetchIfRef(acroForm.Get(baa.bgq.SI()));
                if (!(drobj is DictObject))
                {
                    return;
                }

                Obj fontDict = ((DictObject)drobj).Get(baa.bgq.So()) == null ? null : xref.FetchIfRef(((DictObject)drobj).Get(baa.bgq.So()));
                if (!(fontDict is DictObject))
                {
                    return;
                }

                string psName = GetPSName(cm);

                // An existing entry is kept, so repeated calls with the same font add it once.
                if (((DictObject)fontDict).Get(psName) == null)
                {
                    DictObject ft = font;
                    // TrueType fonts with loaded tables that are neither CFF nor decorative get a
                    // separate form-field font object; others reuse the page font object.
                    if (font is PdfTrueTypeFontObject tt && cm.tt != null && !cm.tt.cff && !cm.tt.decoFont)
                    {
                        ft = new PdfFormFieldFontObject(xref, tt, cm, psName);
                        xref.Add(ft);
                    }

                    ((DictObject)fontDict).Set(psName, new Ref(ft.id, xref));
                }
            }
            catch (InvalidPdfFileFormatException e)
            {
                JThrowable.PrintStackTrace((Exception)e);
            }
        }
    }
}
