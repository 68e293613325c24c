/*
 * Extends Graphics with abstract shape, glyph and image rendering, paint, stroke, composite,
 * rendering hints, background color and affine transform operations. The class holds no state or
 * code, so every behavior comes from subclasses. Float DrawString overloads and a double Translate
 * sit beside the inherited int versions.
 */
using RallaLix.Java.Text;
using RallaLix.Java.Util;
namespace RallaLix.Awt;
public abstract class Graphics2D : Graphics
{
	public abstract void Draw(Shape s);

	public abstract bool DrawImage(Image img, AffineTransform xform, ImageObserver obs);

	public abstract void DrawImage(BufferedImage img, BufferedImageOp op, int x, int y);

	public abstract void DrawRenderedImage(RenderedImage img, AffineTransform xform);

	public abstract void DrawRenderableImage(RenderableImage img, AffineTransform xform);

	public abstract void DrawString(string str, float x, float y);

	public abstract void DrawString(AttributedCharacterIterator iterator, float x, float y);

	public abstract void DrawGlyphVector(GlyphVector g, float x, float y);

	public abstract void Fill(Shape s);

	public abstract bool Hit(Rectangle rect, Shape s, bool onStroke);

	public abstract GraphicsConfiguration GetDeviceConfiguration();

	public abstract void SetComposite(Composite comp);

	public abstract void SetPaint(Paint paint);

	public abstract void SetStroke(Stroke s);

	public abstract void SetRenderingHint(RenderingHints.Key hintKey, object hintValue);

	public abstract object GetRenderingHint(RenderingHints.Key hintKey);

	public abstract void SetRenderingHints(Map<object, object> hints);

	public abstract void AddRenderingHints(Map<object, object> hints);

	public abstract RenderingHints GetRenderingHints();

	/// <summary>
	/// Overloads the inherited Translate(int, int); calls with int arguments still resolve to the
	/// int version.
	/// </summary>
	public abstract void Translate(double tx, double ty);

	public abstract void Rotate(double theta);

	public abstract void Rotate(double theta, double x, double y);

	public abstract void Scale(double sx, double sy);

	public abstract void Shear(double shx, double shy);

	public abstract void Transform(AffineTransform tx);

	public abstract void SetTransform(AffineTransform tx);

	public abstract AffineTransform GetTransform();

	public abstract Paint GetPaint();

	public abstract Composite GetComposite();

	public abstract void SetBackground(Color color);

	public abstract Color GetBackground();

	public abstract Stroke GetStroke();

	public abstract void Clip(Shape s);

	public abstract FontRenderContext GetFontRenderContext();
}
