/*
 * Builds a total from a prediction, adjusted by items created at run time and by removals. Each of
 * the three values sits in its own field and is updated atomically. Every change that alters the
 * total calls the supplied notifier.
 */
using System;
using System.Threading;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Internals.Collections.Counters;

internal class PredictedCounter : ICounter
{
	[NotNull]
	private readonly Action m_raiseEvent;

	private long m_predictedNumber;

	private long m_createdDuringRuntime;

	private long m_removedItems;

	public PredictedCounter(
		[NotNull] Action argRaiseEvent, long argPredictedNumber)
	{
		m_predictedNumber = argPredictedNumber;
		m_raiseEvent = argRaiseEvent;
	}

	public long TotalNumber
	{
		get
		{
			var predictedNumber = Interlocked.Read(ref m_predictedNumber);
			var addedCount = Interlocked.Read(ref m_createdDuringRuntime);
			var removedCount = Interlocked.Read(ref m_removedItems);

			// For example, a prediction of 10 with 3 items created and 2 removed gives 11. The
			// three reads are separate, so the sum is not one atomic snapshot.
			return predictedNumber + addedCount - removedCount;
		}
	}

	public bool SetPredictedTotalNumber(long argPredictedCount)
	{
		// A negative prediction is rejected with false, and no event is raised.
		if (argPredictedCount < 0)
		{
			return false;
		}

		Interlocked.Exchange(ref m_predictedNumber, argPredictedCount);

		m_raiseEvent();

		return true;
	}

	public void IncrementPredictedNumber()
	{
		Interlocked.Increment(ref m_predictedNumber);

		m_raiseEvent();
	}

	public void DecrementPredictedNumber()
	{
		Interlocked.Decrement(ref m_predictedNumber);

		m_raiseEvent();
	}

	/// <summary>
	/// Removals are counted whether or not the item came from persistence, so every removal lowers
	/// the total.
	/// </summary>
	public void RemoveItem()
	{
		Interlocked.Increment(ref m_removedItems);

		m_raiseEvent();
	}

	public void AddItem(bool argFromPersistence)
	{
		// Only count new (not persisted) items
		if (!argFromPersistence)
		{
			Interlocked.Increment(ref m_createdDuringRuntime);

			m_raiseEvent();
		}
	}
}
