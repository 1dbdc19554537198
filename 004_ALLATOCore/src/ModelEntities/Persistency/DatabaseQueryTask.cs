namespace ALLATO.Core.ModelEntities.Persistency
{
	using System;
	using System.Data.SQLite;
	using System.Threading;

	/// <summary>
	/// The database query task.
	/// </summary>
	internal abstract class DatabaseQueryTask
	{
		#region Methods

		/// <summary>
		/// The execute.
		/// </summary>
		public abstract void Execute();

		#endregion
	}

	/// <summary>
	/// The database query task.
	/// </summary>
	internal class DatabaseQueryTaskImpl<TResult> : DatabaseQueryTask
	{
		private readonly AutoResetEvent m_autoResetEvent;

		private readonly Func<TResult> m_executeMe;

		/// <summary>
		/// Initializes a new instance of the <see cref="DatabaseQueryTaskImpl{TResult}"/> class.
		/// </summary>
		/// <param name="argCallMe">The call Me.</param>
		/// <param name="argAutoResetEvent">The auto reset event.</param>
		public DatabaseQueryTaskImpl(Func<TResult> argCallMe, AutoResetEvent argAutoResetEvent = null)
		{
			m_executeMe = argCallMe;
			m_autoResetEvent = argAutoResetEvent;
		}

		/// <summary>
		/// Execute this instance.
		/// </summary>
		public override void Execute()
		{
			// The delegate's result is discarded; only its side effects matter to whoever queued
			// the task.
			try
			{
				m_executeMe();
			}
			finally
			{
				// The event is signalled whether the delegate returns or throws, so a thread
				// waiting on the event is released.
				m_autoResetEvent?.Set();
			}
		}
	}

	/// <summary>
	/// The database query task.
	/// </summary>
	internal class DatabaseQueryTaskImpl<T1, TResult> : DatabaseQueryTask
	{
		private readonly AutoResetEvent m_autoResetEvent;

		private readonly Func<T1, TResult> m_executeMe;

		private readonly T1 m_type;

		/// <summary>
		/// Initializes a new instance of the <see cref="DatabaseQueryTaskImpl{T1, TResult}"/> class.
		/// </summary>
		/// <param name="argCallMe">The call Me.</param>
		/// <param name="argType">The argument.</param>
		/// <param name="argAutoResetEvent">The auto reset event.</param>
		public DatabaseQueryTaskImpl(Func<T1, TResult> argCallMe, T1 argType, AutoResetEvent argAutoResetEvent = null)
		{
			m_executeMe = argCallMe;
			m_type = argType;
			m_autoResetEvent = argAutoResetEvent;
		}

		/// <summary>
		/// The execute.
		/// </summary>
		public override void Execute()
		{
			// The argument captured at construction is passed now, so the call runs with the value
			// it had when the task was queued.
			try
			{
				m_executeMe(m_type);
			}
			finally
			{
				m_autoResetEvent?.Set();
			}
		}
	}

	/// <summary>
	/// The database query task.
	/// </summary>
	internal class DatabaseQueryTaskImpl<T1, T2, TResult> : DatabaseQueryTask
	{
		private readonly AutoResetEvent m_autoResetEvent;

		private readonly Func<T1, T2, TResult> m_executeMe;

		private readonly T1 m_type1;

		private readonly T2 m_type2;

		/// <summary>
		/// Initializes a new instance of the <see cref="DatabaseQueryTaskImpl{T1, T2, TResult}"/> class.
		/// </summary>
		/// <param name="argCallMe">The call Me.</param>
		/// <param name="argType1">The type 1.</param>
		/// <param name="argType2">The type 2.</param>
		/// <param name="argAutoResetEvent">The auto reset event.</param>
		public DatabaseQueryTaskImpl(Func<T1, T2, TResult> argCallMe, T1 argType1, T2 argType2, AutoResetEvent argAutoResetEvent = null)
		{
			m_executeMe = argCallMe;
			m_type1 = argType1;
			m_type2 = argType2;
			m_autoResetEvent = argAutoResetEvent;
		}

		/// <summary>
		/// The execute.
		/// </summary>
		public override void Execute()
		{
			// Both arguments are captured at construction, and the event is signalled after
			// the call returns or throws.
			try
			{
				m_executeMe(m_type1, m_type2);
			}
			finally
			{
				m_autoResetEvent?.Set();
			}
		}
	}
}
