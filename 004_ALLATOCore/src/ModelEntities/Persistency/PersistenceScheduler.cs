/*
 * Collects stacks, images and variants that callers schedule for persisting or deleting, and hands
 * them out as one batch when GetItemsToPersistAndDelete drains the queues. Every public method
 * takes m_lock, so scheduling and draining never interleave. Beside the delete queues, two id sets
 * hold the database ids of stacks and images pending deletion. Draining leaves these sets as they
 * are, and ids leave them only through the RemoveXFromBeingToRemove methods, so
 * IsScheduledForDeletion keeps answering from them after a batch has been taken.
 */
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Persistency;

/// <summary>
/// Batch of items whose data should be written; GetItemsToPersistAndDelete fills both sequences.
/// </summary>
internal struct ItemsToPersist
{
	public IEnumerable<IPersistencyStack> Stacks { get; set; }

	public IEnumerable<IPersistencyImage> Images { get; set; }
}

internal struct ItemsToDelete
{
	public IEnumerable<IPersistencyStack> Stacks { get; set; }

	public IEnumerable<IPersistencyImage> Images { get; set; }

	public IEnumerable<IPersistencyVariant> Variants { get; set; }
}

internal class PersistenceScheduler
{
	/// <summary>
	/// Guards every queue and id set. C# lock is reentrant, so the private getters can take it
	/// again while GetItemsToPersistAndDelete already holds it.
	/// </summary>
	[NotNull]
	private readonly object m_lock = new();

	[NotNull]
	private readonly QueueSet<IPersistencyStack> mPersistStacksQueue = new();

	[NotNull]
	private readonly QueueSet<IPersistencyStack> mDeleteStacksQueue = new();

	[NotNull]
	private readonly QueueSet<IPersistencyImage> mDeleteImagesQueue = new();

	[NotNull]
	private readonly QueueSet<IPersistencyImage> mPersistImagesQueue = new();

	[NotNull]
	private readonly QueueSet<IPersistencyVariant> mDeleteVariantsQueue = new();

	/// <summary>
	/// Database ids of stacks scheduled for deletion. They stay after the delete queue is drained,
	/// so IsScheduledForDeletion answers true until RemoveStackFromBeingToRemove drops the id.
	/// </summary>
	[NotNull]
	private readonly ThreadSafeHashSet<long> m_stacksToBeRemoved = new();

	[NotNull]
	private readonly ThreadSafeHashSet<long> m_imagesToBeRemoved = new();

	public void ScheduleStacksToBePersisted([NotNull] IEnumerable<IPersistencyStack> argStacks)
	{
		lock (m_lock)
		{
			foreach (var stack in argStacks)
			{
				mPersistStacksQueue.Enqueue(stack);
			}
		}
	}

	public void ScheduleStacksToBeDeleted([NotNull] IEnumerable<IPersistencyStack> argStacks)
	{
		lock (m_lock)
		{
			foreach (var stack in argStacks)
			{
				// Only a stack with database data and an id other than -1 has its id recorded; the
				// stack is queued for deletion either way.
				if (stack.DatabaseData != null && stack.DatabaseData.DatabaseId != -1L)
				{
					m_stacksToBeRemoved.Add(stack.DatabaseData.DatabaseId);
				}

				mDeleteStacksQueue.Enqueue(stack);
			}
		}
	}

	public void ScheduleImagesToBePersisted([NotNull] IEnumerable<IPersistencyImage> argImages)
	{
		lock (m_lock)
		{
			foreach (var image in argImages)
			{
				// A failed enqueue is logged and skipped, so the remaining images in the argument
				// still get queued.
				try
				{
					mPersistImagesQueue.Enqueue(image);
				}
				catch (InvalidOperationException e)
				{
					Log.LogLineAndDebugFail("Seems odd to schedule images to be persisted after dispose: " + e);
				}
			}
		}
	}

	public void ScheduleImagesToBeDeleted([NotNull] IEnumerable<IPersistencyImage> argImages)
	{
		lock (m_lock)
		{
			foreach (var image in argImages)
			{
				// Unlike stacks, the image id is recorded with no check for -1.
				m_imagesToBeRemoved.Add(image.DataBaseId);

				mDeleteImagesQueue.Enqueue(image);
			}
		}
	}

	public void ScheduleVariantsToBeDeleted([NotNull] IEnumerable<IPersistencyVariant> argVariants)
	{
		lock (m_lock)
		{
			foreach (var variant in argVariants)
			{
				mDeleteVariantsQueue.Enqueue(variant);
			}
		}
	}

