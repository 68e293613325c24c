/*
 * Models a CSS-style length as a float plus a nullable Type tag, and turns it into pixel-like
 * numbers. Percent values are stored as fractions and scaled by a caller-supplied base. Relative
 * and RootRelative values are scaled by a font size or rem base, taken from an Element or set to
 * 16 when it is null, and every other type uses the raw number. Results are clamped to ±MAX_LENGTH
 * before integer rounding. Shared constants such as UNDEFINED and DEFAULT_0 are recognised by
 * reference, so callers must hand back those exact instances for the shortcuts to apply.
 */
using System;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Engine.Html.Doc.Elements;

namespace RallaLix.Engine.Html.Doc.Util
{
	public class Length : Comparable<Length>
	{
		public enum PhysicalUnit
		{
			MM,
			CM,
			PT,
			PA,
			IN
		}

		public enum Type
		{
			Percent,
			Relative,
			RootRelative,
			Fixed,
			Default,
			Auto,
			Intrinsic,
			MinIntrinsic,
			MinContent,
			MaxContent,
			FillAvailable,
			FitContent,
			Calculated,
			Fraction,
			Undefined
		}

		/// <summary>
		/// Tolerance that matches the 1E-05 literal written out in IsZero, IsNegative and
		/// AreEssentiallyEqual.
		/// </summary>
		public const double EPSILON = 1e-05;

		protected internal readonly float length;

		protected internal readonly Type? type;

		/// <summary>
		/// Built by the parameterless constructor, so it is an Auto length of 0; the compute
		/// methods return 0 for this exact instance before looking at its type.
		/// </summary>
		public static readonly Length UNDEFINED = new Length();

		public static readonly Length DEFAULT_0 = new Length(Type.Fixed, 0f);

		public static readonly Length DEFAULT_1 = new Length(Type.Fixed, 1f);

		public static readonly Length DEFAULT_2 = new Length(Type.Fixed, 2f);

		/// <summary>
		/// Default-typed, so the compute methods take their last branch and yield 1.2 unscaled.
		/// </summary>
		public static readonly Length NORMAL = new Length(Type.Default, 1.2f);

		/// <summary>
		/// Both are Percent-typed with negative values, so ComputeValue would scale base_ by -2 or
		/// -1; any other Percent length with the same value compares equal to them.
		/// </summary>
		public static readonly Length MAX_CONTENT = new Length(Type.Percent, -2f);

		public static readonly Length FILL_AVAILABLE_INLINE = new Length(Type.Percent, -1f);

		public const float MAX_LENGTH = 100000f;

		public Length()
		{
			length = 0f;
			type = Type.Auto;
		}

		/// <summary>
		/// A bare number is tagged Auto, so IsUndefined reports true for it.
		/// </summary>
		public Length(float i)
		{
			length = i;
			type = Type.Auto;
		}

		public Length(Type? vtype, float value)
		{
			type = vtype;
			length = value;
		}

		public static Length Instance(Type? vtype, double value)
		{
			return new Length(vtype, (float)value);
		}

		public static Length Instance(Type? vtype, double value, PhysicalUnit? unit)
		{
			return new PhysicalLength(vtype, (float)value, unit);
		}

		/// <summary>
		/// Percent values are stored as fractions, so 0.5 prints as 50; Relative and RootRelative
		/// print the raw float; every other type goes through JavaCast.ToInt.
		/// </summary>
		public override string ToString()
		{
			if (IsRelative())
			{
				return JString.ValueOf(length) + baa.bgq.BG();
			}
			if (IsRootRelative())
			{
				return JString.ValueOf(length) + baa.bgq.BM();
			}
			if (IsPercent())
			{
				return JavaCast.ToInt(length * 100f) + baa.bgq.Bp();
			}
			return JavaCast.ToInt(length) + baa.bgq.M();
		}

		/// <summary>
		/// Tests equality only, not order: it gives 0 when type and value match and other is not a
		/// PhysicalLength, and 32767 otherwise. Because NaN != NaN, a NaN length never compares
		/// equal, not even to itself.
		/// </summary>
		public virtual int CompareTo(Length other)
		{
			return (other != null && type == other.type && length == other.length && !(other is PhysicalLength)) ? 0 : 32767;
		}

		public override bool Equals(object other)
		{
			if (other is not Length)
			{
				return false;
			}
			return CompareTo((Length)other) == 0;
		}

		public override int GetHashCode()
		{
			return 31 * JObject.HashCodeOf(type) + JFloat.FloatToIntBits(length);
		}

		public virtual float Value()
		{
			return length;
		}

