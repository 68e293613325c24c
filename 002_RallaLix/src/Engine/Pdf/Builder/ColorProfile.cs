/*
 * Wraps an ICC profile as a new PDF stream object whose dictionary carries the component count N
 * and whose content is the profile's raw bytes.
 */
using RallaLix.Awt;
using RallaLix.Engine.Pdf.Parser.Obj;
using RallaLix.Engine.Pdf.Parser;

namespace RallaLix.Engine.Pdf.Builder
{
    public class ColorProfile : NewStreamObject
    {
        public ColorProfile(Objects xref, ICC_Profile profile) : base(xref)
        {
            int components = profile.GetNumComponents();
            // Counts other than 1, 3 or 4 leave the Alternate entry unset, but N is still written.
            switch (components)
            {
                case 1:
                    this.Set(PdfName.ALTERNATE, new Name("DeviceGray"));
                    break;
                case 3:
                    this.Set(PdfName.ALTERNATE, new Name("DeviceRGB"));
                    break;
                case 4:
                    this.Set(PdfName.ALTERNATE, new Name("DeviceCMYK"));
                    break;
            }
            this.Set(PdfName.N, new Int(components));
            this.bytes = profile.GetData();
        }
    }
}
