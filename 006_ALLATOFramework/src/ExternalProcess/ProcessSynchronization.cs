/*
 * Creates or opens named manual-reset events keyed by a GUID string, so separate processes can
 * share one wait handle.
 */
using System;
using System.Threading;

namespace ALLATO.Framework.ExternalProcess
{
  public static class ProcessSynchronization
  {
    public static EventWaitHandle CreateSynchronizationPrimitive(Guid argPluginGUID)
    {
      EventWaitHandle lWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, argPluginGUID.ToString(), out bool lIsNewlyCreated);
      if (!lIsNewlyCreated)
      {
        // A handle with this name may already exist and still be signalled, so it is reset to make
        // waiters block until the next Set.
        lWaitHandle.Reset();
      }

      return lWaitHandle;
    }

    public static EventWaitHandle OpenExistingSynchronizationPrimitive(Guid argPluginGUID)
    {
      // If no event with this name exists, the out value stays null and null is returned.
      EventWaitHandle.TryOpenExisting(argPluginGUID.ToString(), out EventWaitHandle lPluginResultWaitHandle);
      return lPluginResultWaitHandle;
    }
  }
}
