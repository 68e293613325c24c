namespace RallaLix.Engine.Css;

/// <summary>
/// What the cascade found for one element.
/// </summary>
public class CascadeResult
{
    private ElementProperties properties = new ElementProperties();

    public virtual ElementProperties GetProperties()
    {
        return properties;
    }
}
