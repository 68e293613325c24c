/*
 * Represents a calculated length as an array of terms, in which operands are ordinary Lengths and
 * operators are LengthCalcOp objects; LengthCalcOp extends Length so both kinds fit in one array.
 * All evaluation goes to Formula.Eval with a percent base, a font size and a rem base. The Element
 * overloads first read font size and rem base from the element, using 16 for each when it is null.
 * Because IsCalc returns true, these instances count as IsPercentOrCalculated and IsSpecified.
 */
using System.Linq;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Engine.Html.Doc.Elements;

namespace RallaLix.Engine.Html.Doc.Util
{
	public class LengthCalc : Length
	{
		public class LengthCalcOp : Length
		{
			public enum OP
			{
				ADD,
				SUB,
				MUL,
				DIV,
				LB,
				RB,
				POW
			}

			public OP? operation;

			/// <summary>
			/// Characters are tested in a fixed order and the first hit wins, so a string holding
			/// both '+' and '-' becomes ADD; a string with none of the seven characters also
			/// becomes ADD.
			/// </summary>
			public LengthCalcOp(string op)
			{
				if (JString.IndexOf(op, '+') >= 0)
				{
					operation = OP.ADD;
				}
				else if (JString.IndexOf(op, '-') >= 0)
				{
					operation = OP.SUB;
				}
				else if (JString.IndexOf(op, '*') >= 0)
				{
					operation = OP.MUL;
				}
				else if (JString.IndexOf(op, '/') >= 0)
				{
					operation = OP.DIV;
				}
				else if (JString.IndexOf(op, '(') >= 0)
				{
					operation = OP.LB;
				}
				else if (JString.IndexOf(op, ')') >= 0)
				{
					operation = OP.RB;
				}
				else if (JString.IndexOf(op, '^') >= 0)
				{
					operation = OP.POW;
				}
				else
				{
					operation = OP.ADD;
				}
			}

			public override string ToString()
			{
				if (operation.HasValue)
				{
					switch (operation.Value)
					{
					case OP.ADD:
						return baa.bgq.eY();
					case OP.SUB:
						return baa.bgq.bX();
					case OP.MUL:
						return baa.bgq.YH();
					case OP.DIV:
						return baa.bgq.KV();
					case OP.LB:
						return baa.bgq.jA();
					case OP.RB:
						return baa.bgq.eq();
					case OP.POW:
						return baa.bgq.BsB();
					}
				}
				return baa.bgq.nV();
			}

			public override bool Equals(object o)
			{
				if (o is not LengthCalcOp)
				{
					return false;
				}
				return operation == ((LengthCalcOp)o).operation;
			}

			public override int GetHashCode()
			{
				if (operation.HasValue)
				{
					return JObject.HashCodeOf(operation);
				}
				return 0;
			}
		}

		private Length[] terms;

		/// <summary>
		/// Stored as Calculated with value 0; the field keeps a reference to the caller's array.
		/// </summary>
		public LengthCalc(Length[] params_)
			: base(Type.Calculated, 0f)
		{
			terms = params_;
		}

		public override float ComputeValue(float base_, Element element)
		{
			return ComputeValue(base_, (element == null) ? 16 : JavaCast.ToInt(element.GetFontSize()), (element == null) ? 16 : JavaCast.ToInt(element.GetRemBase()));
		}

		public override int ComputeIntValue(float base_, Element element)
		{
			float num = ComputeValue(base_, element);
			// Zero maps straight to 0; any other value moves 0.5 away from zero before conversion,
			// so 2.5 becomes 3.0.
			return JavaCast.ToInt((num == 0f) ? 0f : (num + (float)((num > 0f) ? 0.5 : (-0.5))));
		}

		public override int ComputeIntValue(float base_, float fontSize, float rembase)
		{
			double num = Formula.Eval(terms, base_, fontSize, rembase);
			return JavaCast.ToInt(num + (float)((num > 0.0) ? 0.5 : (-0.5)));
		}

		public override float ComputeValue(float base_, float fontSize, float rembase)
		{
			return (float)Formula.Eval(terms, base_, fontSize, rembase);
		}

		public override bool IsCalc()
		{
			return true;
		}

		/// <summary>
		/// Evaluates with base 0 and 16 for both font size and rem base, the same defaults used for
		/// a null element.
		/// </summary>
		public override float Value()
		{
			return (float)Formula.Eval(terms, 0f, 16f, 16f);
		}

		public override string ToString()
		{
			// Joins the text of the non-null terms with no separators.
			StringBuilder stringBuilder = new StringBuilder();
			Length[] array = terms;
			foreach (Length length in array)
			{
				if (length != null)
				{
					stringBuilder.Append(length.ToString());
				}
			}
			return stringBuilder.ToString();
		}

		public override bool Equals(object o)
		{
			// Requires the exact runtime type LengthCalc and element-wise equal terms; the
			// inherited length field is not compared.
			if (o == null || JObject.GetType(o) != typeof(LengthCalc))
			{
				return false;
			}
			return Arrays.Equals(terms, ((LengthCalc)o).terms);
		}

		public override int GetHashCode()
		{
			return Arrays.GetHashCode(terms);
		}
	}
}
