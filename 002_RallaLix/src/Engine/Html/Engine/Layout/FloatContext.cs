using System;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

#nullable enable
namespace RallaLix.Engine.Html.Engine.Layout
{
	/// <summary>
	/// A block formatting context's float bookkeeping.
	/// </summary>
	/// <remarks>
	/// Line boxes query the context for the free width beside the placed floats.
	/// </remarks>
	public class FloatContext
	{
		/// <summary>
		/// Placed floats, in placement order.
		/// </summary>
		private readonly List<FloatContext.Placed> floats;

		public float bfcLeft;

		public float bfcRight;

		private float topFloor;

		/// <param name="left">the block's left content edge</param>
		/// <param name="right">the block's right content edge</param>
		public FloatContext(float left, float right)
		{
			floats = new ArrayList<FloatContext.Placed>(0);
			// Stays negative infinity until the first float is added, so a caller needing
			// clearance sees no floor.
			topFloor = float.NegativeInfinity;
			bfcLeft = left;
			bfcRight = right;
		}

		/// <returns>true if no float was placed in this context</returns>
		public virtual bool IsEmpty()
		{
			return floats.IsEmpty();
		}

		/// <returns>all placed floats.</returns>
		public virtual List<FloatContext.Placed> GetFloats()
		{
			// This is the live list, so changes by the caller affect every later query.
			return floats;
		}

		/// <summary>Y of the lowest float top, for getting below floats (clear).</summary>
		/// <returns>the lowest float top.</returns>
		public virtual float FloatTopFloor()
		{
			return topFloor;
		}

		/// <summary>Places a float box.</summary>
		/// <param name="x">X of the float's left edge</param>
		/// <param name="y">Y of the float's top edge</param>
		public virtual void Add(Box box, bool left, float x, float y, float w, float h)
		{
			FloatContext.Placed placed = new();
			placed.box = box;
			placed.left = left;
			placed.top = y;
			placed.bottom = y + h;
			placed.leftEdge = x;
			placed.rightEdge = x + w;
			floats.Add(placed);
			// Keeps the largest top seen, so the result does not depend on the order floats were
			// added.
			topFloor = JMath.Max(topFloor, y);
		}

		/// <summary>X of the right edge of left floats crossing the given band.</summary>
		/// <param name="y">the band's Y.</param>
		/// <param name="height">the band's height (min. 0.01).</param>
		/// <returns>the left edge of the free space in the band.</returns>
		public virtual float LeftAt(float y, float height)
		{
			float edge = bfcLeft;
			// max, so that multiple left floats are not counted twice
			for (int i = 0; i < floats.Size(); i++)
			{
				FloatContext.Placed placed = floats.Get(i);
				if (placed.left && Crosses(placed, y, height))
				{
					edge = JMath.Max(edge, placed.rightEdge);
				}
			}
			return edge;
		}

		/// <summary>X of the left edge of right floats crossing the given band.</summary>
		/// <param name="y">the band's Y.</param>
		/// <param name="height">the band's height (min. 0.01).</param>
		/// <returns>the right edge of the free space in the band.</returns>
		public virtual float RightAt(float y, float height)
		{
			float edge = bfcRight;
			// min, so that multiple right floats are not counted twice
			for (int i = 0; i < floats.Size(); i++)
			{
				FloatContext.Placed placed = floats.Get(i);
				if (!placed.left && Crosses(placed, y, height))
				{
					edge = JMath.Min(edge, placed.leftEdge);
				}
			}
			return edge;
		}

		/// <summary>
		/// X of the right edge of left floats crossing the given band, at least
		/// <paramref name="containerLeft"/>
		/// </summary>
		/// <param name="y">the band's Y</param>
		/// <param name="height">the band's height (min. 0.01)</param>
		/// <param name="containerLeft">the lower limit</param>
		/// <returns>the right edge of left floats crossing the given band, at least containerLeft</returns>
		public virtual float LeftOf(float y, float height, float containerLeft)
		{
			// Starts from the caller's limit rather than bfcLeft, because floats of the whole
			// context can lie outside this container.
			float edge = containerLeft;
			// the BFC floats can be outside the container
			// max, so that multiple left floats are not counted twice
			for (int i = 0; i < floats.Size(); i++)
			{
				FloatContext.Placed placed = floats.Get(i);
				if (placed.left && Crosses(placed, y, height))
				{
					edge = JMath.Max(edge, placed.rightEdge);
				}
			}
			return edge;
		}

		/// <summary>
		/// X of the left edge of right floats crossing the given band, at most
		/// <paramref name="containerRight"/>
		/// </summary>
		/// <param name="y">the band's Y</param>
		/// <param name="height">the band's height (min. 0.01)</param>
		/// <param name="containerRight">the upper limit</param>
		/// <returns>
		/// X of the left edge of right floats crossing the given band, at most containerRight.
		/// </returns>
		public virtual float RightOf(float y, float height, float containerRight)
		{
			float edge = containerRight;
			// the BFC floats can be outside the container
			// min, so that multiple right floats are not counted twice
			for (int i = 0; i < floats.Size(); i++)
			{
				FloatContext.Placed placed = floats.Get(i);
				if (!placed.left && Crosses(placed, y, height))
				{
					edge = JMath.Min(edge, placed.leftEdge);
				}
			}
			return edge;
		}

