/*
 * Keeps track of which monitor a WPF element or a WinForms control is shown on, and raises
 * PropertyChanged for Screen when that monitor changes. For a WPF element, the screen is read
 * again when the element loads and then every three seconds by a background-priority dispatcher
 * timer. For a WinForms control, it hooks the location, size, visibility and parent events of the
 * control and of every ancestor, and reads the screen again on each of them. Both paths end in
 * UpdateScreen, which assigns the Screen property; the setter drops values that have not changed.
 * Dispose detaches the handlers on the control chain, stops the timer and clears subscribers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.Windows
{
    internal class ControlScreenTracker : INotifyPropertyChanged, IDisposable
    {
        private readonly FrameworkElement m_frameworkElement;
        private readonly List<Control> m_parentsList = new List<Control>();

        public ControlScreenTracker([NotNull] FrameworkElement argFrameworkElement)
        {
            m_frameworkElement = argFrameworkElement;
            m_frameworkElement.Loaded += (o, e) => UpdateScreen();

            // The DispatcherTimer overload that takes a callback starts the timer itself, so
            // polling begins here without a Start call. The timer fires on the element's
            // dispatcher, so UpdateScreen stays on that UI thread.
            var span = TimeSpan.FromSeconds(3.0);
            m_wpfPollPositionTimer = new DispatcherTimer(span, DispatcherPriority.Background, (o, e) => UpdateScreen(),
                argFrameworkElement.Dispatcher);
            // Reads the screen once now; the Loaded handler and the timer refresh it later.
            UpdateScreen();
        }

        public ControlScreenTracker(Control argControl)
        {
            m_control = argControl;
            WatchControlAndAllParents(argControl);
            UpdateScreen();
        }

        public Screen Screen
        {
            get => m_screen;
            private set
            {
                // Only a real change is raised. Null to null and equal screens are ignored, while
                // replacing a non-null screen with null does count as a change.
                if ((m_screen == null && (value != null)) || (m_screen != null && !m_screen.Equals(value)))
                {
                    m_screen = value;
                    OnPropertyChanged();
                }
            }
        }

        private void UpdateScreen()
        {
            // Each constructor sets only one of the two fields, so only one of these branches
            // runs.
            if (m_control != null)
            {
                var screen = GetScreenFromControl(m_control);
                Screen = screen;
            }

            if (m_frameworkElement != null)
            {
                Screen = MonitorHelper.GetScreen(m_frameworkElement);
            }
        }

        private static Screen GetScreenFromControl(Control argCtrl)
        {
            // Base case of the walk up the parent chain: once past the top-level ancestor, the
            // primary screen is returned.
            if (argCtrl == null) return Screen.PrimaryScreen;

            try 
            {
                var screen = Screen.PrimaryScreen;
                // A control that is hidden or has no handle yet is resolved through its parent
                // instead; for example, a hidden child in a visible form resolves to the form's
                // screen.
                if (argCtrl.IsHandleCreated && argCtrl.Visible)
                {
                    // Invoke runs the lookup on the thread that owns the handle and blocks until
                    // it finishes, so screen is already set when it is returned below.
                    argCtrl.Invoke((MethodInvoker)(() =>
                    {
                        screen = Screen.FromControl(argCtrl);
                    }));
                    return screen;
                }
                return GetScreenFromControl(argCtrl.Parent);
            }
            catch (Exception oe)
            {
                Log.LogLineApplication("GetScreenFromControl: exception " + oe);
            }
            return Screen.PrimaryScreen;
        }

        private void WatchControlAndAllParents(Control argCtrl)
        {
            // Remove any prior watched parents
            if (m_control != null)
            {
                m_control.HandleCreated -= m_control_HandleCreated;
            }
            // Detaching has to come first; otherwise rebuilding the chain after a parent change
            // would leave handlers on old ancestors and attach them twice on ancestors that stay.
            foreach (var w in m_parentsList)
            {
                w.LocationChanged -= ControlLocationChanged;
                w.ParentChanged -= ControlParentChanged;
                w.VisibleChanged -= ControlVisibleChanged;
                w.SizeChanged -= ControlSizeChanged;
            }
            m_parentsList.Clear();

            // Add new ones
            m_control = argCtrl;
            if (m_control != null)
            {
                m_control.HandleCreated += m_control_HandleCreated;
            }
            // Walks from the control up to its top-level ancestor, because a move or resize of any
            // ancestor can shift the control onto another monitor.
            for (var w = m_control; w != null; w = w.Parent)
            {
                m_parentsList.Add(w);
                w.LocationChanged += ControlLocationChanged;
                w.ParentChanged += ControlParentChanged;
                w.VisibleChanged += ControlVisibleChanged;
                w.SizeChanged += ControlSizeChanged;
            }
        }

        private void ControlParentChanged(object argSender, EventArgs argE)
        {
            // The ancestor chain itself has changed, so the subscriptions are rebuilt before the
            // screen is read again.
            WatchControlAndAllParents(m_control);
            UpdateScreen();
        }

        private void ControlVisibleChanged(object argSender, EventArgs argE)
        {
            var ctrl = argSender as Control;
            // Only becoming visible triggers a refresh; for a hidden control, GetScreenFromControl
            // would just defer to its parent.
            if (ctrl != null && ctrl.Visible)
            {
                UpdateScreen();
            }
        }

        private void ControlLocationChanged(object argSender, EventArgs argE)
        {
            UpdateScreen();
        }

        private void m_control_HandleCreated(object argSender, EventArgs argE)
        {
            UpdateScreen();
        }

        private void ControlSizeChanged(object argSender, EventArgs argE)
        {
            UpdateScreen();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string argPropertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(argPropertyName));
        }

        public void Dispose()
        {
            PropertyChanged = null;
            // Passing null detaches every chain handler and leaves the watched list empty.
            WatchControlAndAllParents(null);
            m_wpfPollPositionTimer?.Stop();
            m_wpfPollPositionTimer = null;
            m_control = null;
        }

        private Screen m_screen;
        [CanBeNull] private DispatcherTimer m_wpfPollPositionTimer;
        private Control m_control;
    }
}
