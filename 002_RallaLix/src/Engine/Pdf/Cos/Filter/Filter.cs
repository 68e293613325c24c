/*
 * Decodes encoded stream bytes using filter parameters and the stream dictionary.
 */
namespace RallaLix.Engine.Pdf.Cos.Filter;

public interface Filter
{
	sbyte[] Decode(sbyte[] encoded, COSDictionary parameters, COSDictionary streamDict);
}
