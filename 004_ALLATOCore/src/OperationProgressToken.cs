// Missing part: the progress token of long operations (import, session import, legacy session reading,
// folder synchronisation), written from its callers and the tokens derived from it.
using System;
using System.Linq;

namespace ALLATO.Core
{
	/// <summary>
	/// Counts the finished and total steps of an operation. Initialize with weights splits it into
	/// weighted sub-operations whose tokens feed the total progress. Every change calls
	/// OnProgressChanged on the token and then on its parents, on the thread that made it.
	/// Disposing a token finalizes it.
	/// </summary>
	public class OperationProgressToken : IDisposable
	{
		private readonly object m_lock;
		private readonly OperationProgressToken m_parent;
		private OperationProgressToken[] m_subTokens = Array.Empty<OperationProgressToken>();
		private byte[] m_weights = Array.Empty<byte>();
		private bool m_finalized;

		public OperationProgressToken(bool argIsDefined)
		{
			IsDefined = argIsDefined;
			m_lock = new object();
		}

		private OperationProgressToken(OperationProgressToken argParent)
		{
			IsDefined = true;
			m_parent = argParent;
			m_lock = argParent.m_lock;
		}

		/// <summary>
		/// False while the amount of work is not known yet.
		/// </summary>
		public bool IsDefined { get; set; }

		public int FinishedSteps { get; private set; }

		public int TotalSteps { get; private set; }

		public bool IsTotalProgressDetermined
		{
			get
			{
				lock (m_lock)
				{
					return IsDefined && (m_finalized || m_subTokens.Length > 0 || TotalSteps > 0);
				}
			}
		}

		/// <summary>
		/// From 0 to 1.
		/// </summary>
		public double TotalProgress
		{
			get
			{
				lock (m_lock)
				{
					return ComputeProgress();
				}
			}
		}

		public void Initialize()
		{
			Initialize(Array.Empty<byte>());
		}

		public void Initialize(byte[] argSubOperationWeights)
		{
			lock (m_lock)
			{
				m_weights = argSubOperationWeights?.ToArray() ?? Array.Empty<byte>();
				m_subTokens = m_weights.Select(argWeight => new OperationProgressToken(this)).ToArray();
				FinishedSteps = 0;
				TotalSteps = 0;
				m_finalized = false;
			}
			NotifyProgressChanged();
		}

		public OperationProgressToken GetSubOperationToken(int argIndex)
		{
			lock (m_lock)
			{
				return m_subTokens[argIndex];
			}
		}

		public void SetProgressInformation(long argFinishedSteps, long argTotalSteps)
		{
			lock (m_lock)
			{
				FinishedSteps = (int)argFinishedSteps;
				TotalSteps = (int)argTotalSteps;
			}
			NotifyProgressChanged();
		}

		public void IncrementFinishedSteps(int argSteps = 1)
		{
			lock (m_lock)
			{
				FinishedSteps += argSteps;
			}
			NotifyProgressChanged();
		}

		public void DecrementTotalSteps(int argSteps = 1)
		{
			lock (m_lock)
			{
				TotalSteps = Math.Max(0, TotalSteps - argSteps);
			}
			NotifyProgressChanged();
		}

		/// <summary>
		/// Marks the operation as done: its progress is 1 from now on.
		/// </summary>
		public void FinalizeOperation()
		{
			lock (m_lock)
			{
				if (m_finalized)
				{
					return;
				}

				m_finalized = true;
				FinishedSteps = TotalSteps;
			}
			NotifyProgressChanged();
		}

		public void Dispose()
		{
			FinalizeOperation();
		}

		protected virtual void OnProgressChanged()
		{
		}

		private void NotifyProgressChanged()
		{
			OnProgressChanged();
			m_parent?.NotifyProgressChanged();
		}

		private double ComputeProgress()
		{
			if (m_finalized)
			{
				return 1.0;
			}

			int weightSum = m_weights.Sum(argWeight => (int)argWeight);
			if (m_subTokens.Length > 0 && weightSum > 0)
			{
				double weighted = 0;
				for (int i = 0; i < m_subTokens.Length; i++)
				{
					weighted += m_weights[i] * m_subTokens[i].ComputeProgress();
				}

				return weighted / weightSum;
			}

			return TotalSteps > 0 ? Math.Min(1.0, (double)FinishedSteps / TotalSteps) : 0.0;
		}
	}
}
