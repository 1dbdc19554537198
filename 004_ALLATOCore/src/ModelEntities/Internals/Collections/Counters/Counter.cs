/*
 * Tracks an exact total with atomic increments and decrements, and calls the supplied notifier
 * after every change. Prediction calls are ignored.
 */
using System;
using System.Threading;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Internals.Collections.Counters;

internal class Counter : ICounter
{
	[NotNull]
	private readonly Action m_raiseEvent;

	private long m_totalNumber;

	public Counter(
		[NotNull] Action argRaiseEvent, long argTotalNumber)
	{
		m_raiseEvent = argRaiseEvent;
		m_totalNumber = argTotalNumber;
	}

	public long TotalNumber => Interlocked.Read(ref m_totalNumber);

	/// <summary>
	/// This counter keeps no prediction, so the call returns false and leaves the total unchanged.
	/// </summary>
	public bool SetPredictedTotalNumber(long argPredictedCount)
	{
		//not supported
		return false;
	}

	public void IncrementPredictedNumber()
	{
	}

	public void DecrementPredictedNumber()
	{
	}

	public void RemoveItem()
	{
		Interlocked.Decrement(ref m_totalNumber);

		m_raiseEvent();
	}

	/// <summary>
	/// Every add is counted, whether or not the item came from persistence.
	/// </summary>
	public void AddItem(bool argFromPersistence)
	{
		Interlocked.Increment(ref m_totalNumber);

		m_raiseEvent();
	}
}
