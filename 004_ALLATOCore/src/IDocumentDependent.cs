/*
 * Lets an object receive a document through one setter call.
 */
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core
{
	public interface IDocumentDependent
	{
		void SetDocument(IBriviVelDocument argDocument);
	}
}
