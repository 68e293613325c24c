namespace RallaLix.Java.Lang;

/// <summary>Mirrors java.lang.RuntimeException.</summary>
public class RuntimeException : Exception
{
    /// <summary>true when a message or a cause was supplied (so Message returns the base message).</summary>
    private readonly bool _hasMessage;

    public RuntimeException() : base(null) { }

    public RuntimeException(string message) : base(message) { _hasMessage = message != null; }

    public RuntimeException(string message, Exception cause) : base(message, cause) { _hasMessage = message != null; }

    public RuntimeException(Exception cause) : base(cause == null ? null : JThrowable.ToString(cause), cause) { _hasMessage = cause != null; }

    protected RuntimeException(string message, Exception cause, bool enableSuppression, bool writableStackTrace) : this(message, cause) { }

    public override string Message => _hasMessage ? base.Message : null;
}

/// <summary>Mirrors java.lang.IllegalArgumentException.</summary>
public class IllegalArgumentException : RuntimeException
{
    /// <summary>true when a message or a cause was supplied (so Message returns the base message).</summary>
    private readonly bool _hasMessage;

    public IllegalArgumentException() : base((string)null) { }

    public IllegalArgumentException(string message) : base(message) { _hasMessage = message != null; }

    public IllegalArgumentException(string message, Exception cause) : base(message, cause) { _hasMessage = message != null; }

    public IllegalArgumentException(Exception cause) : base(cause == null ? null : JThrowable.ToString(cause), cause) { _hasMessage = cause != null; }

    public override string Message => _hasMessage ? base.Message : null;
}

/// <summary>Mirrors java.lang.IllegalStateException.</summary>
public class IllegalStateException : RuntimeException
{
    /// <summary>true when a message or a cause was supplied (so Message returns the base message).</summary>
    private readonly bool _hasMessage;

    public IllegalStateException() : base((string)null) { }

    public IllegalStateException(string message) : base(message) { _hasMessage = message != null; }

    public IllegalStateException(string message, Exception cause) : base(message, cause) { _hasMessage = message != null; }

    public IllegalStateException(Exception cause) : base(cause == null ? null : JThrowable.ToString(cause), cause) { _hasMessage = cause != null; }

    public override string Message => _hasMessage ? base.Message : null;
}

/// <summary>Mirrors java.lang.NumberFormatException.</summary>
public class NumberFormatException : IllegalArgumentException
{
    /// <summary>Java's message for text that does not parse as a number in the radix.</summary>
    internal static NumberFormatException ForInputString(string s, int radix) =>
        new NumberFormatException("For input string: \"" + s + "\"" + (radix == 10 ? "" : " under radix " + radix));

    /// <summary>true when a message or a cause was supplied (so Message returns the base message).</summary>
    private readonly bool _hasMessage;

    public NumberFormatException() : base((string)null) { }

    public NumberFormatException(string message) : base(message) { _hasMessage = message != null; }

    public NumberFormatException(string message, Exception cause) : base(message, cause) { _hasMessage = message != null; }

    public NumberFormatException(Exception cause) : base(cause == null ? null : JThrowable.ToString(cause), cause) { _hasMessage = cause != null; }

    public override string Message => _hasMessage ? base.Message : null;
}

/// <summary>Mirrors java.lang.UnsupportedOperationException.</summary>
public class UnsupportedOperationException : RuntimeException
{
    /// <summary>true when a message or a cause was supplied (so Message returns the base message).</summary>
    private readonly bool _hasMessage;

    public UnsupportedOperationException() : base((string)null) { }

    public UnsupportedOperationException(string message) : base(message) { _hasMessage = message != null; }

    public UnsupportedOperationException(string message, Exception cause) : base(message, cause) { _hasMessage = message != null; }

    public UnsupportedOperationException(Exception cause) : base(cause == null ? null : JThrowable.ToString(cause), cause) { _hasMessage = cause != null; }

    public override string Message => _hasMessage ? base.Message : null;
}

/// <summary>Mirrors java.lang.ReflectiveOperationException.</summary>
public class ReflectiveOperationException : Exception
{
    /// <summary>true when a message or a cause was supplied (so Message returns the base message).</summary>
    private readonly bool _hasMessage;

    public ReflectiveOperationException() : base(null) { }

    public ReflectiveOperationException(string message) : base(message) { _hasMessage = message != null; }

    public ReflectiveOperationException(string message, Exception cause) : base(message, cause) { _hasMessage = message != null; }

    public ReflectiveOperationException(Exception cause) : base(cause == null ? null : JThrowable.ToString(cause), cause) { _hasMessage = cause != null; }

    public override string Message => _hasMessage ? base.Message : null;
}

/// <summary>Mirrors java.lang.ClassNotFoundException.</summary>
public class ClassNotFoundException : ReflectiveOperationException
{
    /// <summary>true when a message or a cause was supplied (so Message returns the base message).</summary>
    private readonly bool _hasMessage;

    public ClassNotFoundException() : base((string)null) { }

    public ClassNotFoundException(string message) : base(message) { _hasMessage = message != null; }

    public ClassNotFoundException(string message, Exception cause) : base(message, cause) { _hasMessage = message != null; }

    public ClassNotFoundException(Exception cause) : base(cause == null ? null : JThrowable.ToString(cause), cause) { _hasMessage = cause != null; }

    public override string Message => _hasMessage ? base.Message : null;
}

/// <summary>Mirrors java.lang.NoSuchFieldException.</summary>
public class NoSuchFieldException : ReflectiveOperationException
{
    /// <summary>true when a message or a cause was supplied (so Message returns the base message).</summary>
    private readonly bool _hasMessage;

