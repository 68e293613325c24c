/*
 * Lays out flex containers through the block renderer and caches the container width of the last
 * successful layout, so later Layout or ReLayout calls with the same width return early. Item
 * height follows the parent's align-items value.
 */
namespace RallaLix.Engine.Html.Doc.Render
{
	/// <summary>Renderer for flexbox elements.</summary>
	public class FlexboxRenderer : BlockRenderer
	{
		/// <summary>
		/// Container width from the last successful layout or relayout, which Layout and ReLayout
		/// compare against to skip repeated work.
		/// </summary>
		public float lastRelayoutBase;

		public FlexboxRenderer (RallaLix.Engine.Html.Doc.Elements.Element element) : base(element)
		{
			this.lastRelayoutBase = -163840f;
		}

		protected internal override bool IsFlexibleBox()
		{
			return true;
		}

		public override RallaLix.Engine.Html.Doc.Render.To.RStatus Layout(Renderer.ReflowPhase? phase)
		{
			float base_ = (float)RallaLix.Java.Lang.JavaCast.ToInt((double)this.GetContext().GetContainerWidth()
				);
			if (phase.GetValueOrDefault() != Renderer.ReflowPhase.MaxWidth && this.maxWidth == -32768)
			{
				this.GetMaxWidth(base_);
				this.lastRelayoutBase = -163840f;
			}
			// The Special, ApplyComputed and AlignPercentual phases run layout even when the width
			// is unchanged.
			if (base_ == this.lastRelayoutBase && phase.GetValueOrDefault() != Renderer.ReflowPhase.Special &&
				 phase.GetValueOrDefault() != Renderer.ReflowPhase.ApplyComputed && phase.GetValueOrDefault() != Renderer.ReflowPhase.AlignPercentual
				)
			{
				return RallaLix.Engine.Html.Doc.Render.To.RStatus.OK;
			}
			if (phase != Renderer.ReflowPhase.MinWidth)
			{
				this.lastRelayoutBase = -163840f;
			}
			else
			{
				this.lastRelayoutBase = -163840f;
			}
			RallaLix.Engine.Html.Doc.Render.To.RStatus status = base.Layout(phase);
			// The width is cached only on an OK status, so a failed layout runs again on the next
			// call.
			if ((object)status == (object)RallaLix.Engine.Html.Doc.Render.To.RStatus.OK)
			{
				this.lastRelayoutBase = base_;
			}
			return status;
		}

		public override void ReLayout(float base_)
		{
			if (base_ == this.lastRelayoutBase)
			{
				return;
			}
			base.ReLayout(base_);
			this.lastRelayoutBase = base_;
		}

		public override int GetMinWidth(float base_)
		{
			return base.GetMinWidth(base_);
		}

		public override void SetOuterHeight(int height)
		{
			RallaLix.Engine.Html.Doc.Style.ItemPosition? alignment = this.GetParent().Style().AlignItems();
			// For align-items other than stretch or normal, the item keeps its content height.
			// Otherwise it takes the given outer height minus its vertical extent.
			if (alignment.GetValueOrDefault() != RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionStretch
				 && alignment.GetValueOrDefault() != RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionNormal)
			{
				this.height = RallaLix.Java.Lang.JavaCast.ToInt((double)this.contentHeight);
				return;
			}
			this.height = height - this.VerticalExtent();
		}
	}
}