		public virtual bool IsNaN()
		{
			return !(length == length);
		}

		/// <summary>
		/// Example: 250000 becomes 100000 and -250000 becomes -100000; NaN fails both tests and
		/// passes through unchanged.
		/// </summary>
		private static float Clamp(float value)
		{
			if (value > 100000f)
			{
				return 100000f;
			}
			if (value < -100000f)
			{
				return -100000f;
			}
			return value;
		}

		/// <summary>
		/// Adds 0.5 before conversion, so 2.5 gives 3.
		/// </summary>
		public virtual int IntValue()
		{
			return JavaCast.ToInt(Value() + 0.5f);
		}

		/// <summary>
		/// Null counts as zero. The shortcuts compare by reference, so only the shared constants
		/// themselves skip the virtual call through which LengthCalc substitutes its own
		/// evaluation.
		/// </summary>
		public static int ComputeIntValue(Length l, float base_, float fontSize, float rembase)
		{
			if (l == null || l == DEFAULT_0)
			{
				return 0;
			}
			if (l == DEFAULT_1)
			{
				return 1;
			}
			if (l == DEFAULT_2)
			{
				return 2;
			}
			return l.ComputeIntValue(base_, fontSize, rembase);
		}

		/// <summary>
		/// Example: a Percent of 0.25 with base_ 10 gives 2.5, which is clamped and then moved 0.5
		/// away from zero to 3.0 before conversion; -2.5 likewise becomes -3.0. fontSize and
		/// rembase pass through JavaCast.ToInt before they multiply the value.
		/// </summary>
		public virtual int ComputeIntValue(float base_, float fontSize, float rembase)
		{
			if (this == UNDEFINED)
			{
				return 0;
			}
			float num;
			if (IsPercent())
			{
				num = Value() * base_;
			}
			else if (IsRelative())
			{
				num = Value() * JavaCast.ToInt(fontSize);
			}
			else if (IsRootRelative())
			{
				num = Value() * JavaCast.ToInt(rembase);
			}
			else
			{
				num = Value();
			}
			num = Clamp(num);
			return JavaCast.ToInt(num + (float)((num > 0f) ? 0.5 : (-0.5)));
		}

		public static float ComputeValue(Length l, float base_, float fontSize, float rembase)
		{
			if (l == null || l == DEFAULT_0)
			{
				return 0f;
			}
			if (l == DEFAULT_1)
			{
				return 1f;
			}
			if (l == DEFAULT_2)
			{
				return 2f;
			}
			return l.ComputeValue(base_, fontSize, rembase);
		}

		/// <summary>
		/// Same scaling as the int overload, but the result is only clamped, not rounded; for
		/// example, a Relative 1.5 with fontSize 16 gives 24.
		/// </summary>
		public virtual float ComputeValue(float base_, float fontSize, float rembase)
		{
			if (this == UNDEFINED)
			{
				return 0f;
			}
			float a;
			if (IsPercent())
			{
				a = Value() * base_;
			}
			else if (IsRelative())
			{
				a = Value() * JavaCast.ToInt(fontSize);
			}
			else if (IsRootRelative())
			{
				a = Value() * JavaCast.ToInt(rembase);
			}
			else
			{
				a = Value();
			}
			return Clamp(a);
		}

		public static int ComputeIntValue(Length l, float base_, Element element)
		{
			if (l == null || l == DEFAULT_0)
			{
				return 0;
			}
			if (l == DEFAULT_1)
			{
				return 1;
			}
			if (l == DEFAULT_2)
			{
				return 2;
			}
			return l.ComputeIntValue(base_, element);
		}

		/// <summary>
		/// Scales like the three-float overload, except that font size and rem base are read from
		/// the element, or set to 16 when it is null.
		/// </summary>
		public virtual int ComputeIntValue(float base_, Element element)
		{
			if (this == UNDEFINED)
			{
				return 0;
			}
			float num;
			if (IsPercent())
			{
				num = Value() * base_;
			}
			else if (IsRelative())
			{
				num = Value() * ((element == null) ? 16 : JavaCast.ToInt(element.GetFontSize()));
			}
			else if (IsRootRelative())
			{
				num = Value() * ((element == null) ? 16 : JavaCast.ToInt(element.GetRemBase()));
			}
			else
			{
				num = Value();
			}
			num = Clamp(num);
			return JavaCast.ToInt(num + (float)((num > 0f) ? 0.5 : (-0.5)));
		}