    public NoSuchFieldException() : base((string)null) { }

    public NoSuchFieldException(string message) : base(message) { _hasMessage = message != null; }

    public NoSuchFieldException(string message, Exception cause) : base(message, cause) { _hasMessage = message != null; }

    public NoSuchFieldException(Exception cause) : base(cause == null ? null : JThrowable.ToString(cause), cause) { _hasMessage = cause != null; }

    public override string Message => _hasMessage ? base.Message : null;
}

/// <summary>Mirrors java.lang.NoSuchMethodException.</summary>
public class NoSuchMethodException : ReflectiveOperationException
{
    /// <summary>true when a message or a cause was supplied (so Message returns the base message).</summary>
    private readonly bool _hasMessage;

    public NoSuchMethodException() : base((string)null) { }

    public NoSuchMethodException(string message) : base(message) { _hasMessage = message != null; }

    public NoSuchMethodException(string message, Exception cause) : base(message, cause) { _hasMessage = message != null; }

    public NoSuchMethodException(Exception cause) : base(cause == null ? null : JThrowable.ToString(cause), cause) { _hasMessage = cause != null; }

    public override string Message => _hasMessage ? base.Message : null;
}

/// <summary>Mirrors java.lang.IllegalAccessException.</summary>
public class IllegalAccessException : ReflectiveOperationException
{
    /// <summary>true when a message or a cause was supplied (so Message returns the base message).</summary>
    private readonly bool _hasMessage;

    public IllegalAccessException() : base((string)null) { }

    public IllegalAccessException(string message) : base(message) { _hasMessage = message != null; }

    public IllegalAccessException(string message, Exception cause) : base(message, cause) { _hasMessage = message != null; }

    public IllegalAccessException(Exception cause) : base(cause == null ? null : JThrowable.ToString(cause), cause) { _hasMessage = cause != null; }

    public override string Message => _hasMessage ? base.Message : null;
}

/// <summary>Mirrors java.lang.CloneNotSupportedException.</summary>
public class CloneNotSupportedException : Exception
{
    /// <summary>true when a message or a cause was supplied (so Message returns the base message).</summary>
    private readonly bool _hasMessage;

    public CloneNotSupportedException() : base(null) { }

    public CloneNotSupportedException(string message) : base(message) { _hasMessage = message != null; }

    public CloneNotSupportedException(string message, Exception cause) : base(message, cause) { _hasMessage = message != null; }

    public CloneNotSupportedException(Exception cause) : base(cause == null ? null : JThrowable.ToString(cause), cause) { _hasMessage = cause != null; }

    public override string Message => _hasMessage ? base.Message : null;
}

/// <summary>Mirrors java.lang.NegativeArraySizeException.</summary>
public class NegativeArraySizeException : RuntimeException
{
    /// <summary>true when a message or a cause was supplied (so Message returns the base message).</summary>
    private readonly bool _hasMessage;

    public NegativeArraySizeException() : base((string)null) { }

    public NegativeArraySizeException(string message) : base(message) { _hasMessage = message != null; }

    public NegativeArraySizeException(string message, Exception cause) : base(message, cause) { _hasMessage = message != null; }

    public NegativeArraySizeException(Exception cause) : base(cause == null ? null : JThrowable.ToString(cause), cause) { _hasMessage = cause != null; }

    public override string Message => _hasMessage ? base.Message : null;
}

/// <summary>Mirrors java.lang.Error.</summary>
public class Error : Exception
{
    /// <summary>true when a message or a cause was supplied (so Message returns the base message).</summary>
    private readonly bool _hasMessage;

    public Error() : base(null) { }

    public Error(string message) : base(message) { _hasMessage = message != null; }

    public Error(string message, Exception cause) : base(message, cause) { _hasMessage = message != null; }

    public Error(Exception cause) : base(cause == null ? null : JThrowable.ToString(cause), cause) { _hasMessage = cause != null; }

    public override string Message => _hasMessage ? base.Message : null;
}

/// <summary>Mirrors java.lang.NoClassDefFoundError.</summary>
public class NoClassDefFoundError : Error
{
    /// <summary>true when a message or a cause was supplied (so Message returns the base message).</summary>
    private readonly bool _hasMessage;

    public NoClassDefFoundError() : base((string)null) { }

    public NoClassDefFoundError(string message) : base(message) { _hasMessage = message != null; }

    public NoClassDefFoundError(string message, Exception cause) : base(message, cause) { _hasMessage = message != null; }

    public NoClassDefFoundError(Exception cause) : base(cause == null ? null : JThrowable.ToString(cause), cause) { _hasMessage = cause != null; }

    public override string Message => _hasMessage ? base.Message : null;
}

/// <summary>Mirrors java.lang.UnsatisfiedLinkError.</summary>
public class UnsatisfiedLinkError : Error
{
    /// <summary>true when a message or a cause was supplied (so Message returns the base message).</summary>
    private readonly bool _hasMessage;

    public UnsatisfiedLinkError() : base((string)null) { }

    public UnsatisfiedLinkError(string message) : base(message) { _hasMessage = message != null; }

    public UnsatisfiedLinkError(string message, Exception cause) : base(message, cause) { _hasMessage = message != null; }

    public UnsatisfiedLinkError(Exception cause) : base(cause == null ? null : JThrowable.ToString(cause), cause) { _hasMessage = cause != null; }

    public override string Message => _hasMessage ? base.Message : null;
}
