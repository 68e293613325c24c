using RallaLix.Java.Lang;

namespace RallaLix.Engine.Pdf.Cos;

/// <summary>
/// This class represents an abstract number in a PDF document.
/// </summary>
public abstract class COSNumber : COSBase
{
  /// <summary>
  /// This will get the float value of this number.
  /// </summary>
  /// <returns>The float value of this object.</returns>
  public abstract float FloatValue();

  /// <summary>
  /// This will get the integer value of this number.
  /// </summary>
  /// <returns>The integer value of this number.</returns>
  public abstract int IntValue();

  /// <summary>
  /// This will get the long value of this number.
  /// </summary>
  /// <returns>The long value of this number.</returns>
  public abstract long LongValue();

  /// <summary>
  /// This factory method will get the appropriate number object.
  /// </summary>
  /// <param name="number">The string representation of the number.</param>
  /// <returns>A number object, either float or int.</returns>
  /// <exception cref="COSException">If the string is not a number.</exception>
  public static COSNumber Get(string number)
  {
    // Text without a dot is an integer ("-12"); with one it is a real ("3.", "-.5").
    try
    {
      if (JString.IndexOf(number, '.') < 0)
      {
        return COSInteger.Get(JLong.ParseLong(number));
      }
      return new COSFloat(JFloat.ParseFloat(number));
    }
    catch (NumberFormatException e)
    {
      throw new COSException("Invalid number: " + number, e);
    }
  }
}
