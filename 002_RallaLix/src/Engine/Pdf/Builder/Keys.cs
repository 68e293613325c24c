namespace RallaLix.Engine.Pdf.Builder;

/// <summary>
/// Keys and names of the output intents, the page transparency group and the opacity graphics states.
/// </summary>
public static class Keys
{
    public const string CA = "CA";
    public const string DestOutputProfile = "DestOutputProfile";
    public const string ExtG = "Group";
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
