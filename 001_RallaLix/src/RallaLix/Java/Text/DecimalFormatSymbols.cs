using RallaLix.Java.Util;
namespace RallaLix.Java.Text;

/// <summary>
/// Shim for <c>java.text.DecimalFormatSymbols</c>.
/// </summary>
public class DecimalFormatSymbols
{
    /// <summary>
    /// All fields are chars or immutable strings, so the MemberwiseClone in Clone yields a fully
    /// independent copy.
    /// </summary>
    private char _decimalSeparator;
    private char _groupingSeparator;
    private char _minusSign;
    /// <summary>
    /// Zero digit, infinity and NaN are fixed defaults. Only the three separators come from the
    /// locale.
    /// </summary>
    private char _zeroDigit = '0';
    private string _infinity = "\u221E";
    private string _nan = "NaN";

    /// <summary>Constructs a DecimalFormatSymbols object for the default locale.</summary>
    public DecimalFormatSymbols() : this(Locale.GetDefault()) { }
    /// <summary>Constructs a DecimalFormatSymbols object for the specified locale.</summary>
    public DecimalFormatSymbols(Locale locale)
    {
        System.Globalization.NumberFormatInfo nfi = locale.GetCultureInfo().NumberFormat;
        // .NET separators are strings while these fields hold one char. Any separator that is not
        // exactly one char, including an empty one, falls back to the ASCII default shown.
        _decimalSeparator  = nfi.NumberDecimalSeparator.Length == 1 ? nfi.NumberDecimalSeparator[0] : '.';
        _groupingSeparator = nfi.NumberGroupSeparator.Length  == 1 ? nfi.NumberGroupSeparator[0]  : ',';
        _minusSign         = nfi.NegativeSign.Length          == 1 ? nfi.NegativeSign[0]          : '-';
    }

    /// <summary>Returns an instance of DecimalFormatSymbols for the default locale.</summary>
    public static DecimalFormatSymbols GetInstance() => new DecimalFormatSymbols();
    /// <summary>Returns an instance of DecimalFormatSymbols for the specified locale.</summary>
    public static DecimalFormatSymbols GetInstance(Locale locale) => new DecimalFormatSymbols(locale);

    /// <summary>Returns the decimal separator.</summary>
    public char GetDecimalSeparator() => _decimalSeparator;
    /// <summary>Sets the decimal separator.</summary>
    public void SetDecimalSeparator(char c) => _decimalSeparator = c;
    /// <summary>Returns the character used for grouping.</summary>
    public char GetGroupingSeparator() => _groupingSeparator;
    /// <summary>Sets the grouping separator.</summary>
    public void SetGroupingSeparator(char c) => _groupingSeparator = c;
    /// <summary>Returns the character used to indicate the minus sign.</summary>
    public char GetMinusSign() => _minusSign;
    /// <summary>Sets the minus sign character.</summary>
    public void SetMinusSign(char c) => _minusSign = c;
    /// <summary>Returns the character used for zero.</summary>
    public char GetZeroDigit() => _zeroDigit;
    /// <summary>Sets the zero digit character.</summary>
    public void SetZeroDigit(char c) => _zeroDigit = c;
    /// <summary>Returns the string used to represent infinity.</summary>
    public string GetInfinity() => _infinity;
    /// <summary>Sets the string used to represent infinity.</summary>
    public void SetInfinity(string s) => _infinity = s;
    /// <summary>Returns the string used to represent NaN.</summary>
    public string GetNaN() => _nan;
    /// <summary>Sets the string used to represent NaN.</summary>
    public void SetNaN(string s) => _nan = s;

    /// <summary>Returns a clone of this DecimalFormatSymbols.</summary>
    public DecimalFormatSymbols Clone() => (DecimalFormatSymbols)MemberwiseClone();
}
