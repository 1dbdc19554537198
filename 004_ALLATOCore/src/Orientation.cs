/*
 * Three shape categories: square, portrait and landscape.
 */
using ALLATO.Common;


namespace ALLATO.Core
{
	public enum Orientation
	{
		Square,
		Portrait,
		Landscape
	}
}
