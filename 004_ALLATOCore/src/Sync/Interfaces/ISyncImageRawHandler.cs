using System.Threading;
using System.Threading.Tasks;
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Sync.Interfaces
{
	/// <summary>
	/// Queues downloads of raws to disk. No UI interaction happens here.
	/// </summary>
	public interface ISyncImageRawHandler
	{
		/// <summary>
		/// Download a raw from the sync server and save it to disk.
		/// </summary>
		/// <returns>A task that resolves when the download is complete</returns>
		/// <param name="argCollectionUUID">The collection the image will be stored in</param>
		/// <param name="argDestinationFolder">Where to save the downloaded raw image</param>
		/// <param name="argCancellationTokenSource">Used to cancel the download</param>
		Task Download(string argCollectionUUID, string argDestinationFolder,
			CancellationTokenSource argCancellationTokenSource);

		/// <summary>
		/// Cancellation works through the token source that is passed in.
		/// </summary>
		Task Upload(ICloudCollection argCollection, CancellationTokenSource argCancellationTokenSource);
	}
}
