/*
 * Visitor over ten COS object kinds, one method per kind, each returning a T, so one visitor class
 * can compute any result type.
 */
namespace RallaLix.Engine.Pdf.Cos;

public interface ICOSVisitor<T>
{
	T VisitFromArray(COSArray array);

	T VisitFromBoolean(COSBoolean @bool);

	T VisitFromDictionary(COSDictionary dict);

	T VisitFromFloat(COSFloat number);

	T VisitFromInteger(COSInteger number);

	T VisitFromName(COSName name);

	T VisitFromNull(COSNull nul);

	T VisitFromStream(COSStream stream);

	T VisitFromString(COSString @string);

	T VisitFromObject(COSObject @object);
}
