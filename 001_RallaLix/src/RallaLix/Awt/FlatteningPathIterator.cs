using System.Collections.Generic;
using static RallaLix.Awt.PathIterator;

namespace RallaLix.Awt;

/// <summary>
/// Gives the segments of another iterator with every curve replaced by straight lines that stay
/// within the flatness distance of it. A curve is halved at most limit times.
/// </summary>
public class FlatteningPathIterator : PathIterator
{
	private readonly PathIterator src;
	private readonly double squareflat;
	private readonly int limit;
	/// <summary>
	/// Output for one source segment at a time. Each entry is {type, x, y}, or just {SEG_CLOSE}.
	/// </summary>
	private readonly List<double[]> pending = new List<double[]>();
	private readonly double[] coords = new double[6];
	private int index;
	private double moveX, moveY, lastX, lastY;

	public FlatteningPathIterator(PathIterator src, double flatness) : this(src, flatness, 10)
	{
	}

	public FlatteningPathIterator(PathIterator src, double flatness, int limit)
	{
		if (flatness < 0.0)
		{
			throw new System.ArgumentException("flatness must be >= 0");
		}
		if (limit < 0)
		{
			throw new System.ArgumentException("limit must be >= 0");
		}
		this.src = src;
		// Stored squared so distances compare without a square root.
		squareflat = flatness * flatness;
		this.limit = limit;
		// Loading here makes the first segment readable before any Next call.
		Load();
	}

	public int GetWindingRule() => src.GetWindingRule();

	public bool IsDone() => index >= pending.Count;

	public void Next()
	{
		index++;
		// The source advances only once every pending segment of the current one has been
		// returned.
		if (index >= pending.Count && !src.IsDone())
		{
			src.Next();
			Load();
		}
	}

	public int CurrentSegment(double[] coords)
	{
		double[] seg = pending[index];
		int type = (int)seg[0];
		// A close segment leaves coords untouched.
		if (type != SEG_CLOSE)
		{
			coords[0] = seg[1];
			coords[1] = seg[2];
		}
		return type;
	}

	public int CurrentSegment(float[] coords)
	{
		double[] seg = pending[index];
		int type = (int)seg[0];
		if (type != SEG_CLOSE)
		{
			coords[0] = (float)seg[1];
			coords[1] = (float)seg[2];
		}
		return type;
	}

	/// <summary>
	/// Turns the current source segment into the pending output segments.
	/// </summary>
	private void Load()
	{
		pending.Clear();
		index = 0;
		if (src.IsDone())
		{
			return;
		}
		double[] c = coords;
		switch (src.CurrentSegment(c))
		{
			case SEG_MOVETO:
				moveX = lastX = c[0];
				moveY = lastY = c[1];
				pending.Add(new[] { SEG_MOVETO, lastX, lastY });
				break;
			case SEG_LINETO:
				lastX = c[0];
				lastY = c[1];
				pending.Add(new[] { SEG_LINETO, lastX, lastY });
				break;
			case SEG_QUADTO:
				// The quadratic is raised to a cubic: each inner control point lies 2/3 of the way
				// from an end point toward the quadratic's control point.
				Cubic(lastX, lastY, lastX + 2.0 / 3.0 * (c[0] - lastX), lastY + 2.0 / 3.0 * (c[1] - lastY),
					c[2] + 2.0 / 3.0 * (c[0] - c[2]), c[3] + 2.0 / 3.0 * (c[1] - c[3]), c[2], c[3], 0);
				lastX = c[2];
				lastY = c[3];
				break;
			case SEG_CUBICTO:
				Cubic(lastX, lastY, c[0], c[1], c[2], c[3], c[4], c[5], 0);
				lastX = c[4];
				lastY = c[5];
				break;
			default:
				// After a close, the current point returns to the last move, so a following curve
				// starts there.
				lastX = moveX;
				lastY = moveY;
				pending.Add(new double[] { SEG_CLOSE });
				break;
		}
	}

	private void Cubic(double x0, double y0, double x1, double y1, double x2, double y2, double x3, double y3, int level)
	{
		// Stops when both inner control points lie within flatness of the chord, or at the depth
		// limit. The default limit of 10 allows up to 1024 lines per curve.
		if (level >= limit || System.Math.Max(SegDistSq(x0, y0, x3, y3, x1, y1), SegDistSq(x0, y0, x3, y3, x2, y2)) <= squareflat)
		{
			// Only the end point is added. The start is the previous output point.
			pending.Add(new[] { SEG_LINETO, x3, y3 });
			return;
		}
		// de Casteljau split at t = 0.5.
		double ax = (x0 + x1) / 2, ay = (y0 + y1) / 2;
		double bx = (x1 + x2) / 2, by = (y1 + y2) / 2;
		double cx = (x2 + x3) / 2, cy = (y2 + y3) / 2;
		double dx = (ax + bx) / 2, dy = (ay + by) / 2;
		double ex = (bx + cx) / 2, ey = (by + cy) / 2;
		double mx = (dx + ex) / 2, my = (dy + ey) / 2;
		Cubic(x0, y0, ax, ay, dx, dy, mx, my, level + 1);
		Cubic(mx, my, ex, ey, cx, cy, x3, y3, level + 1);
	}

	/// <summary>
	/// Squared distance from (px,py) to the segment (x1,y1)-(x2,y2).
	/// </summary>
	private static double SegDistSq(double x1, double y1, double x2, double y2, double px, double py)
	{
		double dx = x2 - x1;
		double dy = y2 - y1;
		double len = dx * dx + dy * dy;
		double t = len == 0.0 ? 0.0 : ((px - x1) * dx + (py - y1) * dy) / len;
		// t is clamped, so beyond the segment's ends the distance to the nearer end point is used.
		t = System.Math.Max(0.0, System.Math.Min(1.0, t));
		double qx = x1 + t * dx - px;
		double qy = y1 + t * dy - py;
		return qx * qx + qy * qy;
	}
}
