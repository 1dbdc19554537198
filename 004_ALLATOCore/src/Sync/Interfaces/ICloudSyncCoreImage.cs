/*
 * Reports an image's cloud and non-cloud collection membership and whether only a preview exists.
 */
using ALLATO.Core.ModelEntities;
using ALLATO.Core.LocalAdjustments;

namespace ALLATO.Core.Sync.Interfaces
{
	public interface ICloudSyncCoreImage
	{
		bool BelongsToAtLeastOneCloudCollection { get; }

		bool BelongsToNonCloudCollection { get; }

		bool HasOnlyPreview { get; }
	}
}
