/*
 * Builds the structure tree for tagged output and writes the tokens that bracket marked content in
 * the current page stream. InitStructNodeRoot runs once and creates the root dictionary, a
 * mark-info dictionary, the nums holder kept in currentStructElement, and a document element. It
 * pushes the root and then the document element onto structElementStack. AddMarkedContentReference
 * then attaches each mcid to whichever element is on top of that stack, and records a reference to
 * that element under the current page's structID. The begin and end methods print fixed token
 * sequences to currentPage and leave the tree unchanged.
 */
using RallaLix.Awt;
using RallaLix.Engine.Cache;
using RallaLix.Engine.Cache.Img;
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Html;
using RallaLix.Engine.Html.Doc;
using static RallaLix.Engine.Html.Doc.Render.To.Context;
using RallaLix.Engine.Pdf;
using RallaLix.Engine.Pdf.Parser;
using RallaLix.Engine.Pdf.Parser.Obj;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Lang.Ref;
using RallaLix.Java.Lang.Reflect;
using RallaLix.Java.Net;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Nio.File;
using RallaLix.Java.Security.Cert;
using RallaLix.Java.Text;
using RallaLix.Java.Util;
using RallaLix.Java.Util.Concurrent;
using System;
using System.Collections;
using Array = RallaLix.Engine.Pdf.Parser.Obj.Array;

namespace RallaLix.Engine.Pdf.Builder
{
	/// <summary> This is yet another wrapper for the parser's native types to simplify creating PDF constructs.</summary>
	public sealed partial class PdfDocumentBuilder:PdfDoc
	{
		private void  AddMarkedContentReference(int mcid, bool flag)
		{
			// A negative mcid records nothing, and the structure tree is not created by this call.
			if (mcid < 0)
			{
				return ;
			}
			// Guarantees the stack holds at least the root and document element before Peek.
			InitStructNodeRoot();
			DictObject element = structElementStack.Peek();
			// The kids array is created on demand, so the first mcid given to an element also
			// attaches the array to it.
			Array kids = (Array) element.Get(baa.bgq.re());
			if (kids == null)
			{
				kids = new Array(xref);
				element.Set(baa.bgq.re(), kids);
			}
			kids.Add(new Int(mcid));
			// nums holds alternating pairs: an Int page structID followed by an Array of element
			// references, and GetFollowing returns the value after a key. For example, structID 3
			// and an empty nums yields [3, []], and the reference is added to that new array.
			Array nums = (Array) currentStructElement.Get(baa.bgq.rB());
			Int key = new Int(currentPage.structID);
			Array pageRefs = (Array) nums.GetFollowing(key);
			if (pageRefs == null)
			{
				nums.Add(key);
				pageRefs = new Array(xref);
				nums.Add(pageRefs);
			}
			// mcidCounter is the same Int object stored in the root, so raising it here updates
			// the root. It stays one above the largest structID seen: structID 4 with a counter of
			// -1 makes it 5.
			if (currentPage.structID + 1 > mcidCounter.value)
			{
				mcidCounter.value = currentPage.structID + 1;
			}
			// Each call appends a reference, so an element given several mcids on one page appears
			// that many times in the page's array.
			Ref elementRef = new Ref(element.id, xref);
			pageRefs.Add(elementRef);
		}

		private void PopStructElement()
		{
			// Before InitStructNodeRoot has run there is nothing to pop.
			if (structElementStack == null)
			{
				return ;
			}
			structElementStack.Pop();
			DictObject top = structElementStack.Peek();
			// An element carrying the baa.bgq.BSE() entry loses that entry and is popped as well.
			// The recursion repeats while each newly exposed top carries the entry.
			if (top.Get(baa.bgq.BSE()) != null)
			{
				top.Remove(baa.bgq.BSE());
				PopStructElement();
			}
		}

		/// <seealso cref="http://openpreservation.org/blog/2012/04/19/fixing-real-world-pdfs-pdfbox-and-pdftk/">
		/// </seealso>
		public void EnsureStructTreeRoot()
		{
			InitStructNodeRoot();
		}

