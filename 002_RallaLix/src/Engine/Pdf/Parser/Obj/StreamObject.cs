/*
 * Models a parsed PDF stream object: the entries of a DictObject paired with a stream body, with
 * the body linked back to this dictionary. Equality compares the /Length values, the dictionary
 * entries and the stream bodies. Write serializes the object, rewriting /Length to the byte count
 * actually written.
 */
using System;
using System.Text;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Security;
using RallaLix.Java.Util;
using RallaLix.Engine.Pdf.Cos;
using RallaLix.Engine.Pdf.Parser.Stream;

namespace RallaLix.Engine.Pdf.Parser.Obj {
	public sealed class StreamObject : DictObject {

		public RallaLix.Engine.Pdf.Parser.Stream.Stream stream;
		
		/// <summary>
		/// The given dictionary's entries collection is assigned, not rebuilt. A non-null stream
		/// gets this object as its dict.
		/// </summary>
		public StreamObject(DictObject dictionary, RallaLix.Engine.Pdf.Parser.Stream.Stream stream) : base(dictionary.xref) {
			entries = dictionary.entries;
			if (stream != null) {
				this.stream = stream;
				stream.dict = this;
			}
		}
		
		/// <summary>
		/// /Length values are resolved through each side's xref and must be equal and present. Any
		/// exception, such as a /Length that is not an Int, makes the result false.
		/// </summary>
		public override bool Equals(object o) {
			try {
				if (o is StreamObject) {
					StreamObject oo = (StreamObject) o;
					
					PdfObject lengthA = Get("Length");
					PdfObject lengthB = oo.Get("Length");
					Int ln1 = (Int) xref.FetchIfRef(lengthA);
					Int ln2 = (Int) oo.xref.FetchIfRef(lengthB);
					
					if (ln1 == null || ln2 == null || ln1.value != ln2.value) {
						return false;
					}
					
					if (!base.Equals(oo)) {
						return false;
					}
					
					if (!stream.Equals(oo.stream)) {
						return false;
					}
				} else {
					return false;
				}
				return true;
			} catch (System.Exception) {
			}
			return false;
		}
		
		public override int GetHashCode() {
			return base.GetHashCode() ^ (stream == null ? 0 : JObject.HashCodeOf(stream));
		}
		
		/// <summary>
		/// Unlike the constructor, this does not set the stream's dict back-reference.
		/// </summary>
		public void SetStream(RallaLix.Engine.Pdf.Parser.Stream.Stream stream) {
			this.stream = stream;
		}
		
		public override string ToString() {
			return base.ToString() + " stream\u2026";
		}
		
		public void Write(CountingStream out_, PdfDoc doc, long length) {
		}
		
		/// <summary>
		/// Renumbered objects record their offset and write a header using the new number and
		/// generation. /Length is updated in place when its entry has type 7, and otherwise
		/// replaced, so 120 output bytes give /Length 120. id is cleared during base.Write so the
		/// dictionary does not write a second header, and it is restored before endobj is written.
		/// </summary>
		public override void Write(CountingStream out_, PdfDoc doc, HashMap<int?, long?> objects, int num, int gen) {
			if (id != null && id.newNum > 0) {
				int? obj = JInteger.ValueOf(id.newNum);
				StoreOffset(obj, out_, objects);
				out_.Write(JString.GetBytes(id + PdfTokens.OBJ_OPEN, StandardCharsets.ISO_8859_1));
				num = id.newNum;
				gen = id.newGen;
			}
			sbyte[] outStreamContents = stream != null ? stream.GetRawBytes() : new sbyte[0];
			// When the document has newEncrypt set, the bytes of a renumbered object are passed
			// through it, keyed by the new number with generation 0.
			if (doc.xref.newEncrypt != null && id != null && id.newNum > 0) {
				outStreamContents = doc.xref.newEncrypt.DecryptBuffer(id.newNum, 0, outStreamContents);
			}
			if (stream != null) {
				int length = outStreamContents.Length;
				Int lengthObj = null;

				Obj lengthObjTmp = Get("Length");
				if (lengthObjTmp != null && lengthObjTmp.GetType() == 7) {
					lengthObj = (Int) lengthObjTmp;
				}

				if (lengthObj != null) {
					lengthObj.value = length;
				} else {
					Set("Length", new Int(length));
				}
			}

			Id tmp = id;
			//set id to null so that dictionary doesn't rewrite the object def
			id = null;
			base.Write(out_, doc, objects, num, gen);
			out_.Write(JString.GetBytes(" stream\n", StandardCharsets.ISO_8859_1));
			out_.Write(outStreamContents);
			out_.Write(JString.GetBytes("\nendstream", StandardCharsets.ISO_8859_1));
			id = tmp;
			if (id != null && id.newNum > 0) {
				out_.Write(JString.GetBytes(PdfTokens.ENDOBJ_NL, StandardCharsets.ISO_8859_1));
			}
		}
		
		public override int GetType() {
			return 11;
		}

		/// <summary>
		/// A stream contributes no page objects, so an empty list is returned.
		/// </summary>
		public override List<PdfObject> GetPageObjects() {
			return new ArrayList<PdfObject>();
		}
	}

}
