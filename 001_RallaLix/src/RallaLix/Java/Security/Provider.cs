/*
 * Names a security provider; one shared Default instance serves every lookup.
 */
using ja;
namespace RallaLix.Java.Security;

public class Provider
{
    public static readonly Provider Default = new(Messages.Default());

    private readonly string name;

    /// <summary>
    /// Protected, so only subclasses and Default create instances.
    /// </summary>
    protected Provider(string name)
    {
        this.name = name;
    }

    public string GetName() => name;

    public override string ToString() => name;

}
