/*
 * Measurement units and conversion constants. POINTS_PER_MM is 72 / 25.4 ≈ 2.8346, rounded to
 * 2.835.
 */
namespace RallaLix.Engine
{
	public interface Dimensions
	{
		public enum Units
		{
			MM,
			PT,
			PX
		}

		public const float MM_PER_INCH = 25.4f;

		public const float POINTS_PER_MM = 2.835f;

		public const float POINTS_PER_INCH = 72f;

		public const float PIXELS_PER_POINT = 1.35f;
	}
}
