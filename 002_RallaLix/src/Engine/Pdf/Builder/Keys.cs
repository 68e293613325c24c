namespace RallaLix.Engine.Pdf.Builder;

/// <summary>
/// Keys and names of the output intents, the page transparency group and the opacity graphics states.
/// </summary>
public static class Keys
{
    /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
    private static string[] slots;

    public const string CA = "CA";
    public const string DestOutputProfile = "DestOutputProfile";
    public static string ExtG => slots[0];
    public const string ExtGState = "ExtGState";
    public const string N = "N";
    public const string OUTPUT_INTENT = "OutputIntent";
    public const string OutputCondition = "OutputCondition";
    public const string OutputConditionIdentifier = "OutputConditionIdentifier";
    public const string OutputIntents = "OutputIntents";
    public const string S = "S";
    public const string StructParent = "StructParent";
    public const string Type = "Type";
    public const string ca = "ca";
    public const string cs = "CS";
}
