/*
 * Loads metadata state into each image once per provider, even when several threads ask for the
 * same image at the same time. The first caller for an image marks it as loaded, registers a wait
 * event, then applies the settings metadata and the last importer snapshot. Callers that arrive
 * while that load runs block on the event until it finishes. If the load throws, the image is
 * unmarked so a later call tries again. The two-argument constructor starts from another
 * provider's set of loaded images, so those images are not loaded again.
 */
using System.Collections.Generic;
using System.Threading;

namespace ALLATO.Core.ModelEntities
{
	public class MetadataProvider
	{
		public readonly Import.Persistence.LoadedImporterViewModelStateSnapshot LastImporterState;
		public MetadataProvider(Import.Persistence.LoadedImporterViewModelStateSnapshot argLastImporterState)
		{
			LastImporterState = argLastImporterState;
		}

		public MetadataProvider(MetadataProvider argMetadataSetByUser, Import.Persistence.LoadedImporterViewModelStateSnapshot argLoadedImporterViewModelStateSnapshot) : this(argLoadedImporterViewModelStateSnapshot)
		{
			// A null source provider gives an empty set; otherwise its loaded images are copied
			// into a new set, so they are skipped here.
			m_alreadyLoadedImages = new HashSet<IImage>(argMetadataSetByUser?.m_alreadyLoadedImages ?? new HashSet<IImage>());
		}
		private readonly Import.Metadata.IMetadataUtility m_metadataProvider = 
			new Import.Metadata.BasicMetadataUtility("IMPORTER COLLECTION");
		private readonly HashSet<IImage> m_alreadyLoadedImages = new HashSet<IImage>();
		private readonly object m_lock = new object();
		private readonly Dictionary<IImage, ManualResetEventSlim> m_waitHandlesForLoadingImages = new Dictionary<IImage, ManualResetEventSlim>();

		public void LoadImageState(IImage argTargetImage, string argImageIdToLoad)
		{
			ManualResetEventSlim resetEvent = null;
			ManualResetEventSlim waitHandle = null;
			lock (m_lock)
			{
				// Add returns false when another call has already claimed this image; if no handle
				// remains, that load has already finished and nothing is left to do.
				if (!m_alreadyLoadedImages.Add(argTargetImage))
				{
					if (!m_waitHandlesForLoadingImages.TryGetValue(argTargetImage, out waitHandle))
					{
						return;
					}
				}
				else
				{
					resetEvent = new ManualResetEventSlim();
					m_waitHandlesForLoadingImages.Add(argTargetImage, resetEvent);
				}
			}
			if (waitHandle != null)
			{
				waitHandle.Wait();
				return;
			}
			bool loaded = false;
			try
			{
				m_metadataProvider.ApplyMetadataFromSettings(argTargetImage);
				LastImporterState?.Load(argTargetImage, argImageIdToLoad);
				loaded = true;
			}
			finally
			{
				lock (m_lock)
				{
					// The wait handle is removed and signalled under the lock. Once signalled, later
					// callers find no handle and return at once, or load again if the load did not complete.
					m_waitHandlesForLoadingImages.Remove(argTargetImage);
					if (!loaded)
					{
						m_alreadyLoadedImages.Remove(argTargetImage);
					}
					resetEvent?.Set();
				}
			}
		}
	}
}
