/*
 * Product tier values; Default is the first member and therefore 0.
 */
namespace ALLATO.Core.License.Interfaces
{
	public enum SkuTierType
	{
		Default,
		AllInOne,
		Studio,
		MobileStandalone,
		StudioEnterprise
	}
}
