namespace RallaLix.Engine.Pdf.Encryption;

/// <summary>
/// Makes the security handler that a /Filter name of an encryption dictionary stands for.
/// </summary>
public sealed class SecurityHandlerFactory
{
    public static readonly SecurityHandlerFactory INSTANCE = new SecurityHandlerFactory();

    private SecurityHandlerFactory()
    {
    }

    /// <summary>
    /// Returns a new handler for the filter, or null when the filter is not supported; only the
    /// standard security handler is.
    /// </summary>
    public SecurityHandler<ProtectionPolicy> NewSecurityHandlerForFilter(string name)
    {
        return StandardSecurityHandler.FILTER.Equals(name) ? new StandardSecurityHandler() : null;
    }
}
