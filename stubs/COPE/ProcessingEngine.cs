// Stand-in for the processing engine versions of the COPE library (GARTARO.COPE.Core) that its
// SimpleImage opens a file for; only the version the codec names.
namespace GARTARO.COPE.Core
{
	public enum ProcessingEngine
	{
		PE1200 = 1200
	}
}
