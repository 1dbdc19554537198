/*
 * Collects named wall-clock timings and exports them as semicolon-separated text for a
 * spreadsheet. StartTimer hands out a RunningTimer. Stopping or disposing it, for example at the
 * end of a using block, records the stop time and adds the timer to the shared list through
 * TimingComplete. GetExcelChart and Clear read and empty that list under the same lock.
 */
using GARTARO.ResharperAnnotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ALLATO.Framework;

public class ExcelTimer
{
  [NotNull]
  public static readonly ExcelTimer DefaultInstance = new ExcelTimer();

  [NotNull]
  private readonly List<RunningTimer> m_completedTimers = new List<RunningTimer>();

  public class RunningTimer : IDisposable
  {
    [NotNull]
    private readonly Action<RunningTimer> m_callOnStop;
    public string Name { get; private set; }
    public DateTime StartTime { get; private set; }

    public RunningTimer(string argName, [NotNull] Action<RunningTimer> argCallOnStop)
    {
      Name = argName;
      m_callOnStop = argCallOnStop;
      StartTime = DateTime.UtcNow;
    }

    private DateTime? m_stopTime;

    public void Stop()
    {
      // A second Stop or Dispose returns here, so a timer is recorded at most once.
      if (m_stopTime.HasValue)
      {
        return;
      }

      m_stopTime = DateTime.UtcNow;
      m_callOnStop.Invoke(this);
    }

    public int ElapsedTimeInMs
    {
      get
      {
        if (m_stopTime == null)
          return 0;

        // The int cast truncates fractional milliseconds; a timer that has not been stopped
        // reports 0.
        return (int)(m_stopTime.Value - StartTime).TotalMilliseconds;
      }
    }

    public void Dispose()
    {
      Stop();
    }
  }

  public RunningTimer StartTimer(string argMeasurementName)
  {
    return new RunningTimer(argMeasurementName, TimingComplete);
  }

  private void TimingComplete(RunningTimer argTimer)
  {
    lock (m_completedTimers)
    {
      m_completedTimers.Add(argTimer);
    }
  }

  public string GetExcelChart()
  {
    StringBuilder ret = new StringBuilder();
    ret.AppendLine($";Start;Duration");
    DateTime? minStart = null;
    lock (m_completedTimers)
    {
      foreach (var timer in m_completedTimers.OrderBy(x => x.StartTime))
      {
        if (timer == null)
          continue;

        if (!minStart.HasValue)
        {
          minStart = timer.StartTime;
        }

        // The Start column is the offset from the earliest recorded start. Timers started at T and
        // T+250 ms with durations 40 and 10 give rows Name;0;40 and Name;250;10.
        ret.AppendLine(timer.Name + ";" + ((int)(timer.StartTime - minStart.Value).TotalMilliseconds) + ";" + timer.ElapsedTimeInMs);
      }
    }

    return ret.ToString();
  }

  public void Clear()
  {
    lock (m_completedTimers)
    {
      m_completedTimers.Clear();
    }
  }
}
