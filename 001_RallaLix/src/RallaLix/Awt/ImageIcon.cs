/*
 * Decodes image bytes through ImageIO.Read when constructed; if decoding fails the image is null
 * and both size getters return -1.
 */
using System.IO;

namespace RallaLix.Awt;

public class ImageIcon
{
    private readonly Image? image;

    public ImageIcon(sbyte[] imageData)
        : this((byte[])(object)imageData)
    {
    }

    public ImageIcon(byte[] imageData)
    {
        image = ImageIO.Read(new MemoryStream(imageData));
    }

    public Image? GetImage() => image;

    public int GetIconWidth() => image?.GetWidth(null) ?? -1;

    public int GetIconHeight() => image?.GetHeight(null) ?? -1;
}
