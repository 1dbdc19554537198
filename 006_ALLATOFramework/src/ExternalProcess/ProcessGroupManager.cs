/*
 * Lazily creates one shared manager around a ProcessGroup and forwards processes to it. If
 * creating the group fails, the failure is logged and later calls do nothing.
 */
using System;
using System.Diagnostics;
using ALLATO.Framework.Native;

namespace ALLATO.Framework.ExternalProcess
{
  public class ProcessGroupManager : IDisposable
  {
    private static ProcessGroupManager s_instance;

    private ProcessGroup m_processGroup;

    private ProcessGroupManager()
    {
      // An InvalidOperationException leaves m_processGroup null, which the null-conditional calls
      // below rely on.
      try
      {
        m_processGroup = new ProcessGroup();
      }
      catch (InvalidOperationException)
      {
        Log.LogLine(Log.TraceLevel.Normal, Log.TraceTag.Application, "Couldn't create a valid job object. Child processes might stay alive after crash");
      }
    }

    /// <summary>
    /// After Dispose this same instance is still returned, now without a group.
    /// </summary>
    public static ProcessGroupManager Instance => s_instance ?? (s_instance = new ProcessGroupManager());

    public void AddProcess(Process argProcess)
    {
      m_processGroup?.AddProcess(argProcess);
    }

    public void Dispose()
    {
      m_processGroup?.Dispose();
      m_processGroup = null;
    }
  }
}
