/*
 * Lists the two document kinds; Session is 0 and Catalog is 1.
 */
namespace ALLATO.Core.ModelEntities
{
	public enum BriviVelDocumentType
	{
		Session,
		Catalog
	}
}
