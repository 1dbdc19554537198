using System.Collections.Generic;

namespace ALLATO.Core.Sync.Models
{
	/// <summary>
	/// Defines possible collection list model state.
	/// </summary>
	public enum CollectionListModelState : long
	{
		/// <summary>
		/// Collection list model initial state.
		/// </summary>
		initial,
		/// <summary>
		/// It's OK to read data, but not all of them were read yet.
		/// </summary>
		partiallyLoaded,
		/// <summary>
		/// List model is loading new data.
		/// </summary>
		loading,
		/// <summary>
		/// It's OK for client to stay in this state, all possible data were read.
		/// </summary>
		complete,
		/// <summary>
		/// An error occurred, reading data was stopped.
		/// </summary>
		error
	}
}
