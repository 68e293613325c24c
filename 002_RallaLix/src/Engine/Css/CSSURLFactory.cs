/*
 * Builds a CSSURL object from a URL string.
 */
namespace RallaLix.Engine.Css;

public interface CSSURLFactory
{
	CSSURL CreateCSSURL(string url);
}
