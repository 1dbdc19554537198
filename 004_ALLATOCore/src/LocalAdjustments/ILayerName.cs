/*
 * Gives layers a readable and writable Name string.
 */
namespace ALLATO.Core.LocalAdjustments
{
	public interface ILayerName
	{
		string Name { get; set; }
	}
}
