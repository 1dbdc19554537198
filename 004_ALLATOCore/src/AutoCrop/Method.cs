/*
 * Lists five auto crop methods, numbered zero through four, with Loose as the default.
 */
namespace ALLATO.Core.AutoCrop
{
	public enum Method
	{
		Loose = 0,
		LooseFixed = 1,
		Bound = 2,
		BoundFixed = 3,
		RollFilm = 4
	}
}