	public (ItemsToPersist itemsToPersist, ItemsToDelete itemsToDelete) GetItemsToPersistAndDelete()
	{
		lock (m_lock)
		{
			// The persist lists are built before the delete queues are drained, because their
			// filter checks the delete queues; draining deletions first would let an item queued
			// for both be persisted. Example: stack S sits in both the persist and the delete
			// queue, so S is left out of Stacks here and shows up in itemsToDelete.Stacks.
			var itemsToPersist = new ItemsToPersist
			{
				Stacks = GetStacksToBePersisted(),
				Images = GetImagesToBePersisted(),
			};

			var itemsToDelete = new ItemsToDelete
			{
				Stacks = GetStacksToBeDeleted(),
				Images = GetImagesToBeDeleted(),
				Variants = GetVariantsToBeDeleted(),
			};

			return (itemsToPersist, itemsToDelete);
		}
	}

	[NotNull]
	private IEnumerable<IPersistencyStack> GetStacksToBePersisted()
	{
		lock (m_lock)
		{
			if (mPersistStacksQueue.Count <= 0)
			{
				return Array.Empty<IPersistencyStack>();
			}

			var itemsToPersist
				= new List<IPersistencyStack>(mPersistStacksQueue.Count);

			while (mPersistStacksQueue.Count > 0)
			{
				var persistencyData = mPersistStacksQueue.Dequeue();
				// The stack may have queued to be deleted and then restored
				// By not persisting here the stack would be restored as invalid
				// and interpreted as pre 12.2 by later accesses
				if (!mDeleteStacksQueue.Contains(persistencyData))
				{
					itemsToPersist.Add(persistencyData);
				}
			}

			return itemsToPersist;
		}
	}

	[NotNull]
	private IEnumerable<IPersistencyImage> GetImagesToBePersisted()
	{
		lock (m_lock)
		{
			// There is no empty-queue shortcut here, so an empty queue yields a new empty list
			// rather than Array.Empty.
			var itemsToPersist
				= new List<IPersistencyImage>(mPersistImagesQueue.Count);

			while (mPersistImagesQueue.Count > 0)
			{
				var persistencyData = mPersistImagesQueue.Dequeue();
				// See comment above
				if (!mDeleteImagesQueue.Contains(persistencyData))
				{
					itemsToPersist.Add(persistencyData);
				}
			}

			return itemsToPersist;
		}
	}

	[NotNull]
	private IEnumerable<IPersistencyStack> GetStacksToBeDeleted()
	{
		lock (m_lock)
		{
			if (mDeleteStacksQueue.Count <= 0)
			{
				return Array.Empty<IPersistencyStack>();
			}

			var itemsToDelete
				= new List<IPersistencyStack>(mDeleteStacksQueue.Count);

			while (mDeleteStacksQueue.Count > 0)
			{
				itemsToDelete.Add(mDeleteStacksQueue.Dequeue());
			}

			return itemsToDelete;
		}
	}

	[NotNull]
	private IEnumerable<IPersistencyImage> GetImagesToBeDeleted()
	{
		lock (m_lock)
		{
			if (mDeleteImagesQueue.Count <= 0)
			{
				return Array.Empty<IPersistencyImage>();
			}

			var result
				= new List<IPersistencyImage>(mDeleteImagesQueue.Count);

			while (mDeleteImagesQueue.Count > 0)
			{
				var item = mDeleteImagesQueue.Dequeue();
				result.Add(item);
			}

			return result;
		}
	}

	[NotNull]
	private IEnumerable<IPersistencyVariant> GetVariantsToBeDeleted()
	{
		lock (m_lock)
		{
			if (mDeleteVariantsQueue.Count <= 0)
			{
				return Array.Empty<IPersistencyVariant>();
			}

			var result
				= new List<IPersistencyVariant>(mDeleteVariantsQueue.Count);

			while (mDeleteVariantsQueue.Count > 0)
			{
				result.Add(mDeleteVariantsQueue.Dequeue());
			}

			return result;
		}
	}

	/// <summary>
	/// Only the persist queues are cleared; queued deletions and both id sets remain.
	/// </summary>
	public void CleanQueues()
	{
		lock (m_lock)
		{
			mPersistImagesQueue.Clear();
			mPersistStacksQueue.Clear();
		}
	}

	public void RemoveStackFromBeingToRemove(long argOldId)
	{
		lock (m_lock)
		{
			m_stacksToBeRemoved.Remove(argOldId);
		}
	}

	public void RemoveImageFromBeingToRemove(long argOldId)
	{
		lock (m_lock)
		{
			m_imagesToBeRemoved.Remove(argOldId);
		}
	}

	public bool IsScheduledForDeletion(long argImgPk, IStackDatabaseData argStack)
	{
		lock (m_lock)
		{
			// && binds tighter than ||, so the stack set is checked only for a non-null stack, and
			// a matching image id gives true whatever the stack is.
			return m_imagesToBeRemoved.Contains(argImgPk) || argStack != null && m_stacksToBeRemoved.Contains(argStack.DatabaseId);
		}
	}
}
