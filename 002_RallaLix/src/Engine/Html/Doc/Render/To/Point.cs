using System;

namespace RallaLix.Engine.Html.Doc.Render.To
{
	public class Point
	{
		public float x;

		public float y;

		/// <summary>Constructor for the Point object</summary>
		/// <param name="x">x param</param>
		/// <param name="y">y param</param>
		public Point(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		/// <summary>Distance to another point</summary>
		/// <param name="p2">the other point</param>
		public virtual float Distance(Point p2)
		{
			float dx = p2.x - x;
			float dy = p2.y - y;
			// Euclidean distance, computed in double and narrowed to float; for (0,0) to (3,4) it
			// returns 5.
			return (float)(Math.Sqrt((dx * dx + dy * dy)));
		}
	}
}
