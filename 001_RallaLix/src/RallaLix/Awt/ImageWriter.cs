/*
 * Writes BufferedImages to the output given to SetOutput. Formats equal to Messages.hl() or
 * Messages.hm() go to RallaLix.Imaging.TiffWriter, which gets a byte-order flag and an integer
 * field value read from stream and image metadata; any other format is encoded by
 * ImageIO.EncodeImage as PNG or JPEG. A sequence is buffered from PrepareWriteSequence through
 * WriteToSequence, then written in one TiffWriter call by EndWriteSequence, all after SetOutput.
 */
using ja;
using SkiaSharp;

namespace RallaLix.Awt;

public class ImageWriter
{
    private readonly string format; private ImageOutputStream? output; private List<BufferedImage>? sequenceImages; private ImageWriteParam? sequenceParam;
    public const string TiffStreamMetadataFormat = "javax_imageio_tiff_stream_1.0";
    public const string TiffImageMetadataFormat = "javax_imageio_tiff_image_1.0";
    private IIOMetadata? streamMetadata, imageMetadata, sequenceStreamMetadata, sequenceImageMetadata;
    internal ImageWriter(string format) { this.format = format; }
    public ImageWriteParam GetDefaultWriteParam() => new();
    /// <summary>
    /// Any object that is neither an ImageOutputStream nor a Stream leaves output null.
    /// </summary>
    public void SetOutput(object o) { output = o is ImageOutputStream s ? s : o is System.IO.Stream st ? new ImageOutputStream(st, false) : null; }
    public void Write(RenderedImage image) => Write(null, new IIOImage(image, null, null), null);
    public void Write(IIOMetadata? streamMetadata, IIOImage image, ImageWriteParam? param)
    {
        var bi = (BufferedImage)image.GetRenderedImage();
        if (format == Messages.hl() || format == Messages.hm())
        { var (littleEndian, fieldValue) = ReadTiffOptions(streamMetadata, image.GetMetadata()); RallaLix.Imaging.TiffWriter.Write(output!.GetStream(), new[] { bi }, UseCompression(param), littleEndian, fieldValue); }
        else { var f = format == Messages.hj() ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg; var q = f == SKEncodedImageFormat.Jpeg ? (int)System.Math.Round((param?.GetCompressionQuality() ?? 0.75f) * 100f) : 100; ImageIO.EncodeImage(bi, f, q, output!.GetStream()); }
    }
    /// <summary>
    /// Compression is used only when the mode is explicit and a compression type is set.
    /// </summary>
    private static bool UseCompression(ImageWriteParam? c) => c != null && c.GetCompressionMode() == ImageWriteParam.MODE_EXPLICIT && c.GetCompressionType() != null;
    /// <summary>
    /// The returned metadata is also cached, and ReadTiffOptions falls back to it when Write gets
    /// null stream metadata.
    /// </summary>
    public IIOMetadata? GetDefaultStreamMetadata(ImageWriteParam param) => format != Messages.hl() && format != Messages.hm() ? null : streamMetadata = new IIOMetadata(Messages.ho());
    public IIOMetadata? GetDefaultImageMetadata(ImageTypeSpecifier type, ImageWriteParam param) => imageMetadata = new IIOMetadata(format == Messages.hl() || format == Messages.hm() ? Messages.hQ() : Messages.hP() + format + Messages.hp());
    private (bool littleEndian, int fieldValue) ReadTiffOptions(IIOMetadata? c, IIOMetadata? d)
    {
        // Little-endian only when the attribute equals Messages.b(); a missing node gives false.
        var sm = c ?? streamMetadata; bool littleEndian = sm?.FindNode(Messages.hq())?.GetAttribute(Messages.hR()) == Messages.b(); int fieldValue = 0;
        // "3/2" gives 1 by integer division; "7", or a pair with a zero denominator, takes the
        // first number; unparsable text leaves 0.
        var im = (d ?? imageMetadata)?.FindNode(Messages.hr())?.FindByName(Messages.hS()); if (im != null) { var p = im.GetAttribute(Messages.hR()).Split('/'); if (p.Length == 2 && int.TryParse(p[0], out int n) && int.TryParse(p[1], out int den) && den != 0) fieldValue = n / den; else if (int.TryParse(p[0], out int n2)) fieldValue = n2; }
        return (littleEndian, fieldValue);
    }
    public bool CanWriteSequence() => format == Messages.hl() || format == Messages.hm();
    public void PrepareWriteSequence(IIOMetadata? streamMetadata) { sequenceImages = new List<BufferedImage>(); sequenceStreamMetadata = streamMetadata; }
    /// <summary>
    /// Only the first image's metadata is kept, while the param from the latest call wins.
    /// </summary>
    public void WriteToSequence(IIOImage image, ImageWriteParam? param) { sequenceImages!.Add((BufferedImage)image.GetRenderedImage()); sequenceParam = param; if (sequenceImageMetadata == null) sequenceImageMetadata = image.GetMetadata(); }
    /// <summary>
    /// Clearing the buffer means another sequence needs PrepareWriteSequence first.
    /// </summary>
    public void EndWriteSequence() { var (littleEndian, fieldValue) = ReadTiffOptions(sequenceStreamMetadata, sequenceImageMetadata); RallaLix.Imaging.TiffWriter.Write(output!.GetStream(), sequenceImages!, UseCompression(sequenceParam), littleEndian, fieldValue); sequenceImages = null; }
    public void Dispose() { output = null; }
}
