using System;
using ALLATO.Core.Sync.Models;

namespace ALLATO.Core.Sync.Interfaces
{
	/// <summary>
	/// Will create a new cloud collection and notify interested parties that it has been created. All UI activities will be performed on the main thread.
	/// </summary>
	public interface ISyncCollectionCreator
	{
		/// <summary>
		/// Start the creation of a new cloud collection based on a name string and a context object.
		/// </summary>
		/// <param name="argModel">A model wrapper object</param>
		/// <param name="argName">The name that will be presented to the user and saved for the collection</param>
		/// <param name="argContext">Required to notify observers about a created collection</param>
		void CreateCloudCollection(ISyncCollectionListModelWrapper argModel, string argName, Guid argContext);
	}
}
