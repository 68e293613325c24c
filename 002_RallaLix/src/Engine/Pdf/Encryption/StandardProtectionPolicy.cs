namespace RallaLix.Engine.Pdf.Encryption;

/// <summary>
/// Protection by the standard security handler: an owner and a user password and the user's
/// permissions.
/// </summary>
public sealed class StandardProtectionPolicy : ProtectionPolicy
{
    private readonly string ownerPassword;
    private readonly string userPassword;
    private readonly AccessPermission permissions;

    public StandardProtectionPolicy(string ownerPassword, string userPassword, AccessPermission permissions)
    {
        this.ownerPassword = ownerPassword;
        this.userPassword = userPassword;
        this.permissions = permissions;
    }

    public string GetOwnerPassword()
    {
        return ownerPassword;
    }

    public string GetUserPassword()
    {
        return userPassword;
    }

    public AccessPermission GetPermissions()
    {
        return permissions;
    }
}
