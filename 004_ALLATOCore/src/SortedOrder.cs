/*
 * Lists the sort criteria, numbered zero to fifteen; the @ before extension only escapes the
 * identifier and does not change the name.
 */
namespace ALLATO.Core
{
	public enum SortedOrder
	{
		filename = 0,
		date = 1,
		rating = 2,
		iso = 3,
		size = 4,
		colorTag = 5,
		processState = 6,
		width = 7,
		cameraLens = 8,
		focalLength = 9,
		aperture = 10,
		shutterSpeed = 11,
		manual = 12,
		@extension = 13,
		height = 14,
		SequenceId = 15
	}
}
