namespace RallaLix.Awt;

/// <summary>
/// A 2D affine map x' = m00*x + m01*y + m02, y' = m10*x + m11*y + m12. Every operation that
/// changes the transform works in place and concatenates on the right, so the newest operation
/// is applied to points first.
/// </summary>
public class AffineTransform : System.ICloneable
{
	public const int TYPE_IDENTITY = 0;
	public const int TYPE_TRANSLATION = 1;
	public const int TYPE_UNIFORM_SCALE = 2;
	public const int TYPE_GENERAL_SCALE = 4;
	public const int TYPE_QUADRANT_ROTATION = 8;
	public const int TYPE_GENERAL_ROTATION = 16;
	public const int TYPE_GENERAL_TRANSFORM = 32;
	public const int TYPE_FLIP = 64;

	private double m00, m10, m01, m11, m02, m12;

	public AffineTransform()
	{
		m00 = m11 = 1.0;
	}

	public AffineTransform(AffineTransform tx)
	{
		SetTransform(tx);
	}

	public AffineTransform(double m00, double m10, double m01, double m11, double m02, double m12)
	{
		SetTransform(m00, m10, m01, m11, m02, m12);
	}

	/// <summary>
	/// Takes {m00 m10 m01 m11} or, with six or more values, {m00 m10 m01 m11 m02 m12}.
	/// </summary>
	public AffineTransform(double[] flatmatrix)
	{
		m00 = flatmatrix[0];
		m10 = flatmatrix[1];
		m01 = flatmatrix[2];
		m11 = flatmatrix[3];
		if (flatmatrix.Length > 5)
		{
			m02 = flatmatrix[4];
			m12 = flatmatrix[5];
		}
	}

	public AffineTransform(float[] flatmatrix) : this(System.Array.ConvertAll(flatmatrix, v => (double)v))
	{
	}

	public static AffineTransform GetScaleInstance(double sx, double sy)
	{
		AffineTransform at = new AffineTransform();
		at.SetToScale(sx, sy);
		return at;
	}

	public double GetScaleX() => m00;

	public double GetScaleY() => m11;

	public double GetShearX() => m01;

	public double GetShearY() => m10;

	public double GetTranslateX() => m02;

	public double GetTranslateY() => m12;

	public double GetDeterminant() => m00 * m11 - m01 * m10;

	/// <summary>
	/// Fills {m00 m10 m01 m11} and, when the array holds six or more values, {m02 m12}.
	/// </summary>
	public void GetMatrix(double[] flatmatrix)
	{
		flatmatrix[0] = m00;
		flatmatrix[1] = m10;
		flatmatrix[2] = m01;
		flatmatrix[3] = m11;
		if (flatmatrix.Length > 5)
		{
			flatmatrix[4] = m02;
			flatmatrix[5] = m12;
		}
	}

	/// <summary>
	/// Classifies the transform as a mask of the TYPE_ flags. A non-orthogonal matrix is
	/// TYPE_GENERAL_TRANSFORM alone.
	/// </summary>
	public new int GetType()
	{
		int type = m02 != 0.0 || m12 != 0.0 ? TYPE_TRANSLATION : TYPE_IDENTITY;
		if (m01 == 0.0 && m10 == 0.0)
		{
			bool pos0 = m00 >= 0.0;
			bool pos1 = m11 >= 0.0;
			if (pos0 == pos1)
			{
				if (!pos0)
				{
					type |= TYPE_QUADRANT_ROTATION;
				}
			}
			else
			{
				type |= TYPE_FLIP;
			}
			return type | ScaleType(System.Math.Abs(m00), System.Math.Abs(m11));
		}
		if (m00 == 0.0 && m11 == 0.0)
		{
			type |= TYPE_QUADRANT_ROTATION;
			if ((m01 >= 0.0) == (m10 >= 0.0))
			{
				type |= TYPE_FLIP;
			}
			return type | ScaleType(System.Math.Abs(m01), System.Math.Abs(m10));
		}
		if (m00 * m01 + m10 * m11 != 0.0)
		{
			return TYPE_GENERAL_TRANSFORM;
		}
		type |= TYPE_GENERAL_ROTATION;
		if (GetDeterminant() < 0.0)
		{
			type |= TYPE_FLIP;
		}
		double sx = System.Math.Sqrt(m00 * m00 + m10 * m10);
		double sy = System.Math.Sqrt(m01 * m01 + m11 * m11);
		return type | ScaleType(sx, sy);
	}