		public static float ComputeValue(Length l, float base_, Element element)
		{
			if (l == null || l == DEFAULT_0)
			{
				return 0f;
			}
			if (l == DEFAULT_1)
			{
				return 1f;
			}
			if (l == DEFAULT_2)
			{
				return 2f;
			}
			return l.ComputeValue(base_, element);
		}

		public virtual float ComputeValue(float base_, Element element)
		{
			if (this == UNDEFINED)
			{
				return 0f;
			}
			float a;
			if (IsPercent())
			{
				a = Value() * base_;
			}
			else if (IsRelative())
			{
				a = Value() * ((element == null) ? 16 : JavaCast.ToInt(element.GetFontSize()));
			}
			else if (IsRootRelative())
			{
				a = Value() * ((element == null) ? 16 : JavaCast.ToInt(element.GetRemBase()));
			}
			else
			{
				a = Value();
			}
			return Clamp(a);
		}

		public virtual bool IsFixed()
		{
			return type == Type.Fixed;
		}

		public virtual bool IsPercentOrCalculated()
		{
			return IsPercent() || IsCalc();
		}

		public virtual bool IsPositive()
		{
			return length >= 0f;
		}

		public virtual bool IsAuto()
		{
			return type == Type.Auto;
		}

		public virtual bool IsPercent()
		{
			return type == Type.Percent;
		}

		public virtual bool IsCalc()
		{
			return false;
		}

		public virtual bool IsRootRelative()
		{
			return type == Type.RootRelative;
		}

		public virtual float Percent()
		{
			return length * 100f;
		}

		/// <summary>
		/// Only values in [0, 1E-05) count as zero; a tiny negative such as -1E-06 is neither zero
		/// here nor IsNegative, which needs a value below -1E-05.
		/// </summary>
		public virtual bool IsZero()
		{
			return length >= 0f && length < 1E-05;
		}

		public static bool IsZero(float f)
		{
			return f >= 0f && f < 1E-05;
		}

		public static bool IsZeroOrLess(float f)
		{
			return f < 1E-05;
		}

		public virtual bool IsRelative()
		{
			return type == Type.Relative;
		}

		/// <summary>
		/// Auto counts as undefined too, so UNDEFINED and any Length built from a bare float report
		/// true.
		/// </summary>
		public virtual bool IsUndefined()
		{
			return type == Type.Undefined || type == Type.Auto;
		}

		public virtual Type? Type_()
		{
			return type;
		}

		public virtual bool IsNegative()
		{
			return length < -1E-05;
		}

		/// <summary>
		/// Relative test: the difference must be within 1E-05 of both magnitudes. Example: 100000
		/// and 100000.5 differ by 0.5, a ratio of 5E-06, so they match; 0 never matches a nonzero
		/// value, because dividing by 0 yields float.MaxValue.
		/// </summary>
		public static bool AreEssentiallyEqual(float u, float v)
		{
			if (u == v)
			{
				return true;
			}
			float num = JMath.Abs(u - v);
			return SafeFPDivision(num, JMath.Abs(u)) <= 1E-05 && SafeFPDivision(num, JMath.Abs(v)) <= 1E-05;
		}

		/// <summary>
		/// When v is below 1 and u exceeds v times the float maximum (computed in double), it
		/// returns float.MaxValue instead of overflowing. When v is above 1 and u is under v times
		/// float.Epsilon, the smallest positive float, it returns 0.
		/// </summary>
		public static float SafeFPDivision(float u, float v)
		{
			if (v < 1f && u > v * 3.4028234663852886E+38)
			{
				return float.MaxValue;
			}
			if (v > 1f && u < v * float.Epsilon)
			{
				return 0f;
			}
			return u / v;
		}

		/// <summary>
		/// Fixed, Percent, calculated and Relative lengths count; RootRelative and Auto do not.
		/// </summary>
		public virtual bool IsSpecified()
		{
			return IsFixed() || IsPercentOrCalculated() || IsRelative();
		}

		/// <summary>
		/// From here down, each query answers false for a plain Length whatever its type field
		/// holds, so a Length of Type.MaxContent still returns false from IsMaxContent.
		/// </summary>
		public virtual bool IsMinContent()
		{
			return false;
		}

		public virtual bool IsMaxContent()
		{
			return false;
		}

		public virtual bool IsFitContent()
		{
			return false;
		}

		public virtual bool IsIntrinsicOrAuto()
		{
			return false;
		}

		public virtual bool IsIntrinsic()
		{
			return false;
		}

		public virtual bool IsSpecifiedOrIntrinsic()
		{
			return false;
		}

		public virtual bool IsPhysical()
		{
			return false;
		}
	}
}
