namespace RallaLix.Java.Text;

/// <summary>
/// Base class matching <c>java.text.DateFormat</c>: formats and parses
/// <see cref="global::RallaLix.Java.Util.Date"/> values.
/// </summary>
public abstract class DateFormat : Format
{
    /// <summary>Formats the given date.</summary>
    /// <param name="date">Date to format.</param>
    /// <returns>Formatted string.</returns>
    public abstract string Format(global::RallaLix.Java.Util.Date date);

    /// <summary>Parses a date from the given string.</summary>
    /// <param name="source">Source string.</param>
    /// <returns>Parsed date.</returns>
    public abstract global::RallaLix.Java.Util.Date Parse(string source);

    /// <summary>Formats a boxed date; any other type throws <see cref="global::RallaLix.Java.Lang.IllegalArgumentException"/>.</summary>
    /// <param name="obj">Boxed date.</param>
    /// <returns>Formatted string.</returns>
    public override string Format_(object obj)
    {
        // Only Date instances are accepted. A null obj fails the type test too, so it throws
        // IllegalArgumentException rather than NullReferenceException.
        if (obj is not global::RallaLix.Java.Util.Date date)
        {
            throw new global::RallaLix.Java.Lang.IllegalArgumentException(global::ja.Messages.Ip());
        }
        return Format(date);
    }

    /// <summary>Sets the time zone used by the formatter; ignored by default.</summary>
    /// <param name="zone">New time zone.</param>
    public virtual void SetTimeZone(global::RallaLix.Java.Util.TimeZone zone)
    {
    }

    /// <summary>Sets whether parsing is lenient; ignored by default.</summary>
    /// <param name="lenient">True for lenient parsing.</param>
    public virtual void SetLenient(bool lenient)
    {
    }

    /// <summary>Constructor for subclasses.</summary>
    protected DateFormat()
    {
    }
}
