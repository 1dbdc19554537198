/*
 * Sync data for a collection: its UUID and per-image sync info by string key.
 */
using System.Collections.Generic;


namespace ALLATO.Core.LocalSync.Interfaces
{
	public interface ICollectionSyncInfo
	{
		string UUID { get; }
		Dictionary<string, IImageSyncInfo> ImageSyncInfos { get; }
	}
}
