/*
 * Sets the direction values to +1 and -1, so either can be used as a sign.
 */
namespace ALLATO.Core.CopyStand
{
	public enum UpDownDirections
	{
		Up = 1,
		Down = -1
	}
}
