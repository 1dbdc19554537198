using System.Collections.Generic;

namespace ALLATO.Framework.Utilities
{
	/// <summary>Counts how often each state was reached.</summary>
	public class StatesCounter<TState>
	{
		public void Increment(TState argState)
		{
			lock (m_counts)
			{
				m_counts.TryGetValue(argState, out var count);
				m_counts[argState] = count + 1;
			}
		}

		public int GetCount(TState argState)
		{
			lock (m_counts)
			{
				return m_counts.TryGetValue(argState, out var count) ? count : 0;
			}
		}

		private readonly Dictionary<TState, int> m_counts = new Dictionary<TState, int>();
	}
}
