/*
 * Runs queued actions on four long-running worker tasks and tracks how many actions are still
 * queued or running. Enqueue counts an action before adding it, and the wrapper uncounts it when
 * the action finishes, whether it throws or not, so IsIdle is true only when nothing is waiting or
 * executing. Start launches the workers with a fresh cancellation source; Stop only signals them
 * and does not wait for them.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
	internal class ActionsQueueToProcess
	{
		public ActionsQueueToProcess()
		{
			m_tasks = new System.Threading.Tasks.Task[4];
		}

		[NotNull]
		private readonly BlockingCollection<Action> m_actionsQueue = new BlockingCollection<Action>();

		private CancellationTokenSource m_cancellationTokenSource;

		private System.Threading.Tasks.Task[] m_tasks;
		private long m_pendingCount;

		internal bool IsIdle => Interlocked.Read(ref m_pendingCount) == 0;

		internal void Enqueue([NotNull]Action argAction)
		{
			Interlocked.Increment(ref m_pendingCount);

			m_actionsQueue.Add(() =>
			{
				try
				{
					argAction();
				}
				finally
				{
					Interlocked.Decrement(ref m_pendingCount);
				}
			});
		}

		internal void Start()
		{
			m_cancellationTokenSource = new CancellationTokenSource();
			for (int i = 0; i < m_tasks.Length; i++)
			{
				m_tasks[i] = new System.Threading.Tasks.Task(() => { ProcessItems(m_cancellationTokenSource.Token); }, System.Threading.Tasks.TaskCreationOptions.LongRunning);
				m_tasks[i].Start();
			}
		}

		internal void Stop()
		{
			m_cancellationTokenSource?.Cancel();
		}

		private void ProcessItems(CancellationToken argCancellationToken)
		{
			while (true)
			{
				try
				{
					var action = m_actionsQueue.Take(argCancellationToken);
					if (argCancellationToken.IsCancellationRequested)
					{
						// An action taken after cancellation is put back rather than lost, so it
						// still counts as pending and can run after a later Start.
						m_actionsQueue.Add(action);
						break;
					}

					action();
				}
				catch (OperationCanceledException)
				{
					break;
				}
				catch (Exception)
				{
					// A failing action must not end this worker; continue with the next one.
				}
			}
		}
	}
}
