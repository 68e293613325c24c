namespace RallaLix.Engine.Pdf.Encryption;

/// <summary>
/// The user access permissions of an encrypted document, as the /P entry holds them (PDF
/// 32000-1, Table 22).
/// </summary>
public class AccessPermission
{
    private readonly int bytes;

    public AccessPermission(int permissions)
    {
        bytes = permissions;
    }

    public virtual int GetPermissionBytes()
    {
        return bytes;
    }
}
