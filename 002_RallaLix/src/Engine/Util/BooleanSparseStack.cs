namespace RallaLix.Engine.Util
{
	/// <summary>This is a speed-efficient stack-based solution for maintaining runs of Boolean values</summary>
	/// <remarks>
	/// This is a speed-efficient stack-based solution for maintaining runs of Boolean values
	/// <p>Traditionally runs of equal values can be represented by counts, but that is awkward when maintaining or changing
	/// the counts. ALSO the lengths of the runs are not that great. THIS puts the items in maintains a stack of values. each element of the stack
	/// contains a count of a run of Booleans identified in the stack as being TRUE. so if the order of the booleans is TRUE TRUE FALSE TRUE TRUE
	/// then the first the first element of the stack will contain the count of '2' and the next element of the stack
	/// will conatin the count of FALSE items '1' and then the final element of the stack will contain the value '2'.
	/// To identify the value each stack element contains either 0 for True or value &gt; 0 for FALSE
	/// </p>
	/// <p>
	/// There is an initial value of TRUE in the stack - makes the class code cleaner
	/// </p>
	/// </remarks>
	public class BooleanSparseStack
	{
		/// <summary>
		/// Each slot holds the number of false values pushed on top of one true; a slot of 0 is a
		/// bare true, so true, false, false is one slot holding 2.
		/// </summary>
		private sbyte[] stack;

		// the next available location in the array
		private int sp;

		public BooleanSparseStack(int SIZE)
			: base()
		{
			// A size of 0 still works, because Push grows the array to 1 before writing the first
			// slot.
			stack = new sbyte[SIZE];
			// initial value is a true
			Push(true);
		}

		/*
		* push true or false - how this works
		* for false just increment the current one because it is already non-zero - and handles all the counts
		* for true we are always going to add another slot so manage the size of the stack - grow it if it gets full
		* so we assume that there is space in the stack
		*/
		public void Push(bool b)
		{
			if (b)
			{
				if (sp == stack.Length)
				{
					Extend();
				}
				// A true always opens a new slot at 0; later falses raise this count.
				stack[sp++] = 0;
			}
			else
			{
				// A false never grows the array; it only raises the top count, which relies on the
				// initial true so that sp is never 0 here.
				stack[sp - 1]++;
			}
		}

		/*
		* pop takes the value off the stack and uses it to return true or false.
		* YOU SHOULD CHECK FOR EMPTY beforehand
		*/
		public bool Pop()
		{
			// Slot 0 is the initial true and is never popped, so with sp at 1 or below this
			// returns false.
			if (sp > 1)
			{
				if (stack[sp - 1] > 0)
				{
					// Taking one false off the top run keeps that slot, and with it the true
					// beneath.
					stack[sp - 1]--;
					return (false);
				}
				sp--;
				return (true);
			}
			return (false);
		}

		/*
		* peek at the stack without taking values off it.
		* YOU SHOULD CHECK FOR EMPTY beforehand
		*/
		public bool Peek()
		{
			// This uses the same bounds as Pop, so Peek and Pop agree on every state.
			if (sp > 1)
			{
				if (stack[sp - 1] > 0)
				{
					return (false);
				}
				return (true);
			}
			return (false);
		}

		// is the stack empty?
		public virtual bool IsEmpty()
		{
			return (sp < 2);
		}

		public virtual bool IsFull()
		{
			return (sp > 127);
		}

		// grow the capacity of the stack by half
		private void Extend()
		{
			// The growth is length + length/2 + 1, so 4 becomes 7 and 0 becomes 1; the +1 keeps an
			// empty array growing.
			stack = RallaLix.Java.Util.Arrays.CopyOf<sbyte>(stack, stack.Length + stack.Length / 2 + 1);
		}
	}
}
