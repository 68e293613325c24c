/*
 * Holds a length tagged with an optional physical unit. ToString prints the value with a suffix
 * chosen by its kind, and CompareTo only tests for equality. ComputeIntValue and ComputeValue
 * scale the value by a fixed factor per unit and divide by the document context's scale. A length
 * with no unit is returned unchanged.
 */
using System;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Doc.Css;
using RallaLix.Engine.Html.Doc;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Util;

namespace RallaLix.Engine.Html.Doc.Util
{
	public class PhysicalLength : Length {

		/// <summary>
		/// May be null. In that case the conversions skip scaling and use the raw length.
		/// </summary>
		private readonly Length.PhysicalUnit? unit;

		public PhysicalLength(Length.Type? vtype, float value, Length.PhysicalUnit? unit)
             : base(vtype, value)
        {
			this.unit = unit;
		}

		public override string ToString() {

			if (IsRelative()) {
				return JString.ValueOf(length) + baa.bgq.BG();
			}
			else if (IsRootRelative()) {
				return JString.ValueOf(length) + baa.bgq.BM();
			}
			else if (IsPercent()) {
				// Percentages are stored as fractions: 0.25 prints as 25 followed by the suffix.
				return JavaCast.ToInt((double)(length * 100f)).ToString() + baa.bgq.Bp();
			}
			else {
				// Any other kind prints the value followed by the unit.
				return JString.ValueOf(length) + unit;
			}
		}

		/// <summary>
		/// Returns 0 only when other is a PhysicalLength with the same type, length and unit. Every
		/// other case, null included, gives Int16.MaxValue (32767), so no ordering is defined.
		/// </summary>
		public override int CompareTo(Length other) {

			if (other == null || type != other.type || length != other.length){
				return Int16.MaxValue;
			}

			if (!(other is PhysicalLength) || unit != ((PhysicalLength)other).unit){
				return Int16.MaxValue;
			}

			return 0;
		}

		private static float GetUnitScale(Context context) {
			// unitScale wins when positive; otherwise the context's scale is used.
			return context.unitScale > 0 ? context.unitScale : context.scale;
		}

		/// <summary>
		/// The reference check against UNDEFINED gives 0. The divisor is 1 when there is no element
		/// or the scale is 0. Adding 0.5 before truncating rounds halves up: 2 IN at scale 2 gives
		/// 2*72*0.5+0.5 = 72.5, which becomes 72. base_ matters only for the fallback through
		/// ComputeValue.
		/// </summary>
		public override int ComputeIntValue(float base_, Element element) {
			if (this == Length.UNDEFINED) {
				return 0;
			}

			float scale = element == null ? 1f : GetUnitScale(element.GetDocument().GetContext());
			double num = 1f / (scale == 0 ? 1f : scale);
			Length.PhysicalUnit? physicalUnit = unit;
			if (physicalUnit.HasValue) {
				switch (physicalUnit.Value) {
				case Length.PhysicalUnit.CM:
					return JavaCast.ToInt(length * 10f * 2.835 * num + 0.5);
				case Length.PhysicalUnit.MM:
					return JavaCast.ToInt(length * 2.835 * num + 0.5);
				case Length.PhysicalUnit.IN:
					return JavaCast.ToInt(length * 72d * num + 0.5);
				case Length.PhysicalUnit.PT:
					// PT is the identity factor, so every other unit is converted into the same
					// unit as PT.
					return JavaCast.ToInt(length * num + 0.5);
				case Length.PhysicalUnit.PA:
					return JavaCast.ToInt(length * 12f * num + 0.5);
				}
			}

			return JavaCast.ToInt((double)ComputeValue(base_, element));
		}

		/// <summary>
		/// Uses the same factors and scale handling as ComputeIntValue but does not round. base_ is
		/// not used, and the default case returns the length unchanged.
		/// </summary>
		public override float ComputeValue(float base_, Element element) {
			if (this == Length.UNDEFINED) {
				return 0f;
			}

			float scale = element == null ? 1f : GetUnitScale(element.GetDocument().GetContext());
			double num = 1f / (scale == 0 ? 1f : scale);

			Length.PhysicalUnit? physicalUnit = unit;
			if(physicalUnit.HasValue)
            switch (physicalUnit.Value) {
			case Length.PhysicalUnit.CM:
				return (float)(length * 10f * 2.835 * num);
			case Length.PhysicalUnit.MM:
				return (float)(length * 2.835 * num);
			case Length.PhysicalUnit.IN:
				return (float)(length * 72d * num);
			case Length.PhysicalUnit.PT:
				return (float)(length * num);
			case Length.PhysicalUnit.PA:
				return (float)(length * 12f * num);
			default:
				return (float)length;
			}
			return (float)length;
		}

		public override bool IsPhysical() {
			return true;
		}

        public override bool Equals(object other) 
        {
            return base.Equals(other);
        }

        public override int GetHashCode() 
        {
            return base.GetHashCode();
        }
    }
}
