/*
 * Brings a child form to the top of the z-order when it sits on a different screen from its parent
 * form. The screen-name lookup, the Win32 SetWindowPos call and the disposal check all come in as
 * delegates, so each can be swapped out.
 */
using ALLATO.Framework.Windows;
using GARTARO.ResharperAnnotations;
using System;
using System.Windows.Forms;
using static ALLATO.Framework.Windows.Win32Window;

namespace ALLATO.Framework;

public class ChildWindowZIndexEditor
{
  /// <summary>
  /// This is the width and height passed to SetWindowPos; both are ignored because the NoSize flag
  /// is set.
  /// </summary>
  const int c_noSizeChange = 0;

  [NotNull]
  private readonly Func<IntPtr, string> m_getScreenNameFunc;

  [NotNull]
  private readonly Func<IntPtr, IntPtr, int, int, int, int, SetWindowPosFlags, bool> m_setWindowPosFunc;

  [NotNull]
  private readonly Func<Form, bool> m_isFormDisposed;

  public ChildWindowZIndexEditor([NotNull] Func<IntPtr, String> argGetScreenNameFunc,
                                 [NotNull] Func<IntPtr, IntPtr, int, int, int, int, SetWindowPosFlags, bool>
                                   argSetWindowFunc, [NotNull] Func<Form, bool> argIsFormDisposed)
  {
    m_getScreenNameFunc = argGetScreenNameFunc;
    m_setWindowPosFunc = argSetWindowFunc;
    m_isFormDisposed = argIsFormDisposed;
  }

  public bool BringToFrontIfHostedOnOtherScreen([NotNull] Form argParentWindow, [NotNull] Form argChildWindow)
  {
    // Disposed forms are rejected before their Handle is read.
    if (m_isFormDisposed(argParentWindow) || m_isFormDisposed(argChildWindow))
      return false;

    var parentScreenName = m_getScreenNameFunc?.Invoke(argParentWindow.Handle);
    var childScreenName = m_getScreenNameFunc?.Invoke(argChildWindow.Handle);

    // Nothing happens unless both names are known and differ: names "A" and "A" return false,
    // while "A" and "B" go on to the call. The string comparison is by value and case-sensitive.
    if (string.IsNullOrEmpty(parentScreenName)
      || string.IsNullOrEmpty(childScreenName)
      || object.Equals(parentScreenName, childScreenName))
    {
      return false;
    }

    // Passing HWND_TOP (zero) as insert-after changes only the z-order; size, position, redraw
    // and activation flags leave the rest alone.
    return m_setWindowPosFunc?.Invoke(
      argChildWindow.Handle,
      IntPtr.Zero,
      argChildWindow.DesktopLocation.X,
      argChildWindow.DesktopLocation.Y,
      c_noSizeChange,
      c_noSizeChange,
      SetWindowPosFlags.NoSize
      | SetWindowPosFlags.NoMove 
      | SetWindowPosFlags.NoRedraw
      | SetWindowPosFlags.NoActivate
      ) ?? false;
  }
}
