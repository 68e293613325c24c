/*
 * Token kinds for a PDF object lexer, from numbers and delimiters to keywords and end of input.
 */
namespace RallaLix.Engine.Pdf.Cos.Parser;

public enum TokenType
{
	NUMBER,
	NAME,
	STRING_LITERAL,
	STRING_HEX,
	ARRAY_OPEN,
	ARRAY_CLOSE,
	DICT_OPEN,
	DICT_CLOSE,
	TRUE,
	FALSE,
	NULL,
	OBJ,
	ENDOBJ,
	STREAM,
	ENDSTREAM,
	REFERENCE_R,
	XREF,
	TRAILER,
	STARTXREF,
	EOF_MARKER,
	KEYWORD,
	EOF
}
