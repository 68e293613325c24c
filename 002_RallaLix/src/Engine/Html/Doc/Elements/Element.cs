/*
 * Element contract shared by layout and rendering. It covers style, font metrics, line height and
 * borders, and navigating and changing the element tree. It also collects child flow for a render
 * context, turns style objects into Length values and substitutes page, total and
 * table-of-contents placeholders. The rest are queries for positioning, floats, alignment, white
 * space and text direction.
 */
using RallaLix.Engine.Css;
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Html.Parser;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Doc.Elements;

public interface Element : HtmlElement
{
	Context GetContext();

	int GetNestedContentLength();

	HtmlTag GetTag();

	Style Style();

	CachedFontMetrics GetFontMetrics();

	float GetLineHeight();

	float GetFontSize();

	float GetRemBase();

	BoxLengths GetBorders();

	bool HasBorders();

	Document GetDocument();

	int GetIndex(Element child);

	Element PreviousSibling();

	/// <summary>
	/// Hides HtmlElement.GetParent with a BranchElement return type, as GetChildAt below hides its
	/// counterpart with an Element return type. An implementing class cannot satisfy both members
	/// of a pair with one method, so one of each pair needs an explicit interface implementation.
	/// </summary>
	BranchElement GetParent();

	BranchElement GetBlock();

	void AddChild(Element child);

	Element GetChildAt(int index);

	Element GetPrevChild(Element element);

	int GetChildCount();

	bool HasChildTags();

	List<Element> GetChildren();

	List<Element> GetChildrenFlow(List<Element> flow, TargetRenderContext ctx);

	void RemoveEmptyInlineChildElements();

	ContentElement GetLastContentElementOfBlock();

	bool IsLeaf();

	Length GetLogicalWidth();

	LengthFactory GetLengthFactory();

	Length ObjectToLength(object o, bool keepPhysicalUnits);

	string Dump(int mode);

	CSSName GetDisplayType();

	void SetParent(BranchElement blockElement);

	void SubstitutePlaceholders(string page, string total);

	void SubstituteTocPlaceholders(Context ctx, Map<string, string> map);

	bool IsAbsPositioned();

	CSSValue PageBreakBeforeObj();

	CSSValue PageBreakAfterObj();

	bool IsRelPositioned();

	Style.WhiteSpace? WhiteSpace();

	Style.Floating? GetFloat();

	bool IsFloat();

	Style.TextAlign? TextAlign();

	Style.TextAlign? TextAlign(Style.TextAlign? def);

	bool HasBothCoordinates();

	bool IsRTL();

	bool HasRtlContent();

	bool KeepPhysicalUnits();

	bool IsImplicit();
}
