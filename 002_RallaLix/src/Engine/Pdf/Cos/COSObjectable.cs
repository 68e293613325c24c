/*
 * Exposes the COSBase object that underlies an implementing type.
 */
namespace RallaLix.Engine.Pdf.Cos;

public interface COSObjectable
{
	COSBase GetCOSObject();
}
