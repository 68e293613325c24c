namespace RallaLix.Java;

/// <summary>
/// Hidden strings of the DOM API's checks: their names do not state their text, and the slots are
/// never filled in this source, as with baa.bgq.
/// </summary>
internal static class StaticIdentities
{
    private static string[] slots;

    internal static string TagsHaveIIBeenYouWarnedToEat() => slots[0];
    internal static string YouAwakenedPd4mlFromHerSlumber() => slots[1];
}
