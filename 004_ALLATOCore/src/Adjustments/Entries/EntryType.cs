/*
 * Tells the three entry kinds apart: plain property, layer and smart property.
 */
namespace ALLATO.Core.Adjustments.Entries
{
	public enum EntryType
	{
		Property = 0,
		Layer = 1,
		SmartProperty = 2
	}
}
