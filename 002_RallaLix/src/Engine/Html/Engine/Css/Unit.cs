/*
 * CSS units for lengths, angles, times and grid fractions, plus NONE.
 */
namespace RallaLix.Engine.Html.Engine.Css;

public enum Unit
{
	NONE,
	PX,
	EM,
	REM,
	EX,
	CH,
	PT,
	PC,
	IN,
	CM,
	MM,
	Q,
	PERCENT,
	VW,
	VH,
	VMIN,
	VMAX,
	DEG,
	GRAD,
	RAD,
	TURN,
	S,
	MS,
	FR
}
