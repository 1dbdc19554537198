/*
 * Extension helpers that run a delegate only when a value is present, and that walk chains of
 * accessors without a null check at each step. SafeGetChild applies up to five accessors in turn
 * and stops with default on a null intermediate value or on any exception, which is logged.
 * SafeGetChildParts does the same walk, but hands each intermediate value to a callback and
 * reports success as a bool. Each longer overload calls the next shorter one and then one more
 * single step.
 */
using System;
using GARTARO.ResharperAnnotations;


namespace ALLATO.Common
{
  public static class NullHelper
  {
    /// <summary>Throws ArgumentNullException when the value is null.</summary>
    public static void ThrowIfNull<T>([CanBeNull] T argValue) where T : class
    {
      // The exception names argValue, not the caller's parameter.
      if (argValue == null)
        throw new ArgumentNullException(nameof(argValue));
    }

    // ReSharper disable PossiblyImpureMethodCallOnReadonlyVariable
    // ReSharper disable SA1124
    public static void IfNotNullOrEmpty(this string s, [NotNull] NoNullAction<string> action)
    {
      // Skips both null and empty strings.
      if (!String.IsNullOrEmpty(s))
        action(s);
    }

    public static void IfNotNull<T>(this T obj, [NotNull] NoNullAction<T> action)
      where T : class
    {
      if (obj != null)
        action(obj);
    }

    public static V IfNotNull<T, V>(this T obj, [NotNull] Func<T, V> argFunc)
      where T : class
    {
      // For a null object this returns default(V), which is null for reference types and zero-like
      // for value types, for example 0 for int.
      return obj != null ? argFunc(obj) : default(V);
    }

    [CanBeNull]
    public static R SafeGetChild<R, T1>(this T1 startObject,
      [NotNull] FuncNotNull<T1, R> f1)
    {
      try
      {
        // For a non-nullable value type T1 this check always passes, so f1 always runs.
        return startObject != null
          ? f1(startObject)
          : default(R);
      }
      catch (Exception e)
      {
        // Any exception from f1 is swallowed after logging, so to the caller a failing accessor
        // looks the same as a null result.
        Framework.Log.LogLine(Framework.Log.TraceLevel.Release, Framework.Log.TraceTag.Logging,
          "Exception while getting children: " + e + " - " + e.StackTrace);
        return default(R);
      }
    }


    [CanBeNull]
    public static TR SafeGetChild<TR, T1, T2>(this T1 argStartObject,
      [NotNull] FuncNotNull<T1, T2> f1,
      [NotNull] FuncNotNull<T2, TR> f2)
    {
      // Each extra level reuses the shorter overload, so an exception at any step is caught there,
      // and a null at any step ends the walk with default.
      T2 t2 = argStartObject.SafeGetChild(f1);
      return t2 != null ? t2.SafeGetChild(f2) : default(TR);
    }


    [CanBeNull]
    public static TR SafeGetChild<TR, T1, T2, T3>(this T1 startObject,
      [NotNull] FuncNotNull<T1, T2> f1,
      [NotNull] FuncNotNull<T2, T3> f2,
      [NotNull] FuncNotNull<T3, TR> f3)
    {
      T3 t3 = startObject.SafeGetChild(f1, f2);
      return t3 != null ? t3.SafeGetChild(f3) : default(TR);
    }


    [CanBeNull]
    public static R SafeGetChild<R, T1, T2, T3, T4>(this T1 startObject, [NotNull] FuncNotNull<T1, T2> f1, [NotNull] FuncNotNull<T2, T3> f2, [NotNull] FuncNotNull<T3, T4> f3, [NotNull] FuncNotNull<T4, R> f4)
    {
      T4 t4 = startObject.SafeGetChild(f1, f2, f3);
      return t4 != null ? t4.SafeGetChild(f4) : default(R);
    }

    [CanBeNull]
    public static TR SafeGetChild<TR, T1, T2, T3, T4, T5>(this T1 startObject,
      NullHelper.FuncNotNull<T1, T2> f1,
      NullHelper.FuncNotNull<T2, T3> f2,
      NullHelper.FuncNotNull<T3, T4> f3,
      NullHelper.FuncNotNull<T4, T5> f4,
      NullHelper.FuncNotNull<T5, TR> f5)
    {
      T5 t5 = startObject.SafeGetChild(f1, f2, f3, f4);
      return t5 != null ? t5.SafeGetChild(f5) : default(TR);
    }

    public static bool SafeGetChildParts<R, T1>(this T1 startObject,
      Action<R> saveResult1,
      [NotNull] FuncNotNull<T1, R> f1)
    {
      // A null start returns false without calling f1 or saveResult1.
      if (startObject == null)
        return false;
      try
      {
        // An exception from saveResult1 is also caught and gives false. A null r1 is still saved
        // and counts as success.
        R r1 = f1(startObject);
        saveResult1(r1);
      }
      catch (Exception e)
      {
        Framework.Log.LogLine(Framework.Log.TraceLevel.Release, Framework.Log.TraceTag.Logging,
          "Exception while getting child parts: " + e + " - " + e.StackTrace);
        return false;
      }
      return true;
    }


