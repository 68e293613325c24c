namespace RallaLix.Java.Security;

/// <summary>
/// Port of class Java.security.Security
/// </summary>
public static class Security
{
    /// <summary>
    /// Every name, even an unknown one, returns Provider.Default and never null.
    /// </summary>
    public static Provider GetProvider(string name) => Provider.Default;

    public static int AddProvider(Provider provider) => 1;
}
