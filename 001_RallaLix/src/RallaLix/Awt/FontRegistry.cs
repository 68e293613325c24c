/*
 * Keeps a process-wide, case-insensitive table from family and full names to the faces registered
 * under them. It resolves a name plus style bits to a face. Unregistered names fall back to
 * embedded font resources, each loaded once and cached by resource name. Each table is guarded by
 * its own lock.
 */
using Adapters;
using ja;

namespace RallaLix.Awt;

public static class FontRegistry
{
    private static readonly Dictionary<string, FontFace[]> Aliases =
        new Dictionary<string, FontFace[]>(StringComparer.OrdinalIgnoreCase);

    private static readonly Dictionary<string, FontFace> Fonts = new Dictionary<string, FontFace>();

    public static void Register(sbyte[] fontData)
    {
        // The cast reinterprets the sbyte array as bytes without copying, which the runtime allows
        // for same-size integer arrays.
        Register((byte[])(Array)fontData);
    }

    public static void Register(byte[] fontData)
    {
        // Parsing runs before the lock, so only the table update is serialized.
        var registeredFonts = FontFace.LoadFaces(fontData);
        lock (Aliases)
        {
            foreach (var f in registeredFonts)
            {
                // When both names match case-insensitively, the face is appended twice under that
                // key.
                Register(f.FamilyName(), f);
                Register(f.FullName(), f);
            }
        }
    }

    private static void Register(string name, FontFace face)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }

        if (Aliases.TryGetValue(name, out var existing))
        {
            Aliases[name] = existing.Append(face).ToArray();
        }
        else
        {
            Aliases[name] = new[] { face };
        }
    }

    internal static FontFace FindFont(string familyName, int style)
    {
        lock (Aliases)
        {
            if (Aliases.TryGetValue(familyName, out var value))
            {
                bool bold = (style & Font.BOLD) != 0;
                bool italic = (style & Font.ITALIC) != 0;
                // Prefers a face whose bold and italic flags both match the style, otherwise the
                // first one registered under the name.
                return value.FirstOrDefault(c => c.IsBold() == bold && c.IsItalic() == italic) ?? value[0];
            }
        }

        string lowerName = familyName.ToLowerInvariant();
        // Unregistered names are compared in lowercase against fixed alias groups, with a default
        // resource for all others.
        string resourceName = lowerName switch
        {
            _ when lowerName == Messages.HD() || lowerName == Messages.He() || lowerName == Messages.Hd() => Messages.Hg(),
            _ when lowerName == Messages.HE() || lowerName == Messages.HF() || lowerName == Messages.Hf() || lowerName == Messages.HG() => Messages.HH(),
            _ => Messages.Hh()
        };

        return LoadEmbeddedFont(resourceName, style);
    }

    internal static FontFace LoadEmbeddedFont(string family, int style)
    {
        // Only the bold and italic bits choose the suffix; other style bits are ignored.
        string suffix = (style & (Font.BOLD | Font.ITALIC)) switch
        {
            Font.BOLD => Messages.gq(),
            Font.ITALIC => Messages.gQ(),
            (Font.BOLD | Font.ITALIC) => Messages.gR(),
            _ => Messages.HI()
        };
        string resourceName = Messages.Hi() + family + Messages.o() + suffix + Messages.HJ();
        lock (Fonts)
        {
            // The lock stays held while the resource is read; a missing resource throws
            // InvalidOperationException and nothing is cached.
            if (!Fonts.TryGetValue(resourceName, out var font))
            {
                using var stream = typeof(FontRegistry).Assembly.GetManifestResourceStream(resourceName)
                                   ?? throw new InvalidOperationException(Messages.Hj() + resourceName);
                using var buffer = new MemoryStream();
                stream.CopyTo(buffer);
                font = FontFace.LoadFirst(buffer.ToArray());
                Fonts[resourceName] = font;
            }
            return font;
        }
    }
}
