/*
 * Abstract type with no members, used only as a type.
 */
using SkiaSharp;

namespace RallaLix.Awt
{
    public abstract class GraphicsConfiguration
    {
    }
}
