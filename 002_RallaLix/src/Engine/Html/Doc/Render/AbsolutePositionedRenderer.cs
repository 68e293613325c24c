/*
 * Places a wrapped box renderer at an offset built from an optional anchor renderer's position and
 * four style lengths of the box's element. Each pass (render, page-break search, page-break
 * alignment and the print check) pushes one or more container offsets onto the shared Context,
 * hands off to the wrapped renderer, then pops the same number, so every enter must stay paired
 * with an exit. The constructor gives the wrapped renderer the same parent and links it back
 * through its abb field. Layout is the only place zindex gets its value.
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Doc.Css;
using RallaLix.Engine.Html.Doc;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Html.Doc.Render.To;

namespace RallaLix.Engine.Html.Doc.Render
{
	public class AbsolutePositionedRenderer : Renderer {

		/// <summary>
		/// The wrapped box. It shares this wrapper's parent and can reach the wrapper again through
		/// its abb field.
		/// </summary>
		public BoxRenderer renderer;

		/// <summary>
		/// Set through AddPositionAnchor. When it has a row, its vertical position and x give the
		/// starting offset in GetPositionOffset.
		/// </summary>
		public AnchorRenderer positionAnchor;

		/// <summary>
		/// Read from the element's style during Layout, with 0 as the default. AnchorRenderer
		/// refuses to defer rendering when it is negative.
		/// </summary>
		public int zindex;

		/// <summary>
		/// The base gets a null element, so element-based work goes through the wrapped renderer.
		/// The document flag is set only when both the element and its document exist.
		/// </summary>
		public AbsolutePositionedRenderer(BoxRenderer renderer, BoxRenderer parent) 
                : base(null)
        {
			SetParent(parent);
			renderer.SetParent(parent);
			renderer.abb = this;
			this.renderer = renderer;
			if (renderer.GetElement() != null && renderer.GetElement().GetDocument() != null) {
				renderer.GetElement().GetDocument().hasAbsPositioned = true;
			}
			
		}

		/// <summary>
		/// The cast assumes the current context is a TargetRenderContext. ExitContainer pops the
		/// offset pushed by EnterPositionContainer.
		/// </summary>
		public override RStatus Render() {
			TargetRenderContext context = (TargetRenderContext) GetContext();
			EnterPositionContainer();
			RStatus renderStatus = renderer.Render();
			context.ExitContainer();
			return renderStatus;
		}

        /// <summary>
        /// Returns true without touching the context when no renderer is wrapped. Otherwise it
        /// pushes two containers, a vertical shift and then the position offset, and pops both
        /// after the wrapped check.
        /// </summary>
        public override bool DoesNotPrintToPage()
        {
            Context ctx = GetContext();
            if (renderer == null)
            {
                return true;
            }
            int yi = GetAbsVerticalPosition();
            float yOffset = ctx.GetAbsYOffset();
            // Shifts by the absolute vertical position minus the context's current absolute Y
            // offset, so the box is measured from the page rather than from the enclosing
            // container.
            LayoutPoint abspos = new LayoutPoint(0, (yi - yOffset));
            ctx.EnterContainer(abspos);
            EnterPositionContainer();

            bool value = renderer.DoesNotPrintToPage();
            ctx.ExitContainer();
            ctx.ExitContainer();

            return value;
        }

        public override RStatus Layout(Renderer.ReflowPhase? phase) {
			RStatus layoutStatus = renderer.Layout(phase);
			// Read after the wrapped layout finishes, so zindex is only current once Layout has
			// run.
			zindex = renderer.element.Style().GetIntAttributeValue(baa.bgq.agz(), 0);
			return layoutStatus;
		}

		public override RStatus FindAutoPageBreaks(List<Context.PageBreakRef> pbreaks, int top, int height) {
			Context context = GetContext();
                int ay = GetAbsVerticalPosition();
                    float yOffset = context.GetAbsYOffset();
            // With an anchor present, the page's horizontal offset is cancelled so the wrapped box
            // is measured from the page's left edge; without one no horizontal shift is applied.
            LayoutPoint abspos = new LayoutPoint(positionAnchor == null ? 0 : -context.GetOffsetOnPage().X(), (ay - yOffset));
			context.EnterContainer(abspos);

			RStatus renderStatus = renderer.FindAutoPageBreaks(pbreaks, top, height);
			context.ExitContainer();
			return renderStatus;
		}

		private void EnterPositionContainer() {
			GetContext().EnterContainer(GetPositionOffset());
		}

		/// <summary>
		/// Starts from the anchor's position when the anchor has a row, or (0,0) otherwise. Four
		/// style lengths then override it in turn whenever they are not auto: mb replaces the x set
		/// from Lg, and Mm replaces the y set from Mn. All four resolve against the container
		/// width, the vertical ones included.
		/// </summary>
		private LayoutPoint GetPositionOffset() {
			Context context = GetContext();
			float containerWidth = context.GetContainerWidth();
			float x = 0;
			float y = 0;
			if (positionAnchor != null && positionAnchor.row != null) {
				y = positionAnchor.GetAbsVerticalPosition() - context.GetAbsYOffset();
				x = positionAnchor.x;
			}

			Length styleAttribute = renderer.element.Style().GetLengthAttributeValue(baa.bgq.Lg());
			if (!styleAttribute.IsAuto()) {
				// Worked example: parent content width 400 plus padding 10 and 10 gives 420; with
				// an outer width of 100 and a resolved value of 20, x = 420 - 100 - 20 = 300.
				float num = renderer.GetParent().contentWidth + renderer.GetParent().PaddingLeft() + renderer.GetParent().PaddingRight();
				int value = Length.ComputeIntValue(styleAttribute, containerWidth, renderer.element);
				x = num - renderer.GetOuterWidth() - value;
			}

			styleAttribute = renderer.element.Style().GetLengthAttributeValue(baa.bgq.Mn());
			if (!styleAttribute.IsAuto()) {
				float num2;
					// The vertical counterpart of the Lg case, measured from the parent's height
					// plus its top and bottom padding.
					num2 = renderer.GetParent().height + renderer.GetParent().PaddingTop() + renderer.GetParent().PaddingBottom();
				int value2 = Length.ComputeIntValue(styleAttribute, containerWidth, renderer.element);
				y = num2 - renderer.GetOuterHeight() - value2;
			}

			styleAttribute = renderer.element.Style().GetLengthAttributeValue(baa.bgq.mb());
			if (!styleAttribute.IsAuto()) {
					x = Length.ComputeIntValue(styleAttribute, containerWidth, renderer.element);
			}

			styleAttribute = renderer.element.Style().GetLengthAttributeValue(baa.bgq.Mm());
			if (!styleAttribute.IsAuto()) {
					y = Length.ComputeIntValue(styleAttribute, containerWidth, renderer.element);
			}

			return new LayoutPoint(x, y);
		}

		/// <summary>
		/// Recomputes the whole offset on each call and truncates it to an int.
		/// </summary>
		public override int GetAbsVerticalPosition() {
			return JavaCast.ToInt((double) GetPositionOffset().Y());
		}

		public override int GetAbsHorizontalPosition() {
			return JavaCast.ToInt((double) GetPositionOffset().X());
		}

		/// <summary>
		/// The two lengths are resolved against a base of 0 instead of the container width. The
		/// wrapped renderer's dump follows, one indent level deeper.
		/// </summary>
		public override StringBuilder Dump(int mode, int indent) {
			StringBuilder builder = new StringBuilder(GetIndent(indent).ToString());
			int computeIntValue = Length.ComputeIntValue(renderer.element.Style().GetLengthAttributeValue(baa.bgq.mb()), 0f, renderer.element);
			int computeIntValue2 = Length.ComputeIntValue(renderer.element.Style().GetLengthAttributeValue(baa.bgq.Mm()), 0f, renderer.element);
			builder.Append(baa.bgq.BLJ() + JString.ValueOf(computeIntValue) + baa.bgq.Ba() + JString.ValueOf(computeIntValue2) + baa.bgq.KW());
			builder.Append(renderer.Dump(mode, indent + 1));
			return builder;
		}

		public override string ToString() {
			return baa.bgq.BLj() + renderer.ToString() + baa.bgq.eQ();
		}

		public virtual void AddPositionAnchor(AnchorRenderer positionAnchor) {
			this.positionAnchor = positionAnchor;
		}

		/// <summary>
		/// Applies the same vertical shift as DoesNotPrintToPage, but without the position
		/// container.
		/// </summary>
		public virtual void AlignContentToPageBreaks(Context.PageBreakRef pbObj) {
			TargetRenderContext context = (TargetRenderContext) GetContext();
                int ay = GetAbsVerticalPosition();
                    float yOffset = context.GetAbsYOffset();
            LayoutPoint abspos = new LayoutPoint(0, (ay - yOffset));
			context.EnterContainer(abspos);
			renderer.AlignContentToPageBreaks(pbObj);
			context.ExitContainer();
		}
	}
}
