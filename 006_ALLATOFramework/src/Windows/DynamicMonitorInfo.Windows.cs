/*
 * Reports, for one WPF element or WinForms control, the monitor it is on, that monitor's color
 * profile path and a DPI scaling factor, and raises PropertyChanged as each of them changes. A
 * ControlScreenTracker supplies the screen. When the tracker reports a new Screen, the profile
 * path is recomputed and changes to the DPI factor and to Screen are announced. A weakly held
 * handler on MonitorProfileChangeEvents recomputes the path when profiles change; when it is
 * called from another thread, the work is posted to the UI thread of the element or control. DPI
 * changes on a WinForms control are forwarded as a change of the scaling factor.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Microsoft.Win32;
using ALLATO.Framework.Drawing;
using ALLATO.Framework.Native.Windows;
using GARTARO.ResharperAnnotations;
using Point = System.Windows.Point;

namespace ALLATO.Framework.Windows
{
    public class DynamicMonitorInfo : IDynamicMonitorInfo, IColorProfilePath, INotifyPropertyChanged, IDisposable
    {
        #region Constructors
        /// <summary>
        /// This constructor is shared by both public constructors and runs before their bodies, so
        /// WpfFrameworkElement and the WinForms field are still unset here; the initial path only
        /// needs Screen.
        /// </summary>
        private DynamicMonitorInfo(ControlScreenTracker argScreenTracker, Action<RegistryKey, string> argWaitForChangesInRegistryCallback)
        {
            m_screenTracker = argScreenTracker;
            m_screenTracker.PropertyChanged += (o, e) =>
            {
                // The tracker names the property through CallerMemberName, so this string matches
                // its Screen property.
                if (e.PropertyName == "Screen")
                {
                    UpdateMonitorProfilePath();
                    OnPropertyChanged(nameof(LayoutDpiScalingFactorForMonitor));
                    OnPropertyChanged(nameof(Screen));
                }
            };
            m_monitorProfileChangeEvents = MonitorProfileChangeEvents.Instance(argWaitForChangesInRegistryCallback);
            // WeakEventManager keeps only a weak reference to this instance, so the event source
            // does not keep it alive if Dispose is never called.
            WeakEventManager<MonitorProfileChangeEvents, EventArgs>.AddHandler(m_monitorProfileChangeEvents, nameof(MonitorProfileChangeEvents.ProfilesUpdated), Instance_ProfilesUpdated);
            // The tracker read its first screen in its own constructor, before the subscription
            // above existed, so the starting path has to be computed here.
            UpdateMonitorProfilePath();
        }

        public DynamicMonitorInfo(FrameworkElement argWpfFrameworkElement, Action<RegistryKey, string> argWaitForChangesInRegistryCallback) : this(new ControlScreenTracker(argWpfFrameworkElement), argWaitForChangesInRegistryCallback)
        {
            WpfFrameworkElement = argWpfFrameworkElement;
        }

        public DynamicMonitorInfo(Control argWinFormsControl, Action<RegistryKey, string> argWaitForChangesInRegistryCallback) : this(new ControlScreenTracker(argWinFormsControl), argWaitForChangesInRegistryCallback)
        {
            m_winFormsControl = argWinFormsControl;
            m_winFormsControl.DpiChangedAfterParent += On_WinFormsControl_DpiChangedAfterParent;
        }
        #endregion // Constructors

        #region Event handling
        /// <summary>
        /// Only the scaling factor depends on DPI, so it is the only property announced.
        /// </summary>
        private void On_WinFormsControl_DpiChangedAfterParent(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(LayoutDpiScalingFactorForMonitor));
        }
        #endregion // Event handling

        #region Screen registration
        public Screen Screen => m_screenTracker.Screen;
        #endregion // Screen registration

        #region MonitorProfilePath registration
        public string MonitorProfilePath
        {
            get => ColorProfilePath;
            private set
            {
                // Both public names read the same backing value, so a change is announced under
                // each name.
                if (ColorProfilePath != value)
                {
                    ColorProfilePath = value;
                    OnPropertyChanged(nameof(MonitorProfilePath));
                    OnPropertyChanged(nameof(ColorProfilePath));
                }
            }
        }
        #endregion // MonitorProfilePath registration

        #region LayoutDpiScalingFactorForMonitor
        public double LayoutDpiScalingFactorForMonitor
        {
            get
            {
                // The WPF element is checked first and the WinForms control next. When neither is
                // set, for example after Dispose has cleared the control, the raw DPI from
                // ScreenDpiRaw is returned unchanged.
                if (WpfFrameworkElement != null)
                {
                    return DeviceIndependentPixels.DpiScalingFactorPerMonitor(WpfFrameworkElement);
                }
                if (m_winFormsControl != null)
                {
                    return DeviceIndependentPixels.DpiScalingFactorPerMonitor(m_winFormsControl);
                }
                return ScreenDpiRaw;
            }
        }

        public float ScreenDpiRaw
        {
            get
            {
                try
                {
                    var monitorFromWindow = IntPtr.Zero;
                    // Reading Handle creates the window handle if it does not exist yet.
                    if (m_winFormsControl != null)
                    {
                        monitorFromWindow =
                            Win32Monitor.MonitorFromWindow(m_winFormsControl.Handle, Win32Monitor.MONITOR_DEFAULTTONEAREST);
                    }
                    // PointToScreen throws for an element that is not connected to a presentation
                    // source, so this check guards the WPF branch; when it fails, the monitor
                    // found from the WinForms handle, if any, is kept.
                    if (WpfFrameworkElement != null && PresentationSource.FromVisual(WpfFrameworkElement) != null)
                    {
                        var topLeft = WpfFrameworkElement.PointToScreen(new Point(0, 0));
                        var bottomRight = WpfFrameworkElement.PointToScreen(new Point(WpfFrameworkElement.ActualWidth, WpfFrameworkElement.ActualHeight));

                        // Screen coordinates are cast to int, which truncates them; a top-left
                        // corner at (100.7, 50.2) becomes (100, 50).
                        var rect = new Win32Monitor.RECT
                        {
                            Left = (int)topLeft.X,
                            Top = (int)topLeft.Y,
                            Right = (int)bottomRight.X,
                            Bottom = (int)bottomRight.Y,
                        };
                        // With MONITOR_DEFAULTTONEAREST, the monitor that overlaps the rectangle
                        // most is chosen, or the nearest monitor if none overlaps it.
                        monitorFromWindow = Win32Monitor.MonitorFromRect(ref rect, Win32Monitor.MONITOR_DEFAULTTONEAREST);
                    }
                    if (monitorFromWindow != IntPtr.Zero)
                    {
                        // Only the horizontal raw DPI is returned; dpiY is read but not used.
                        Win32Monitor.GetDpiForMonitor(monitorFromWindow, Win32Monitor.DpiType.Raw, out var dpiX, out var dpiY);
                        return dpiX;
                    }
                }
                catch (Exception oe)
                {
                    Log.LogException(default(Log.TraceLevel), Log.TraceTag.Log, oe, "Failed getting raw monitor DPI");
                }

                // Reached when no monitor handle was found or when one of the calls threw.
                return DPIs.ppi96;
            }
        }
        #endregion // LayoutDpiScalingFactorForMonitor

        #region Disposing
        /// <summary>
        /// Detaches from the control, the tracker and the profile events, then drops subscribers;
        /// WpfFrameworkElement is left set.
        /// </summary>
        public void Dispose()
        {
            if (m_winFormsControl != null)
            {
                m_winFormsControl.DpiChangedAfterParent -= On_WinFormsControl_DpiChangedAfterParent;
            }
            m_screenTracker.Dispose();
            WeakEventManager<MonitorProfileChangeEvents, EventArgs>.RemoveHandler(m_monitorProfileChangeEvents,
                nameof(MonitorProfileChangeEvents.ProfilesUpdated), Instance_ProfilesUpdated);
            PropertyChanged = null; 
            m_winFormsControl = null;
        }
        #endregion // Disposing

        /// <summary>
        /// Fires if profiles were updated. Since color profiles are global settings, not
        /// relative to a monitor, and monitors are plug-and-play, the color path for the monitor 
        /// may have been updated.
        /// </summary>
        private void Instance_ProfilesUpdated(object argSender, EventArgs argE)
        {
            BeginInvokeOnControlIfNeeded(UpdateMonitorProfilePath);
        }

        private void BeginInvokeOnControlIfNeeded(Action argAction)
        {
            // After Dispose the control is null, so the check falls through to the WPF test and
            // then to running the action inline.
            if (m_winFormsControl?.InvokeRequired ?? false)
            {
                // BeginInvoke posts the action and returns at once, so the path is updated later
                // on the control's thread.
                m_winFormsControl.BeginInvoke(argAction);
                return;
            }
            if (WpfFrameworkElement?.CheckAccess() == false)
            {
                WpfFrameworkElement.Dispatcher?.BeginInvoke(argAction);
                return;
            }

            // Either this is already the owning thread or no owner is known, so the action runs at
            // once.
            argAction();
        }

        private void UpdateMonitorProfilePath()
        {
            // The setter ignores a path that has not changed, so repeated profile events raise no
            // notification unless the path differs.
            MonitorProfilePath = MonitorHelper.MonitorProfilePath(Screen);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private Control m_winFormsControl;
        private readonly ControlScreenTracker m_screenTracker;
        private readonly MonitorProfileChangeEvents m_monitorProfileChangeEvents;
        public FrameworkElement WpfFrameworkElement { get; }
        /// <summary>
        /// Starts as an empty string, so the first computed path raises a change unless it is also
        /// empty.
        /// </summary>
        public string ColorProfilePath { get; private set; } = string.Empty;
    }
}
