namespace RallaLix.Awt;

/// <summary>
/// An sRGB colour with alpha, packed as 0xAARRGGBB. It is also a solid Paint.
/// </summary>
public class Color : Paint
{
	public static readonly Color white = new Color(255, 255, 255);
	public static readonly Color WHITE = white;
	public static readonly Color darkGray = new Color(64, 64, 64);
	public static readonly Color DARK_GRAY = darkGray;
	public static readonly Color black = new Color(0, 0, 0);
	public static readonly Color BLACK = black;

	private readonly int value;

	public Color(int r, int g, int b) : this(r, g, b, 255)
	{
	}

	/// <summary>
	/// Each component must lie in 0..255.
	/// </summary>
	public Color(int r, int g, int b, int a)
	{
		if ((r | g | b | a) < 0 || r > 255 || g > 255 || b > 255 || a > 255)
		{
			throw new System.ArgumentException("Color parameter outside of expected range: " + r + ", " + g + ", " + b + ", " + a);
		}
		value = (a << 24) | (r << 16) | (g << 8) | b;
	}

	/// <summary>
	/// Opaque colour from 0xRRGGBB; any alpha bits are ignored.
	/// </summary>
	public Color(int rgb)
	{
		value = unchecked((int)0xff000000) | rgb;
	}

	public Color(int rgba, bool hasalpha)
	{
		value = hasalpha ? rgba : unchecked((int)0xff000000) | rgba;
	}

	public int GetRed() => (value >> 16) & 0xff;

	public int GetGreen() => (value >> 8) & 0xff;

	public int GetBlue() => value & 0xff;

	public int GetAlpha() => (value >> 24) & 0xff;

	public int GetRGB() => value;

	/// <summary>
	/// Reads a 24-bit number written as decimal, octal (leading 0) or hex (#, 0x or 0X), and
	/// makes it an opaque colour.
	/// </summary>
	public static Color Decode(string nm)
	{
		string s = nm;
		bool negative = false;
		if (s.StartsWith("-"))
		{
			negative = true;
			s = s.Substring(1);
		}
		else if (s.StartsWith("+"))
		{
			s = s.Substring(1);
		}
		int radix = 10;
		if (s.StartsWith("0x") || s.StartsWith("0X"))
		{
			radix = 16;
			s = s.Substring(2);
		}
		else if (s.StartsWith("#"))
		{
			radix = 16;
			s = s.Substring(1);
		}
		else if (s.StartsWith("0") && s.Length > 1)
		{
			radix = 8;
			s = s.Substring(1);
		}
		if (s.Length == 0 || s.StartsWith("-") || s.StartsWith("+"))
		{
			throw new System.FormatException(nm);
		}
		int i = System.Convert.ToInt32(s, radix);
		return new Color(negative ? -i : i);
	}

	public int GetTransparency()
	{
		int alpha = GetAlpha();
		if (alpha == 0xff)
		{
			return Transparency.OPAQUE;
		}
		return alpha == 0 ? Transparency.BITMASK : Transparency.TRANSLUCENT;
	}

	/// <summary>
	/// Every pixel of the context gets this colour; the arguments do not matter.
	/// </summary>
	public PaintContext CreateContext(ColorModel cm, Rectangle deviceBounds, Rectangle2D userBounds, AffineTransform xform, RenderingHints hints)
	{
		int argb = value;
		return new App.Rendering.DelegatePaintContext((x, y) => argb);
	}

	public override bool Equals(object obj)
	{
		return obj is Color c && c.value == value;
	}

	public override int GetHashCode() => value;

	public override string ToString()
	{
		return GetType().FullName + "[r=" + GetRed() + ",g=" + GetGreen() + ",b=" + GetBlue() + "]";
	}
}
