/*
 * Signals a bad image file as an IOException that carries only a message.
 */
using System.IO;

namespace RallaLix.Engine.Cache.Img
{
    public class ImageFileFormatException : IOException
    {
        public ImageFileFormatException(string msg) : base(msg) { }
    }
}