		protected internal void InitStructNodeRoot()
		{
			// Only the first call builds the tree. currentPage must already be set, because its id
			// is stored in the document element.
			if (structElementStack == null)
			{
				structElementStack = new Stack<DictObject>();
				DictObject structTreeRoot = null;
				structTreeRoot = new DictObject(xref);
				xref.Add(structTreeRoot);
				structTreeRoot.Set(baa.bgq.Rl(), new Name(baa.bgq.rb()));
				rootObj.Set(baa.bgq.rb(), new Ref(structTreeRoot.id, xref));
				DictObject markInfo = new DictObject(xref);
				markInfo.Set(baa.bgq.xR(), new Bool(true));
				markInfo.Set(baa.bgq.BSm(), new Bool(false));
				rootObj.Set(baa.bgq.xr(), markInfo);
				currentStructElement = new DictObject(xref);
				Array nums = new Array(xref);
				currentStructElement.Set(baa.bgq.rB(), nums);
				structTreeRoot.Set(baa.bgq.rC(), currentStructElement);
				// Starts at -1 so the first AddMarkedContentReference raises it to that page's
				// structID + 1.
				mcidCounter = new Int(- 1);
				structTreeRoot.Set(baa.bgq.ra(), mcidCounter);
				DictObject documentElement = new DictObject(xref);
				xref.Add(documentElement);
				documentElement.Set(baa.bgq.Rl(), new Name(baa.bgq.rE()));
				documentElement.Set(baa.bgq.qp(), new Name(baa.bgq.BSN()));
				documentElement.Set(baa.bgq.Pw(), new Ref(structTreeRoot.id, xref));
				documentElement.Set(baa.bgq.rD(), new Ref(currentPage.id, xref));
				Array kids = new Array(xref);
				kids.Add((Obj) new Ref(documentElement.id, xref));
				structTreeRoot.Set(baa.bgq.re(), kids);
				// The document element ends up on top, so mcids go to it until other elements are
				// pushed.
				structElementStack.Push(structTreeRoot);
				structElementStack.Push(documentElement);
			}
		}

		private void  BeginMarkedContent(RallaLix.Engine.Html.Doc.Render.To.Context.StructTag? tag, int mcid, System.String text)
		{
			// Tags rejected by IsContentToMark print nothing. Otherwise the tag, the mcid and,
			// when text is non-null, the text wrapped in two fixed tokens are printed before the
			// closing token.
			if (IsContentToMark(tag))
			{
				currentPage.Print(baa.bgq.KV());
				currentPage.Print(tag.ToString());
				currentPage.Print(baa.bgq.Sm());
				currentPage.Print(baa.bgq.BSn() + mcid);
				if (text != null)
				{
					currentPage.Print(baa.bgq.BSO() + text + baa.bgq.eq());
				}
				currentPage.Print(baa.bgq.Bpu());
			}
		}

		private void  BeginArtifact(RallaLix.Engine.Html.Doc.Render.To.Context.StructTag? tag)
		{
			currentPage.Print(baa.bgq.KV());
			currentPage.Print(RallaLix.Engine.Html.Doc.Render.To.Context.StructTag.Artifact.ToString());
			currentPage.Print(baa.bgq.Sm());
			// The printed tag is always Artifact, and the passed tag is written after the
			// baa.bgq.BSo() token.
			currentPage.Print(baa.bgq.BSo() + tag);
			currentPage.Print(baa.bgq.Bpu());
		}

		/// <summary>
		/// True only for Span, Figure, Formula, Note and Link; null and every other tag give false.
		/// </summary>
		protected internal bool IsContentToMark(RallaLix.Engine.Html.Doc.Render.To.Context.StructTag? type)
		{
			return type == RallaLix.Engine.Html.Doc.Render.To.Context.StructTag.Span || type == RallaLix.Engine.Html.Doc.Render.To.Context.StructTag.Figure || type == RallaLix.Engine.Html.Doc.Render.To.Context.StructTag.Formula || type == RallaLix.Engine.Html.Doc.Render.To.Context.StructTag.Note || type == RallaLix.Engine.Html.Doc.Render.To.Context.StructTag.Link;
		}

		private void  EndMarkedContent()
		{
			currentPage.Print(baa.bgq.BSP());
			currentPage.Print(baa.bgq.BY());
		}

		private void  EndMarkedContent(RallaLix.Engine.Html.Doc.Render.To.Context.StructTag? tag, int mcid)
		{
			// Prints the mcid after its own prefix, then the same final token as the other end
			// methods.
			currentPage.Print(baa.bgq.BSp() + mcid);
			currentPage.Print(baa.bgq.BY());
		}

		private void  EndArtifact(RallaLix.Engine.Html.Doc.Render.To.Context.StructTag? tag)
		{
			currentPage.Print(baa.bgq.BSQ());
			currentPage.Print(baa.bgq.BY());
		}

		public void  SetEncryptionMethod(int encryptionMethod)
		{
			this.encryptionMethod = encryptionMethod;
		}
	}
}