    public static bool SafeGetChildParts<R, T1, T2>(this T1 startObject,
      Action<T2> saveResult1,
      [NotNull] FuncNotNull<T1, T2> f1,
      Action<R> saveResult2,
      [NotNull] FuncNotNull<T2, R> f2)
    {
      // The wrapper callback fills res during the first step so that the second step can start
      // from it. If f1 returns null, saveResult1 still receives null, then the second call sees a
      // null start and the whole result is false.
      T2 res = default(T2);
      return startObject.SafeGetChildParts(r => { res = r; saveResult1(r); }, f1) &&
        res.SafeGetChildParts(saveResult2, f2);
    }


    public static bool SafeGetChildParts<R, T1, T2, T3>(this T1 startObject,
      Action<T2> saveResult1, [NotNull] FuncNotNull<T1, T2> f1,
      Action<T3> saveResult2, [NotNull] FuncNotNull<T2, T3> f2,
      Action<R> saveResult3, [NotNull] FuncNotNull<T3, R> f3)
    {
      T3 res = default(T3);
      // The callback for the last step of the shorter chain stores its result in res, then one
      // more single step runs from res. The && skips that step if the chain already failed.
      return startObject.SafeGetChildParts(saveResult1, f1, r => { res = r; saveResult2(r); }, f2) &&
        res.SafeGetChildParts(saveResult3, f3);
    }


    public static bool SafeGetChildParts<R, T1, T2, T3, T4>(this T1 startObject,
      Action<T2> saveResult1, [NotNull] FuncNotNull<T1, T2> f1,
      Action<T3> saveResult2, [NotNull] FuncNotNull<T2, T3> f2,
      Action<T4> saveResult3, [NotNull] FuncNotNull<T3, T4> f3,
      Action<R> saveResult4, [NotNull] FuncNotNull<T4, R> f4)
    {
      T4 res = default(T4);
      return startObject.SafeGetChildParts(saveResult1, f1, saveResult2, f2, r => { res = r; saveResult3(r); }, f3) &&
        res.SafeGetChildParts(saveResult4, f4);
    }


    public static bool SafeGetChildParts<R, T1, T2, T3, T4, T5>(this T1 startObject,
                                                        Action<T2> saveResult1, [NotNull] FuncNotNull<T1, T2> f1,
                                                        Action<T3> saveResult2, [NotNull] FuncNotNull<T2, T3> f2,
                                                        Action<T4> saveResult3, [NotNull] FuncNotNull<T3, T4> f3,
                                                        Action<T5> saveResult4, [NotNull] FuncNotNull<T4, T5> f4,
                                                        Action<R> saveResult5, [NotNull] FuncNotNull<T5, R> f5)
    {
      T5 res = default(T5);
      // Follows the same pattern one level deeper: steps one to four run through the four-step
      // overload, and step five starts from its captured result.
      return startObject.SafeGetChildParts(saveResult1, f1, saveResult2, f2, saveResult3, f3,
                         r => { res = r; saveResult4(r); }, f4)
        && res.SafeGetChildParts(saveResult5, f5);
    }


    public static bool SafeGetChildParts<R, T1, T2, T3, T4, T5, T6>(this T1 startObject,
                                                        Action<T2> saveResult1, [NotNull] FuncNotNull<T1, T2> f1,
                                                        Action<T3> saveResult2, [NotNull] FuncNotNull<T2, T3> f2,
                                                        Action<T4> saveResult3, [NotNull] FuncNotNull<T3, T4> f3,
                                                        Action<T5> saveResult4, [NotNull] FuncNotNull<T4, T5> f4,
                                                        Action<T6> saveResult5, [NotNull] FuncNotNull<T5, T6> f5,
                                                        Action<R> saveResult6, [NotNull] FuncNotNull<T6, R> f6)
    {
      T6 res = default(T6);
      return startObject.SafeGetChildParts(saveResult1, f1, saveResult2, f2, saveResult3, f3, saveResult4, f4,
                         r => { res = r; saveResult5(r); }, f5)
        && res.SafeGetChildParts(saveResult6, f6);
    }

    #region deleagtes and fuctions held separatly
    /// <summary>
    /// Defining delegates which as null-guaranteed parameters
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="TResult"></typeparam>
    /// <param name="arg"></param>
    /// <returns></returns>
    [NotNull]
    public delegate TResult FuncNotNull<in T, out TResult>([NotNull] T arg);

    /// <summary>
    /// Defining delegates which as null-guaranteed parameters
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="argObj"></param>
    [NotNull]
    public delegate void NoNullAction<in T>([NotNull] T argObj);
    #endregion
    // ReSharper restore PossiblyImpureMethodCallOnReadonlyVariable
    // ReSharper restore SA1124
  }
}
