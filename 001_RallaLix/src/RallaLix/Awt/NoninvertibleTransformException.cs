namespace RallaLix.Awt;

/// <summary>
/// Thrown when a transform with a zero (or non-finite) determinant has to be inverted.
/// </summary>
public class NoninvertibleTransformException : System.Exception
{
	public NoninvertibleTransformException(string s) : base(s)
	{
	}
}
