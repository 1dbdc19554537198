/*
 * Extension methods that invoke an event delegate only when it has subscribers, so callers need no
 * null check of their own. There is one overload per common handler type.
 */
using System.Collections.Specialized;
using System.ComponentModel;

namespace ALLATO.Framework.Extensions
{
  public static class EventHandlerEx
  {
    /// <summary>
    /// Sends a new EventArgs instance on every call.
    /// </summary>
    public static void RaiseEvent(this System.EventHandler argEventToRaise, object argSender)
    {
      // The delegate arrives as a parameter and delegates are immutable, so a handler removed from
      // the event after the call starts cannot turn this into a null invocation.
      argEventToRaise?.Invoke(argSender, new System.EventArgs());
    }

    public static void RaiseEvent(this System.EventHandler argEventToRaise, object argSender, System.EventArgs argE)
    {
      argEventToRaise?.Invoke(argSender, argE);
    }

    public static void RaiseEvent<T>(this System.EventHandler<T> argEventToRaise, object argSender, T argE)
      where T : System.EventArgs
    {
      argEventToRaise?.Invoke(argSender, argE);
    }

    public static void RaiseEvent(this PropertyChangedEventHandler argEventToRaise, object argSender, PropertyChangedEventArgs argE)
    {
      argEventToRaise?.Invoke(argSender, argE);
    }

    public static void RaiseEvent(this PropertyChangingEventHandler argEventToRaise, object argSender, PropertyChangingEventArgs argE)
    {
      argEventToRaise?.Invoke(argSender, argE);
    }

    public static void RaiseEvent(this NotifyCollectionChangedEventHandler argEventToRaise, object argSender, NotifyCollectionChangedEventArgs argE)
    {
      argEventToRaise?.Invoke(argSender, argE);
    }
  }
}
