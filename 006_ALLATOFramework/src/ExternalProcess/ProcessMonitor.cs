/*
 * On a low-priority background thread, checks every two seconds whether a process id still
 * resolves, and raises ProcessTerminated once when the lookup throws.
 */
using System;
using System.Diagnostics;
using System.Threading;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.ExternalProcess
{
  public class ProcessMonitor
  {
    public void StartMonitoring(int argProcessId)
    {
      // IsBackground keeps this thread from holding the application open, and the id is boxed
      // because a parameterized thread start takes an object.
      new Thread(MonitorProcess) { Name = "ParentMonitor - terminates this if the parent process exits", Priority = ThreadPriority.Lowest, IsBackground = true }.Start(argProcessId);
    }

    public event Action ProcessTerminated;

    private void MonitorProcess([NotNull] object argO)
    {
      int lProcessID = (int)argO;
      while (true)
      {
        Thread.Sleep(2000);
        try
        {
          Process lParentProcess = Process.GetProcessById(lProcessID);
          lParentProcess.Dispose(); //close handle of Process object
        }
        catch (Exception)
        {
          // Subscribers run on the monitor thread, not on the caller's thread.
          ProcessTerminated?.Invoke();
          break;
        }
      }
    }
  }
}
