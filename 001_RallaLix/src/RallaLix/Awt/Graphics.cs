/*
 * Abstract drawing surface with color, font, clip and paint-mode state plus primitive line, shape,
 * text and image operations. Subclasses supply the abstract members, and the virtual helpers here
 * are built only from those members.
 */
using RallaLix.Java.Text;
namespace RallaLix.Awt;
public abstract class Graphics
{
	public abstract void SetPaintMode();

	public abstract void SetXORMode(Color c1);

	public abstract Font GetFont();

	public abstract void SetFont(Font font);

	public abstract FontMetrics GetFontMetrics(Font f);

	public abstract Rectangle GetClipBounds();

	public abstract void ClipRect(int x, int y, int width, int height);

	public abstract void SetClip(int x, int y, int width, int height);

	public abstract Shape GetClip();

	public abstract void SetClip(Shape clip);

	public abstract void CopyArea(int x, int y, int width, int height, int dx, int dy);

	public abstract void DrawLine(int x1, int y1, int x2, int y2);

	public abstract void FillRect(int x, int y, int width, int height);

	public abstract void ClearRect(int x, int y, int width, int height);

	public abstract void DrawRoundRect(int x, int y, int width, int height, int arcWidth, int arcHeight);

	public abstract void FillRoundRect(int x, int y, int width, int height, int arcWidth, int arcHeight);

	public abstract void DrawOval(int x, int y, int width, int height);

	public abstract void FillOval(int x, int y, int width, int height);

	public abstract void DrawArc(int x, int y, int width, int height, int startAngle, int arcAngle);

	public abstract void FillArc(int x, int y, int width, int height, int startAngle, int arcAngle);

	public abstract void DrawPolyline(int[] xPoints, int[] yPoints, int nPoints);

	public abstract void DrawPolygon(int[] xPoints, int[] yPoints, int nPoints);

	public abstract void FillPolygon(int[] xPoints, int[] yPoints, int nPoints);

	public abstract void DrawString(string str, int x, int y);

	public abstract void DrawString(AttributedCharacterIterator iterator, int x, int y);

	public abstract bool DrawImage(Image img, int x, int y, ImageObserver observer);

	public abstract bool DrawImage(Image img, int x, int y, int width, int height, ImageObserver observer);

	public abstract bool DrawImage(Image img, int x, int y, Color bgcolor, ImageObserver observer);

	public abstract bool DrawImage(Image img, int x, int y, int width, int height, Color bgcolor, ImageObserver observer);

	public abstract bool DrawImage(Image img, int dx1, int dy1, int dx2, int dy2, int sx1, int sy1, int sx2, int sy2, ImageObserver observer);

	public abstract bool DrawImage(Image img, int dx1, int dy1, int dx2, int dy2, int sx1, int sy1, int sx2, int sy2, Color bgcolor, ImageObserver observer);

	public abstract void Dispose();

	/// <summary>
	/// Takes a new context from Create(), moves its origin to (x, y), then calls ClipRect(0, 0,
	/// width, height) in the moved coordinates.
	/// </summary>
	public virtual Graphics Create(int x, int y, int width, int height)
	{
		Graphics graphics = Create();
		graphics.Translate(x, y);
		graphics.ClipRect(0, 0, width, height);
		return graphics;
	}

	/// <summary>
	/// Metrics of the current font.
	/// </summary>
	public virtual FontMetrics GetFontMetrics()
	{
		return GetFontMetrics(GetFont());
	}

	/// <summary>
	/// Outlines x..x+width by y..y+height. Negative sizes draw nothing and a zero size draws one
	/// line. Otherwise each side stops one pixel before the next corner so each corner pixel is
	/// drawn once; e.g. (0,0,2,2) draws (0,0)-(1,0), (2,0)-(2,1), (2,2)-(1,2), (0,2)-(0,1).
	/// </summary>
	public virtual void DrawRect(int x, int y, int width, int height)
	{
		if (width < 0 || height < 0)
		{
			return;
		}
		if (height == 0 || width == 0)
		{
			DrawLine(x, y, x + width, y + height);
			return;
		}
		DrawLine(x, y, x + width - 1, y);
		DrawLine(x + width, y, x + width, y + height - 1);
		DrawLine(x + width, y + height, x + 1, y + height);
		DrawLine(x, y + height, x, y + 1);
	}

	/// <summary>
	/// Null clip bounds means no clip, so any rectangle hits; otherwise it must intersect the
	/// bounds.
	/// </summary>
	public virtual bool HitClip(int x, int y, int width, int height)
	{
		Rectangle clipBounds = GetClipBounds();
		return clipBounds == null || clipBounds.Intersects(new Rectangle(x, y, width, height));
	}

	public abstract Graphics Create();

	public abstract void Translate(int x, int y);

	public abstract Color GetColor();

	public abstract void SetColor(Color c);
}
