/*
 * Visitor with Head and Tail callbacks, each receiving a DOM Node.
 */
namespace RallaLix.Engine.Html.Engine.Dom;

public interface NodeVisitor
{
	void Head(Node node);

	void Tail(Node node);
}
