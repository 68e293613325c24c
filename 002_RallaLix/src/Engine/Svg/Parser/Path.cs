using RallaLix.Awt;
using SkiaSharp;

namespace RallaLix.Engine.Svg.Parser;

/// <summary>Reads the path data of an SVG path ("d" attribute).</summary>
public class Path
{
    /// <summary>
    /// Builds the outline that the path data describes. Missing or unreadable data gives an empty
    /// path.
    /// </summary>
    public static GeneralPath ParsePath(string d)
    {
        if (d == null)
        {
            return new GeneralPath();
        }
        using SKPath path = SKPath.ParseSvgPathData(d);
        if (path == null)
        {
            return new GeneralPath();
        }
        return new GeneralPath(Adapters.PathConverter.ToPath2D(path));
    }
}
