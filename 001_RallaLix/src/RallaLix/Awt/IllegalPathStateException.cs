namespace RallaLix.Awt;

/// <summary>
/// Thrown when a path operation needs a current point and the path has none.
/// </summary>
public class IllegalPathStateException : RallaLix.Java.Lang.RuntimeException
{
	public IllegalPathStateException(string s) : base(s)
	{
	}
}