	private static int ScaleType(double sx, double sy)
	{
		if (sx != sy)
		{
			return TYPE_GENERAL_SCALE;
		}
		return sx != 1.0 ? TYPE_UNIFORM_SCALE : 0;
	}

	public bool IsIdentity()
	{
		return m00 == 1.0 && m11 == 1.0 && m01 == 0.0 && m10 == 0.0 && m02 == 0.0 && m12 == 0.0;
	}

	public void Translate(double tx, double ty)
	{
		m02 = tx * m00 + ty * m01 + m02;
		m12 = tx * m10 + ty * m11 + m12;
	}

	public void Rotate(double theta)
	{
		double sin = System.Math.Sin(theta);
		double cos = System.Math.Cos(theta);
		// Exact values for the quadrant angles keep the matrix free of tiny residues.
		if (sin == 1.0 || sin == -1.0)
		{
			cos = 0.0;
		}
		else if (cos == 1.0 || cos == -1.0)
		{
			sin = 0.0;
		}
		double n00 = m00 * cos + m01 * sin;
		double n01 = -m00 * sin + m01 * cos;
		double n10 = m10 * cos + m11 * sin;
		double n11 = -m10 * sin + m11 * cos;
		m00 = n00;
		m01 = n01;
		m10 = n10;
		m11 = n11;
	}

	public void Rotate(double theta, double anchorx, double anchory)
	{
		Translate(anchorx, anchory);
		Rotate(theta);
		Translate(-anchorx, -anchory);
	}

	public void Scale(double sx, double sy)
	{
		m00 *= sx;
		m10 *= sx;
		m01 *= sy;
		m11 *= sy;
	}

	public void Shear(double shx, double shy)
	{
		double n00 = m00 + m01 * shy;
		double n01 = m00 * shx + m01;
		double n10 = m10 + m11 * shy;
		double n11 = m10 * shx + m11;
		m00 = n00;
		m01 = n01;
		m10 = n10;
		m11 = n11;
	}

	public void SetToIdentity()
	{
		SetTransform(1.0, 0.0, 0.0, 1.0, 0.0, 0.0);
	}

	public void SetToTranslation(double tx, double ty)
	{
		SetTransform(1.0, 0.0, 0.0, 1.0, tx, ty);
	}

	public void SetToScale(double sx, double sy)
	{
		SetTransform(sx, 0.0, 0.0, sy, 0.0, 0.0);
	}

	public void SetToShear(double shx, double shy)
	{
		SetTransform(1.0, shy, shx, 1.0, 0.0, 0.0);
	}

	public void SetToRotation(double theta)
	{
		SetToIdentity();
		Rotate(theta);
	}

	public void SetToRotation(double theta, double anchorx, double anchory)
	{
		SetToIdentity();
		Rotate(theta, anchorx, anchory);
	}

	public void SetTransform(AffineTransform tx)
	{
		SetTransform(tx.m00, tx.m10, tx.m01, tx.m11, tx.m02, tx.m12);
	}

	public void SetTransform(double m00, double m10, double m01, double m11, double m02, double m12)
	{
		this.m00 = m00;
		this.m10 = m10;
		this.m01 = m01;
		this.m11 = m11;
		this.m02 = m02;
		this.m12 = m12;
	}

	/// <summary>
	/// this = this x tx: points go through tx first, then through the old transform.
	/// </summary>
	public void Concatenate(AffineTransform tx)
	{
		Multiply(this, tx);
	}

