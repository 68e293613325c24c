/*
 * Fluent settings for a visible signature: a page, a rectangle given as lower-left corner plus
 * width and height, and either an image stream or text. Defaults are page 0 and a 200 by 60
 * rectangle at (36, 36). The File overload of SetSignatureImage opens the stream at once, so a
 * missing file fails at configuration time; this class holds the stream and never closes it.
 */
namespace RallaLix.Engine.Pdf.Sign;

using RallaLix.Java.Io;

/// <summary>
/// Optional visible appearance for a PDF signature annotation — target page, rectangle and
/// either an image or text.
/// </summary>
public sealed class VisibleSignatureOptions
{
    private int page;
    /// <summary>
    /// Lower-left corner; the rectangle runs right and up from here.
    /// </summary>
    private float x = 36f;
    private float y = 36f;
    private float width = 200f;
    private float height = 60f;
    private InputStream? image;
    private string? visibleText;

    public VisibleSignatureOptions()
    {
        page = 0;
    }

    public int GetPage()
    {
        return page;
    }

    public VisibleSignatureOptions SetPage(int page)
    {
        this.page = page;
        return this;
    }

    public float GetLowerLeftX()
    {
        return x;
    }

    public float GetLowerLeftY()
    {
        return y;
    }

    public float GetWidth()
    {
        return width;
    }

    public float GetHeight()
    {
        return height;
    }

    /// <summary>
    /// Width and height are sizes, not corner coordinates: (36, 36, 200, 60) covers x 36 to 236 and
    /// y 36 to 96.
    /// </summary>
    public VisibleSignatureOptions SetRectangle(float lowerLeftX, float lowerLeftY, float width, float height)
    {
        x = lowerLeftX;
        y = lowerLeftY;
        this.width = width;
        this.height = height;
        return this;
    }

    public InputStream? GetSignatureImage()
    {
        return image;
    }

    public VisibleSignatureOptions SetSignatureImage(InputStream? signatureImage)
    {
        this.image = signatureImage;
        return this;
    }

    public VisibleSignatureOptions SetSignatureImage(File imageFile)
    {
        try
        {
            // Replaces any stream set earlier without closing that one.
            this.image = new FileInputStream(imageFile);
        }
        catch (System.IO.FileNotFoundException e)
        {
            // Only a missing file is mapped; the File is included in the message.
            throw new PdfSigningException("Signature image not found: " + imageFile, e);
        }
        return this;
    }

    public string? GetVisibleText()
    {
        return visibleText;
    }

    public VisibleSignatureOptions SetVisibleText(string? visibleText)
    {
        this.visibleText = visibleText;
        return this;
    }
}
