/*
 * Normalize and Expand each take a property name and a CSSValue and return an untyped object.
 */
namespace RallaLix.Engine.Css.Util;

public interface CSSValueNormalizer
{
	object Normalize(string name, CSSValue value);

	object Expand(string name, CSSValue value);
}
