using System;


namespace ALLATO.Common
{
  /// <summary>
  /// Guards one value so that every read, use and replace happens under the same private lock.
  /// </summary>
  public class LockedObject<T>
  {
    private T value;
    private readonly Object valueLock = new Object();


    public LockedObject()
    {
    }


    public LockedObject(T initialValue) : this()
    {
      this.Replace(initialValue);
    }


    /// <summary>
    /// Locks the value object before executing the given, possibly long-running action.
    /// If another thread is currently using the object, this call will block until that thread is finished.
    /// Make sure the action does contain no call back to the method expecting that action, as it will lead to a deadlock!
    /// </summary>
    /// <param name="action"></param>
    public void Use(Action<T> action)
    {
      // The value passed to the action is the field's current value. For a reference type the
      // action can still keep the object and use it after the lock is released.
      lock (this.valueLock)
      {
        action(this.value);
      }
    }


    /// <summary>
    /// Locks the value object before executing the given, possibly long-running action and returning its result.
    /// If another thread is currently using the object, this call will block until that thread is finished.
    /// Make sure the action does contain no call back to the method expecting that action, as it will lead to a deadlock!
    /// </summary>
    /// <param name="func"></param>
    /// <typeparam name="R"></typeparam>
    /// <returns></returns>
    public R Use<R>(Func<T, R> func)
    {
      lock (this.valueLock)
      {
        return func(this.value);
      }
    }


    /// <summary>
    /// Replacing waits for any running Use to finish, so a Use never sees the value change while it
    /// runs.
    /// </summary>
    public void Replace(T newValue)
    {
      lock (this.valueLock)
      {
        this.value = newValue;
      }
    }
  }
}
