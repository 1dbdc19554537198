/*
 * Three outcomes of a bulk change, numbered 0 to 2 by how much was modified.
 */
namespace ALLATO.Core.ModelEntities
{
	public enum BulkOperationResult
	{
		NoneModified = 0,
		SomeModified = 1,
		AllModified = 2
	}
}
