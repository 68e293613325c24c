using System;
using RallaLix.Engine.Html.Doc.Css;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Render;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Parser;
using RallaLix.Engine.Pdf.Encryption;
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Html.Doc.Render;


public sealed class BookmarkRenderer : BlockRenderer, InlineItem
{
	/// <param name="element">Element</param>
	public BookmarkRenderer(Element element) : base(element)
	{
	}

	/// <summary>Layout the children of this block of computed CSS style for this node.</summary>
	/// <param name="phase">- which phase of reflow we are performing.</param>
	/// <returns>A return status composite with any resize events).</returns>
	public override RStatus Layout(Renderer.ReflowPhase? phase)
	{
		Context context = GetContext();
		// The trimmed name is registered as a link target during layout, before Render adds the
		// bookmark pointing at it.
		string name = JString.Trim(element.Style().GetAttributeValue(CssConstants.NAME, string.Empty));
		((TargetRenderContext)context).RegisterLink(name);
		return base.Layout(phase);
	}

	/// <summary>Render one renderer tree</summary>
	/// <returns>An enum status indicating various things to the layout.</returns>
	public override RStatus Render()
	{
		TargetRenderContext trContext = (TargetRenderContext)GetContext();
		/* Within the tree we want to bookmark, find the first ancestor bookmark
		element that has a custom "depth" (relative to its sibling and ancestor nesting).
		Do not go beyond 6 levels deep. */
		int depth = element.Style().GetIntAttributeValue(HtmlConstants.BOOKMARK_STRUCTURAL_LEVEL, 0);
		if (depth < 1 || depth > 6)
		{
			depth = 1;
			Element decendingElement = element.GetParent();
			while (decendingElement != null)
			{
				// Each enclosing bookmark adds one level, or its own explicit level, where the
				// climb stops. Example: a parent set to level 2 gives 3. The result is capped at
				// 6.
				if (decendingElement.GetTag() == HtmlConstants.BOOKMARK)
				{
					int lastMarkDepth = decendingElement.Style().GetIntAttributeValue(HtmlConstants.BOOKMARK_STRUCTURAL_LEVEL, 0);
					if (lastMarkDepth > 0)
					{
						depth += lastMarkDepth;
					}
					else
					{
						depth++;
					}
					if (depth > 6)
					{
						depth = 6;
						break;
					}
					if (lastMarkDepth > 0)
					{
						break;
					}
				}
				decendingElement = decendingElement.GetParent();
			}
		}
		string label = element.Style().GetAttributeValue(HtmlConstants.BOOKMARK_LABEL, string.Empty);
		string destination = JString.Trim(element.Style().GetAttributeValue(CssConstants.NAME, string.Empty));
		// A cryptography failure while adding the outline entry is only logged, and the bookmark's
		// content still renders.
		try
		{
			trContext.AddBookmark(depth, label, destination, this);
		}
		catch (CryptographyException e)
		{
			JThrowable.PrintStackTrace((Exception)e);
		}
		return base.Render();
	}
}
