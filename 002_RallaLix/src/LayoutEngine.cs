/*
 * Applies the same cached-instance pattern as ErrorPolicy to the engine's LayoutEngine enum: one
 * wrapper per value is built in the static constructor, FromEngine and ValueOf return those shared
 * instances, and ToString and EnumName both give the engine member's name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RallaLix;

public class LayoutEngine
{
    internal readonly Engine.Constants.LayoutEngine _layout_engine;
    
    private static readonly Dictionary<Engine.Constants.LayoutEngine, LayoutEngine> _values;
    
    private LayoutEngine(Engine.Constants.LayoutEngine layoutEngine)
    {
        _layout_engine = layoutEngine;
    }
    
    static LayoutEngine()
    {
        _values = new Dictionary<Engine.Constants.LayoutEngine, LayoutEngine>();
        foreach (var _enumValue in Enum.GetValues<Engine.Constants.LayoutEngine>())
        {
            _values[_enumValue] = new LayoutEngine(_enumValue);
        }
    }

    internal static LayoutEngine FromEngine(Engine.Constants.LayoutEngine value)
    {
        return _values[value];
    }
    
    internal static LayoutEngine? FromEngine(Engine.Constants.LayoutEngine? value)
    {
        // Null passes through as null, and any non-null value must be a defined member or the
        // lookup throws.
        return value == null ? null : _values[value.Value];
    }

    public static LayoutEngine ValueOf(string name)
    {
        // An unknown or differently cased name, or a number outside the defined members, throws
        // ArgumentException with the name appended.
        if (!Enum.TryParse<Engine.Constants.LayoutEngine>(name, false, out var _result)
            || !Enum.IsDefined(_result))
        {
            throw new ArgumentException("No enum constant RallaLix.LayoutEngine." + name);
        }
        return _values[_result];
    }
    
    public static LayoutEngine[]  Values()
    {
        return [.. Enum.GetValues<Engine.Constants.LayoutEngine>().Select(_x => _values[_x])];
    }

    /// <summary>
    /// Each static property reads the fixed dictionary, so v40 returns the same instance on every
    /// access.
    /// </summary>
    public static LayoutEngine v40 => _values[Engine.Constants.LayoutEngine.v40];

    public static LayoutEngine v42 => _values[Engine.Constants.LayoutEngine.v42];

    public string EnumName => _layout_engine.ToString();

    public override string ToString()
    {
        return _layout_engine.ToString();
    }
}
