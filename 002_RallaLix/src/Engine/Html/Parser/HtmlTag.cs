namespace RallaLix.Engine.Html.Parser;

/// <summary>
/// An HTML tag: its name and the six layout flags HtmlConstants gives it. One instance stands for
/// each name, so tags are compared by reference.
/// </summary>
public class HtmlTag
{
    private readonly string name;

    private readonly int[] flags;

    public HtmlTag(string name, int flag1, int flag2, int flag3, int flag4, int flag5, int flag6)
    {
        this.name = name;
        this.flags = new int[] { flag1, flag2, flag3, flag4, flag5, flag6 };
    }

    public override string ToString()
    {
        return name;
    }
}