	private void Multiply(AffineTransform a, AffineTransform b)
	{
		double n00 = a.m00 * b.m00 + a.m01 * b.m10;
		double n01 = a.m00 * b.m01 + a.m01 * b.m11;
		double n02 = a.m00 * b.m02 + a.m01 * b.m12 + a.m02;
		double n10 = a.m10 * b.m00 + a.m11 * b.m10;
		double n11 = a.m10 * b.m01 + a.m11 * b.m11;
		double n12 = a.m10 * b.m02 + a.m11 * b.m12 + a.m12;
		SetTransform(n00, n10, n01, n11, n02, n12);
	}

	public AffineTransform CreateInverse()
	{
		AffineTransform inverse = new AffineTransform(this);
		inverse.Invert();
		return inverse;
	}

	/// <summary>
	/// Throws NoninvertibleTransformException when the determinant is zero or not finite, and
	/// leaves the transform unchanged then.
	/// </summary>
	private void Invert()
	{
		double det = GetDeterminant();
		if (det == 0.0 || double.IsNaN(det) || double.IsInfinity(det))
		{
			throw new NoninvertibleTransformException("Determinant is " + det);
		}
		double n00 = m11 / det;
		double n10 = -m10 / det;
		double n01 = -m01 / det;
		double n11 = m00 / det;
		double n02 = (m01 * m12 - m11 * m02) / det;
		double n12 = (m10 * m02 - m00 * m12) / det;
		SetTransform(n00, n10, n01, n11, n02, n12);
	}

	/// <summary>
	/// Writes into ptDst, or into a new point of the same kind as ptSrc when ptDst is null.
	/// </summary>
	public Point2D Transform(Point2D ptSrc, Point2D ptDst)
	{
		if (ptDst == null)
		{
			ptDst = ptSrc is Point2D.Double ? new Point2D.Double() : new Point2D.Float();
		}
		double x = ptSrc.GetX();
		double y = ptSrc.GetY();
		ptDst.SetLocation(x * m00 + y * m01 + m02, x * m10 + y * m11 + m12);
		return ptDst;
	}

	/// <summary>
	/// Transforms numPts points; source and destination may be the same array.
	/// </summary>
	public void Transform(double[] srcPts, int srcOff, double[] dstPts, int dstOff, int numPts)
	{
		for (int i = 0; i < numPts; i++)
		{
			double x = srcPts[srcOff + 2 * i];
			double y = srcPts[srcOff + 2 * i + 1];
			dstPts[dstOff + 2 * i] = x * m00 + y * m01 + m02;
			dstPts[dstOff + 2 * i + 1] = x * m10 + y * m11 + m12;
		}
	}

	/// <summary>
	/// Applies only the linear part, so a vector keeps its direction change but not the
	/// translation.
	/// </summary>
	public Point2D DeltaTransform(Point2D ptSrc, Point2D ptDst)
	{
		if (ptDst == null)
		{
			ptDst = ptSrc is Point2D.Double ? new Point2D.Double() : new Point2D.Float();
		}
		double x = ptSrc.GetX();
		double y = ptSrc.GetY();
		ptDst.SetLocation(x * m00 + y * m01, x * m10 + y * m11);
		return ptDst;
	}

	/// <summary>
	/// The result is a new path; a null shape gives null.
	/// </summary>
	public Shape CreateTransformedShape(Shape pSrc)
	{
		if (pSrc == null)
		{
			return null;
		}
		return new Path2D.Double(pSrc, this);
	}

	public object Clone()
	{
		return new AffineTransform(this);
	}

	public override bool Equals(object obj)
	{
		return obj is AffineTransform a && m00 == a.m00 && m01 == a.m01 && m02 == a.m02 && m10 == a.m10 && m11 == a.m11 && m12 == a.m12;
	}

	public override int GetHashCode()
	{
		return System.HashCode.Combine(m00, m01, m02, m10, m11, m12);
	}

	public override string ToString()
	{
		return "AffineTransform[[" + m00 + ", " + m01 + ", " + m02 + "], [" + m10 + ", " + m11 + ", " + m12 + "]]";
	}
}
