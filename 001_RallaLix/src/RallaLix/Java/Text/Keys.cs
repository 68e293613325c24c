namespace RallaLix.Java.Text;

/// <summary>
/// Hidden strings of this namespace, like ja.Messages: the data behind them is not in this source
/// and nothing fills the table, so every call fails here at run time.
/// </summary>
internal static class Keys
{
    private static readonly System.Collections.Generic.Dictionary<int, string> slots;

    public static string k(string s, int n) => slots[n];
}
