/*
 * Collects variants whose orientation needs updating and applies the updates in batches through a
 * TimeDelayedUpdater given a one-second delay; a shared Default instance is provided. The queue is
 * a set, so a variant queued several times before a batch runs is updated once. A batch swaps the
 * queue out under its lock, then updates each variant outside that lock. A second lock keeps
 * batches from running at the same time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALLATO.Framework;
using ALLATO.Framework.DelayedUpdates;

namespace ALLATO.Core.Components {
	public class ThrottledVariantOrientationUpdateManager : IDisposable {
		public static readonly ThrottledVariantOrientationUpdateManager Default = new ThrottledVariantOrientationUpdateManager();

		private readonly TimeDelayedUpdater m_updater;
		private readonly HashSet<ICoreVariant> m_queue = new HashSet<ICoreVariant>();
		private readonly object m_updateOrientationInQueuedVariantsLock = new object();

		public ThrottledVariantOrientationUpdateManager() {
			m_updater = new TimeDelayedUpdater(UpdateOrientationInQueuedVariants, TimeSpan.FromSeconds(1));
		}

		public void EnqueueVariantForOrientationUpdate(ICoreVariant argVariant) {
			System.Drawing.Size imageDimensions = argVariant.CoreImage.ImageDimensions;

			// The check throws before queuing, so variants without image dimensions never reach a
			// batch.
			if (imageDimensions.Width == 0 || imageDimensions.Height == 0) {
				throw new ArgumentException(
					$"Updating orientation requires that the variant has an image with valid dimensions."
					+ $" Image size: W:{imageDimensions.Width} H:{imageDimensions.Height}"
				);
			}

			lock (m_queue) {
				m_queue.Add(argVariant);
			}

			m_updater.UpdateAfterDelay();
		}

		private void UpdateOrientationInQueuedVariants() {
			lock (m_updateOrientationInQueuedVariantsLock) {
				ICoreVariant[] queuedVariants;

				lock (m_queue) {
					queuedVariants = m_queue.ToArray();
					m_queue.Clear();
				}

				foreach (ICoreVariant queuedVariant in queuedVariants) {
					if (queuedVariant.Settings.LayoutSuspended) {
						// Variants with a suspended layout are queued again, which also calls
						// UpdateAfterDelay, so a later batch retries them.
						EnqueueVariantForOrientationUpdate(queuedVariant);
						continue;
					}

					try {
						queuedVariant.UpdateOrientation();
					} catch (Exception ex) {
						Log.LogLineApplication($"Failed to update orientation for variant '{queuedVariant.UUID}' Error: {ex.Message}");
					}
				}
			}
		}

		public void WaitForAllQueuedVariantsOrientationToBeUpdated() {
			// Okay, since most of the use cases for this method is just to save some state
			// I don't want to deal with the async / await. Though this is not exact as you cannot know if another
			// UpdateOrientationInQueuedVariants call is executing right now

			UpdateOrientationInQueuedVariants();
		}

		public void Dispose() {
			// Pending updates are flushed synchronously before the updater is disposed.
			WaitForAllQueuedVariantsOrientationToBeUpdated();
			m_updater.Dispose();
		}
	}
}
