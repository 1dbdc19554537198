using System;
using System.Diagnostics;

namespace ALLATO.Framework.DebugHelpers
{
	/// <summary>Measures from Start to End and hands the output template, formatted with the elapsed time ({0}), to the output action.</summary>
	public class OperationTimer
	{
		public OperationTimer(Action<string> argOutput)
		{
			m_output = argOutput;
		}

		public void Start()
		{
			m_stopwatch.Restart();
		}

		public void EndTicks(string outputTemplate)
		{
			m_stopwatch.Stop();
			m_output(string.Format(outputTemplate, m_stopwatch.ElapsedTicks));
		}

		public void EndMilliseconds(string outputTemplate)
		{
			m_stopwatch.Stop();
			m_output(string.Format(outputTemplate, m_stopwatch.ElapsedMilliseconds));
		}

		protected readonly Action<string> m_output;
		protected readonly Stopwatch m_stopwatch = new Stopwatch();
	}

	/// <summary>Measures a loop of a known number of iterations and reports the time of one iteration.</summary>
	public class OperationAverageTimer : OperationTimer
	{
		public OperationAverageTimer(Action<string> argOutput) : base(argOutput)
		{
		}

		public void StartAverage(int iterations)
		{
			m_iterations = Math.Max(iterations, 1);
			Start();
		}

		public void EndAverageTicks(string outputTemplate)
		{
			m_stopwatch.Stop();
			m_output(string.Format(outputTemplate, m_stopwatch.ElapsedTicks / m_iterations));
		}

		public void EndAverageMilliseconds(string outputTemplate)
		{
			m_stopwatch.Stop();
			m_output(string.Format(outputTemplate, (double)m_stopwatch.ElapsedMilliseconds / m_iterations));
		}

		private int m_iterations = 1;
	}
}
