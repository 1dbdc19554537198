/*
 * Holds the auto crop optimization choice: None by default, or AutoLevels.
 */
namespace ALLATO.Core.AutoCrop
{
	public enum AutoCropOptimization
	{
		None = 0,
		AutoLevels = 1
	}
}
