/*
 * Integer type codes 0 through 14 for parsed PDF objects. An implementer reports its code through
 * GetType.
 */
namespace RallaLix.Engine.Pdf.Parser.Obj;

public interface Obj
{
	public const int NULL = 0;

	public const int INDIRECT = 1;

	public const int REF = 2;

	public const int STRING = 3;

	public const int NAME = 4;

	public const int ID = 5;

	public const int BOOL = 6;

	public const int INT = 7;

	public const int REAL = 8;

	public const int ARRAY = 9;

	public const int DICT = 10;

	public const int STREAM = 11;

	public const int EOF = 12;

	public const int CMD = 13;

	public const int NEWSTREAM = 14;

	/// <summary>
	/// Returns an int code, so an implementing class's GetType hides object.GetType.
	/// </summary>
	int GetType();
}
