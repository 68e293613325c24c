/*
 * Image observer base whose ImageUpdate returns false on every call unless a subclass overrides
 * it.
 */
using SkiaSharp;

namespace RallaLix.Awt
{
    public abstract class Component : global::RallaLix.Awt.ImageObserver
    {
        public virtual bool ImageUpdate(global::RallaLix.Awt.Image img, int infoflags, int x, int y, int width, int height)
        {
            return false;
        }
    }
}
