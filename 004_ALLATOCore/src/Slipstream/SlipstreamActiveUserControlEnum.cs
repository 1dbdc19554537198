/*
 * The four Slipstream screens that can be active, valued 0 to 3.
 */
namespace ALLATO.Core.Slipstream
{
	public enum SlipstreamActiveUserControlEnum
	{
		JobManagementStartup = 0,
		JobManagementNewJob = 1,
		SlipstreamMain = 2,
		ProgressScreen = 3
	}
}
