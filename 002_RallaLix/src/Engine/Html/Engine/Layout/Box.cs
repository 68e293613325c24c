/*
 * Models one box of the layout tree: its content-box position and size, the margin, border and
 * padding edges around it, and links to its parent, its children, its element and its computed
 * style. The content rectangle is stored directly in x, y, width and height, and every padding,
 * border and margin getter is computed by stepping outward from it through the edge objects. Edge
 * objects start as shared zero singletons; the Writable methods replace them with private
 * instances before any write, and CompactEdges swaps all-zero ones back. Translate moves a whole
 * subtree, calling the OnTranslate hook on each box.
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using baa;
using RallaLix;
using RallaLix.Awt;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Html.Engine.Dom;
namespace RallaLix.Engine.Html.Engine.Layout
{
    /// <summary>
    /// A laid-out rectangle in the box tree: position, size, edges, and a pointer to the
    /// CSS <see cref="ComputedStyle"/> captured at cascade time.
    /// </summary>
    /// <remarks>
    /// A laid-out rectangle in the box tree: position, size, edges, and a pointer to the
    /// CSS <see cref="ComputedStyle"/> captured at cascade time.
    /// <para>
    /// Edge boxes (margin, border, padding) default to shared zero singletons so pages with no
    /// padding / border / margin never allocate <see cref="Edges"/>.
    /// Layout and painting go through
    /// <see cref="WritableMargin()"/>
    /// ,
    /// <see cref="WritableBorder()"/>
    /// , and
    /// <see cref="WritablePadding()"/>
    /// which
    /// upgrade the reference to a fresh mutable instance on first write. Layout code can also call
    /// <see cref="CompactEdges()"/>
    /// to snap any all-zero edge back to the singleton.
    /// </para>
    /// </remarks>
    public abstract class Box
    {
        public ComputedStyle style;

        public Element element;

        public Box parent;

        /// <summary>
        /// Text leaves get an empty list from Collections.EmptyList, while every other box gets its
        /// own ArrayList, which AddChild fills.
        /// </summary>
        public readonly List<Box> children;

        /// <summary>
        /// x and y mark the top-left of the content box, not the border box, so every outer
        /// rectangle lies at smaller coordinates.
        /// </summary>
        public float x;

        public float y;

        public float width;

        public float height;

        public float relOffsetX;

        public float relOffsetY;

        public float[] gridArea;

        /// <summary>
        /// The inline static coordinates only mean something while this flag is set, and Translate
        /// shifts them only in that case.
        /// </summary>
        public bool hasInlineStaticPosition;

        public float inlineStaticX;

        public float inlineStaticY;

        public Edges margin = Edges.ZERO_MARGIN;

        public Edges border = Edges.ZERO_BORDER;

        public Edges padding = Edges.ZERO_PADDING;

        public float miterTop = -1f;

        public float miterLeft = -1f;

        public bool anonymous;

        public bool outOfFlow;

        /// <summary>
        /// NaN marks an intrinsic size that is not yet cached; every comparison with NaN is false,
        /// so a reader must test it with float.IsNaN.
        /// </summary>
        public float intrinsicMinCache = float.NaN;

        public float intrinsicMaxCache = float.NaN;

        /// <summary>
        /// The check is a reference comparison against the shared singleton, so a box pays for an
        /// Edges allocation only on its first write. Writing through the field directly, without
        /// this method, would change the margin of every box that still shares the singleton.
        /// </summary>
        public virtual Edges WritableMargin()
        {
            if (margin == Edges.ZERO_MARGIN)
            {
                margin = new Edges();
            }
            return margin;
        }

        public virtual Edges WritableBorder()
        {
            if (border == Edges.ZERO_BORDER)
            {
                border = new Edges();
            }
            return border;
        }

        public virtual Edges WritablePadding()
        {
            if (padding == Edges.ZERO_PADDING)
            {
                padding = new Edges();
            }
            return padding;
        }

        /// <summary>
        /// This reverses the Writable upgrade for any private edge whose values are all zero. A
        /// later Writable call on that edge allocates a new instance again.
        /// </summary>
        public virtual void CompactEdges()
        {
            if (margin != Edges.ZERO_MARGIN && margin.IsZero())
            {
                margin = Edges.ZERO_MARGIN;
            }
            if (border != Edges.ZERO_BORDER && border.IsZero())
            {
                border = Edges.ZERO_BORDER;
            }
            if (padding != Edges.ZERO_PADDING && padding.IsZero())
            {
                padding = Edges.ZERO_PADDING;
            }
        }

        /// <summary>
        /// IsTextLeaf is virtual and runs here, before any subclass constructor body, so an
        /// override must not depend on state that its own constructor sets.
        /// </summary>
        protected internal Box(ComputedStyle style, Element element)
        {
            this.style = style;
            this.element = element;
            if (IsTextLeaf())
            {
                children = Collections.EmptyList<Box>();
            }
            else
            {
                children = new ArrayList<Box>(0);
            }
        }

        protected internal virtual bool IsTextLeaf()
        {
            return false;
        }

        /// <summary>
        /// This sets the child's parent back-pointer but does not remove the child from the
        /// children list of any earlier parent.
        /// </summary>
        public virtual void AddChild(Box child)
        {
            child.parent = this;
            children.Add(child);
        }

        public virtual void AddChild(int index, Box child)
        {
            child.parent = this;
            children.Add(index, child);
        }

        public virtual List<Box> GetChildren()
        {
            return children;
        }

        public virtual float ContentLeft()
        {
            return x;
        }

        public virtual float ContentTop()
        {
            return y;
        }

        public virtual float ContentRight()
        {
            return x + width;
        }

        public virtual float ContentBottom()
        {
            return y + height;
        }

        /// <summary>
        /// Each outer edge steps outward from the content origin. With x=10, padding.left=5,
        /// border.left=2 and margin.left=3, PaddingLeft is 5, BorderLeft is 3 and MarginLeft is 0.
        /// </summary>
        public virtual float PaddingLeft()
        {
            return x - padding.left;
        }

        public virtual float PaddingTop()
        {
            return y - padding.top;
        }

        public virtual float PaddingWidth()
        {
            return width + padding.Horizontal();
        }

        public virtual float PaddingHeight()
        {
            return height + padding.Vertical();
        }

        public virtual float BorderLeft()
        {
            return x - padding.left - border.left;
        }

        public virtual float BorderTop()
        {
            return y - padding.top - border.top;
        }

        /// <summary>
        /// With width=100, left and right padding of 5 each and left and right borders of 2 each,
        /// the result is 100+10+4=114.
        /// </summary>
        public virtual float BorderWidth()
        {
            return width + padding.Horizontal() + border.Horizontal();
        }

        public virtual float BorderHeight()
        {
            return height + padding.Vertical() + border.Vertical();
        }

        public virtual float MarginLeft()
        {
            return BorderLeft() - margin.left;
        }

        public virtual float MarginTop()
        {
            return BorderTop() - margin.top;
        }

        public virtual float MarginWidth()
        {
            return BorderWidth() + margin.Horizontal();
        }

        public virtual float MarginHeight()
        {
            return BorderHeight() + margin.Vertical();
        }

        public virtual Rectangle2D.Float ContentRect()
        {
            return new Rectangle2D.Float(x, y, width, height);
        }

        public virtual Rectangle2D.Float PaddingRect()
        {
            return new Rectangle2D.Float(PaddingLeft(), PaddingTop(), PaddingWidth(), PaddingHeight());
        }

        public virtual Rectangle2D.Float BorderRect()
        {
            return new Rectangle2D.Float(BorderLeft(), BorderTop(), BorderWidth(), BorderHeight());
        }

        public virtual Rectangle2D.Float MarginRect()
        {
            return new Rectangle2D.Float(MarginLeft(), MarginTop(), MarginWidth(), MarginHeight());
        }

        /// <summary>
        /// The call returns at once on a zero move, so no descendant is visited in that case.
        /// </summary>
        public virtual void Translate(float dx, float dy)
        {
            if (dx == 0f && dy == 0f)
            {
                return;
            }
            x += dx;
            y += dy;
            if (hasInlineStaticPosition)
            {
                inlineStaticX += dx;
                inlineStaticY += dy;
            }
            // The hook runs after this box's own coordinates have moved and before any child is
            // shifted. The recursive calls below then move every descendant by the same delta.
            OnTranslate(dx, dy);
            for (int i = 0; i < children.Size(); i++)
            {
                children.Get(i).Translate(dx, dy);
            }
        }

        protected internal virtual void OnTranslate(float dx, float dy)
        {
        }

        public virtual bool IsBlockLevel()
        {
            return false;
        }

        /// <summary>
        /// Any box that is not block-level counts as inline-level, because this method is simply
        /// the negation of IsBlockLevel.
        /// </summary>
        public virtual bool IsInlineLevel()
        {
            return !IsBlockLevel();
        }

        public virtual bool IsAtomicInline()
        {
            return false;
        }

        public virtual bool IsPositioned()
        {
            return style != null && style.IsPositioned();
        }

        public virtual bool IsFloating()
        {
            return style != null && style.IsFloating();
        }

        public virtual bool IsAbsolute()
        {
            return style != null && style.IsAbsolutelyPositioned();
        }

        /// <summary>
        /// With no computed style, the method returns a fixed string from baa.bgq rather than null.
        /// </summary>
        public virtual string Display()
        {
            if (style != null)
            {
                return style.Display();
            }
            return baa.bgq.ali();
        }

        public virtual string Tag()
        {
            if (element != null)
            {
                return element.GetTagName();
            }
            return baa.bgq.M();
        }

        /// <summary>
        /// The walk climbs past boxes that have no element, such as generated or anonymous
        /// wrappers. It returns this box when it has an element, and null when no ancestor has one.
        /// </summary>
        public virtual Box NearestElementBox()
        {
            Box b = this;
            while (b != null && b.element == null)
            {
                b = b.parent;
            }
            return b;
        }

        /// <summary>
        /// The result joins the runtime class name, the tag and the content-box x, y, width and
        /// height, with separator strings from baa.bgq between them.
        /// </summary>
        public override string ToString()
        {
            return JClass.GetSimpleName(JObject.GetType(this)) + baa.bgq.ep() + Tag() + baa.bgq.ba() + JString.ValueOf(x) + baa.bgq.Cn() + JString.ValueOf(y) + baa.bgq.ba() + JString.ValueOf(width) + baa.bgq.BQ() + JString.ValueOf(height) + baa.bgq.eQ();
        }
    }
}
