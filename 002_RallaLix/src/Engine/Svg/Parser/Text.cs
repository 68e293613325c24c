/*
 * Models an SVG text element as a tree of spans. Text is itself a span and lists every child span
 * in document order in spans, while spanStack holds the spans still open. AddSpan and AddTextPath
 * open a child and EndSpan closes it. SetText routes incoming character data to the innermost open
 * span, to a freshly made span, or to the element itself. currentSpan remembers where later Append
 * calls should continue.
 */
using System;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Svg.Parser;

public class Text : TextSpan
{
    /// <summary>
    /// When built from properties, the element itself is the first entry, so a size above 1 means a
    /// child span exists.
    /// </summary>
    public ArrayList<Object> spans;

    private RallaLix.Java.Util.Stack<Object> spanStack;

    private TextSpan currentSpan;

    public Text() : base()
    {
        spans = new ArrayList<Object>();
        spanStack = new RallaLix.Java.Util.Stack<object>();
    }

    public Text(TextProperties pp) : base(pp)
    {
        spans = new ArrayList<Object>();
        spanStack = new RallaLix.Java.Util.Stack<object>();
        spans.Add(this);
    }

    /// <summary>
    /// Clearing currentSpan makes the next text start the new span instead of extending the
    /// previous one. The parent link lets the span inherit font and fill from this element.
    /// </summary>
    public virtual void AddSpan(TextProperties pp)
    {
        currentSpan = null;
        var span = new TextSpan(pp);
        spans.Add(span);
        spanStack.Push(span);
        span.parent = this;
    }

    /// <summary>
    /// A nested Text is handled like a span: it is listed, pushed and given this element as parent,
    /// and EndSpan closes it.
    /// </summary>
    public virtual void AddTextPath(Text currentSpan)
    {
        this.currentSpan = null;
        spans.Add(currentSpan);
        spanStack.Push(currentSpan);
        currentSpan.parent = this;
    }

    public virtual void EndSpan()
    {
        currentSpan = null;
        spanStack.Pop();
    }

    public override void SetText(String str)
    {
        // Whitespace-only data is dropped, including whitespace between spans.
        if (JString.Length(JString.Trim(str)) == 0)
        {
            return;
        }
        // The innermost open span keeps the first text it receives, and becomes the target for
        // continuation text.
        if (spanStack.Size() > 0 && ((TextSpan)spanStack.Peek()).text == null)
        {
            ((TextSpan)spanStack.Peek()).SetText(str);
            currentSpan = (TextSpan)spanStack.Peek();
            return;
        }
        // Once a child span exists, later text gets a fresh span with the style of the innermost
        // open span, or of this element when none is open. The recursive call then fills that span,
        // which then leaves the stack again, as no end tag closes it.
        if (spans.Size() > 1)
        {
            AddSpan(spanStack.Size() > 0 ? ((TextSpan)spanStack.Peek()).props.CloneStyle() : props.CloneStyle());
            SetText(str);
            spanStack.Pop();
            return;
        }
        base.SetText(str);
        currentSpan = this;
    }

    /// <summary>
    /// Continuation text extends the span that took the last text, through AppendText. With none,
    /// it goes through SetText.
    /// </summary>
    public override void Append(String str)
    {
        if (currentSpan != null)
        {
            currentSpan.AppendText(str);
            return;
        }
        SetText(str);
    }

    /// <summary>
    /// Joins each span's AsString with a separator, drops the last character and wraps the result
    /// in two delimiters.
    /// </summary>
    public override String ToString()
    {
        var builder = new StringBuilder();
        var iterator = spans.Iterator();
        while (iterator.HasNext())
        {
            var span = (TextSpan)iterator.Next();
            builder.Append(span.AsString()).Append(baa.bgq.BY());
        }
        return baa.bgq.ep() + builder.Substring(0, builder.Length() - 1) + baa.bgq.eQ();
    }
}