		/// <summary>Horizontal free space of the given band.</summary>
		/// <param name="y">Y</param>
		/// <param name="height">height (min. 0.01)</param>
		/// <returns>horizontal free space of the given band</returns>
		public virtual float AvailableWidth(float y, float height)
		{
			// Clamped at 0 when left and right floats overlap, so callers never get a negative
			// width.
			return JMath.Max(0f, RightAt(y, height) - LeftAt(y, height));
		}

		/// <returns>true if the float crosses the band</returns>
		private static bool Crosses(FloatContext.Placed placed, float y, float height)
		{
			// The band height is raised to at least 0.01, so a zero-height band still meets the
			// floats it touches. Both ends are half-open: a float with top 10 and bottom 20 does
			// not cross a band at y=20, since its bottom is not greater than 20.
			float bandBottom = y + JMath.Max(height, 0.01f);
			return placed.top < bandBottom && placed.bottom > y;
		}

		/// <summary>Y of the nearest float bottom below the given point.</summary>
		/// <returns>Y of the nearest float bottom below the given point, or the point itself if there is none.</returns>
		public virtual float NextBandBelow(float y)
		{
			// float.MaxValue marks that no bottom was found; only bottoms strictly below y count.
			float nearest = float.MaxValue;
			for (int i = 0; i < floats.Size(); i++)
			{
				FloatContext.Placed placed = floats.Get(i);
				if (placed.bottom > y && placed.bottom < nearest)
				{
					nearest = placed.bottom;
				}
			}
			// Returning y itself when nothing lies below is how FindFloatY detects the end of the
			// floats.
			return nearest != float.MaxValue ? nearest : y;
		}

		/// <summary>Y below which the given clear keyword places new content.</summary>
		/// <param name="clear">'left', 'right' or 'both'</param>
		/// <returns>the lowest bottom of the floats the keyword clears.</returns>
		public virtual float Clearance(string clear)
		{
			bool left = JString.Equals(clear, baa.bgq.mb()) || JString.Equals(clear, baa.bgq.mC());
			bool right = JString.Equals(clear, baa.bgq.Lg()) || JString.Equals(clear, baa.bgq.mC());
			// Stays negative infinity when no float matches or the keyword is none of the three,
			// so any content Y is already below it.
			float y = float.NegativeInfinity;
			for (int i = 0; i < floats.Size(); i++)
			{
				FloatContext.Placed placed = floats.Get(i);
				if ((placed.left && left) || (!placed.left && right))
				{
					y = JMath.Max(y, placed.bottom);
				}
			}
			return y;
		}

		/// <summary>Lowest bottom Y of all placed floats, for self growth.</summary>
		/// <returns>lowest bottom Y of all placed floats, for self growth.</returns>
		public virtual float LowestBottom()
		{
			// Negative infinity for an empty context.
			float lowest = float.NegativeInfinity;
			for (int i = 0; i < floats.Size(); i++)
			{
				lowest = JMath.Max(lowest, floats.Get(i).bottom);
			}
			return lowest;
		}

		/// <summary>
		/// Finds a Y at which a new float, which needs
		/// <paramref name="width"/>
		/// units of free width, fits.
		/// </summary>
		/// <param name="y">the earliest candidate position</param>
		/// <param name="width">the float's outer width</param>
		/// <returns>
		/// a Y at which a new float, which needs
		/// <paramref name="width"/>
		/// units of free width, fits
		/// </returns>
		public virtual float FindFloatY(float y, float width)
		{
			float y0 = y;
			// At most 200 steps. Each step moves strictly down to the next float bottom, so the
			// loop also ends once the floats run out.
			for (int i = 0; i < 200; i++)
			{
				// moves down by float bands
				if (AvailableWidth(y0, 1f) >= width - 0.01f)
				{
					return y0;
				}
				float y1 = NextBandBelow(y0);
				// With no float bottom below y0, the space is free of floats and y0 is taken even
				// if it is narrower than width.
				if (y1 <= y0)
				{
					// no float below
					return y0;
				}
				y0 = y1;
			}
			return y0;
		}

		/// <summary>A float.</summary>
		public class Placed
		{
			/// <summary>the layout box of the float</summary>
			public Box box;

			/// <summary>true for float left</summary>
			public bool left;

			/// <summary>top margin edge</summary>
			public float top;

			/// <summary>bottom margin edge</summary>
			public float bottom;

			/// <summary>outer left edge</summary>
			public float leftEdge;

			/// <summary>outer right edge</summary>
			public float rightEdge;
		}
	}
}
