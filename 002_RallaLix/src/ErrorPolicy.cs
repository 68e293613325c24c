/*
 * Wraps each value of the engine's ErrorPolicy enum in one cached ErrorPolicy object, created in
 * the static constructor. Every lookup by value or by name returns that same reference, so
 * reference equality matches value equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RallaLix;

public class ErrorPolicy
{
    internal readonly Engine.Constants.ErrorPolicy _error_policy;
    
    private static readonly Dictionary<Engine.Constants.ErrorPolicy, ErrorPolicy> _values;
    
    private ErrorPolicy(Engine.Constants.ErrorPolicy errorPolicy)
    {
        _error_policy = errorPolicy;
    }
    
    static ErrorPolicy()
    {
        _values = new Dictionary<Engine.Constants.ErrorPolicy, ErrorPolicy>();
        foreach (var _enumValue in Enum.GetValues<Engine.Constants.ErrorPolicy>())
        {
            // The indexer is used instead of Add, so a duplicate value from GetValues overwrites
            // the entry instead of throwing.
            _values[_enumValue] = new ErrorPolicy(_enumValue);
        }
    }

    internal static ErrorPolicy FromEngine(Engine.Constants.ErrorPolicy value)
    {
        // A cast number that names no member has no entry, so the lookup throws
        // KeyNotFoundException.
        return _values[value];
    }
    
    internal static ErrorPolicy? FromEngine(Engine.Constants.ErrorPolicy? value)
    {
        return value == null ? null : _values[value.Value];
    }

    public static ErrorPolicy ValueOf(string name)
    {
        // Matching is case-sensitive. TryParse also accepts numeric text such as "99", which
        // IsDefined then rejects, and a null name fails TryParse and reaches the
        // ArgumentException.
        if (!Enum.TryParse<Engine.Constants.ErrorPolicy>(name, false, out var _result)
            || !Enum.IsDefined(_result))
        {
            throw new ArgumentException("No enum constant RallaLix.ErrorPolicy." + name);
        }
        return _values[_result];
    }
    
    public static ErrorPolicy[]  Values()
    {
        // Order follows Enum.GetValues, which sorts by underlying value, and each call returns a
        // new array.
        return [.. Enum.GetValues<Engine.Constants.ErrorPolicy>().Select(_x => _values[_x])];
    }

    public static ErrorPolicy NONE => _values[Engine.Constants.ErrorPolicy.NONE];

    public static ErrorPolicy NORMAL => _values[Engine.Constants.ErrorPolicy.NORMAL];

    public static ErrorPolicy PEDANTIC => _values[Engine.Constants.ErrorPolicy.PEDANTIC];

    public static ErrorPolicy RELAXED => _values[Engine.Constants.ErrorPolicy.RELAXED];

    public static ErrorPolicy STRICT => _values[Engine.Constants.ErrorPolicy.STRICT];

    public string EnumName => _error_policy.ToString();

    public override string ToString()
    {
        return _error_policy.ToString();
    }
}
