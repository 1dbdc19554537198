/*
 * Keeps a shared registry of UI commands and refreshes them while the WinForms application is
 * idle. Each Command adds itself to a static list on construction and leaves it on Dispose. After
 * SubscribeToApplicationIdle is called once, every Application.Idle event calls Update on each
 * registered command, at most once per throttle interval and never while SupendUpdates calls
 * outnumber ResumeUpdates calls. Update raises OnUpdate so handlers can set CanExecute, Checked or
 * Text, and each change raises PropertyChanged with the matching property-name constant for
 * bindings to follow. Execute re-runs Update, then lets OnBeforeExecuting cancel, then raises
 * OnExecute.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using ALLATO.Framework;
using ALLATO.Framework.Extensions;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Common
{
    /// <summary>
    /// Command class for hooking up into UI components.
    /// </summary>
    public class Command : INotifyPropertyChanged, IDisposable
    {



        /// <summary>
        /// Finalizer path: argDisposing is false here, so the events and the static registry entry
        /// are left alone.
        /// </summary>
        ~Command()
        {
            Dispose(false);
        }

        /// <summary>
        /// Runs the managed cleanup and then suppresses finalization; the finally block makes sure
        /// suppression happens even if cleanup throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Dispose(true);
            }
            finally
            {
                GC.SuppressFinalize(this);
            }
        }

        public enum AffectsEnum
        {
            AffectsNothing,
            FollowsEditMultiple,
            AffectsMultiple,
            AffectesPrimary
        }

        /// <summary>
        /// Every live command, whether enabled or not; it is read by Application_Idle and changed
        /// by constructors and Dispose, all under a lock on the list itself.
        /// </summary>
        private static readonly List<Command> AllCommands = new List<Command>();


        // Controls the throttling of Command updates.
        // The Idle thread calls Update() on each command no more than once every updateInterval.
        private static bool subscribedToApplicationIdle;
        /// <summary>
        /// Nesting count read with Interlocked.Read; any value above zero makes Application_Idle
        /// skip its pass entirely.
        /// </summary>
        private static long m_updateSuspendCount;
        /// <summary>
        /// Earliest time the next idle pass may run; MinValue lets the first Idle event after
        /// subscribing update at once.
        /// </summary>
        private static DateTime nextUpdate = DateTime.MinValue;
        private static readonly TimeSpan updateInterval = TimeSpan.FromMilliseconds(333);

        /// <summary>
        /// Events indicating changes to key property values
        /// </summary>
        public virtual event CommandEventHandler OnUpdate;
        public virtual event CommandEventHandler OnExecute;
        /// <summary>
        /// Raised by Execute just before OnExecute, with a CancelProcessEventArgs whose Cancel flag
        /// any handler can set to stop execution.
        /// </summary>
        public virtual event EventHandler<CancelProcessEventArgs> OnBeforeExecuting;

        /// <summary>
        /// Set to AffectsNothing by the constructor; this class only stores it.
        /// </summary>
        public AffectsEnum Affects { get; set; }

        /// <summary>
        /// Convenience overload that forwards to the main constructor with no image.
        /// </summary>
        public Command(CommandGroup group, string text, string name, bool allowedToRunAtCurrentProgramCapabilities,
            [CanBeNullAttribute] params Keys[] keys)
            : this(group, text, name, null, allowedToRunAtCurrentProgramCapabilities, keys)
        {
        }

        private bool _canExecute = true;
        private bool _enabled = true;
        /// <summary>
        /// When false, the Enabled and CanExecute getters always return false regardless of what
        /// has been assigned to them.
        /// </summary>
        private readonly bool _allowedToRunAtCurrentProgramCapabilities = true;

        public Command(CommandGroup group, string text, string name, Image image, bool allowedToRunAtCurrentProgramCapabilities,
            [CanBeNullAttribute] params Keys[] keys)
        {
            _allowedToRunAtCurrentProgramCapabilities = allowedToRunAtCurrentProgramCapabilities;
            Name = name;
            _text = text;
            Group = group;
            Image = image;
            // Copies the keys into a new growable list; an explicit null array gives an empty
            // list, so ShortcutKeys is never null.
            ShortcutKeys = new List<Keys>(keys ?? new Keys[0]);

            // Registration makes the command part of every idle update pass until Dispose removes
            // it.
            lock (AllCommands)
                AllCommands.Add(this);

            Affects = AffectsEnum.AffectsNothing;
        }

        /// <summary>
        /// Hooks the shared idle handler once per process; later calls return early, so the handler
        /// is never attached twice.
        /// </summary>
        public static void SubscribeToApplicationIdle()
        {
            if (subscribedToApplicationIdle)
                return;

            subscribedToApplicationIdle = true;

            Application.Idle += Application_Idle; // We want to get Update() called on this idle event.
        }


        /// <summary>
        /// Property-name strings passed to PropertyChanged; CommandBinding switches on these
        /// values, so they must match what the setters raise.
        /// </summary>
        public const string TextProperty = "Text";
        public const string DisplayTextProperty = "DisplayText";
        public const string ToolTipProperty = "ToolTip";
        public const string CheckedProperty = "Checked";
        public const string ImageProperty = "Image";
        public const string CanExecuteProperty = "CanExecute";
        public const string EnabledProperty = "Enabled";

        private string _text;
        private string _toolTip;
        private bool _checked;

        /// <summary>
        /// A single static value shared by all commands, exposed through CurrentCommandAffects.
        /// </summary>
        private static AffectsEnum sCurrentCommandAffects;

        public static AffectsEnum CurrentCommandAffects
        {
            get => sCurrentCommandAffects;
            set => sCurrentCommandAffects = value;
        }


        /// <summary>
        /// Update is called to determine whether a command is available for the current
        /// UI context. If you override this method in the derived class be sure to call base.Update()!
        /// </summary>
        public virtual void Update()
        {
            OnUpdate?.Invoke(this);
        }

        public bool AllowedToRunAtCurrentProgramCapabilities
        {
            get { return _allowedToRunAtCurrentProgramCapabilities; }
        }

        public bool Enabled
        {
            // Reports true only when both the stored flag and the capability flag are true; the
            // setter changes just the stored flag and notifies only on an actual change.
            get => _enabled && _allowedToRunAtCurrentProgramCapabilities;
            set
            {
                if (_enabled == value) 
                    return; 
                _enabled = value; 
                OnPropertyChanged(EnabledProperty);
            }
        }


        public bool CanExecute
        {
            // Same combination as Enabled: with capability false, assigning true still reads back
            // false, but the stored value and the change notification still follow the assignment.
            get { return _canExecute && _allowedToRunAtCurrentProgramCapabilities; }
            set
            {
                if (_canExecute != value)
                {
                    _canExecute = value;
                    OnPropertyChanged(CanExecuteProperty);
                }
                _canExecute = value;
            }
        }

        /// <summary>
        /// Execute will first call the Update method to evaluate if the command should still executed (CanExecute),
        /// then calls OnBeforeExecuting (and checks if cancelled), and finally calls OnExecute to complete the command.
        /// </summary>
        public virtual void Execute()
        {
            // Refreshing first lets OnUpdate handlers re-check the current UI context, so a
            // command that became unavailable since the last idle pass does not run.
            Update();
            if (!CanExecute)
                return;

            // The argument object is only built when someone listens, and a Cancel set by any
            // handler stops the command before OnExecute.
            if (OnBeforeExecuting!=null)
            {
                var args = new CancelProcessEventArgs(this);
                OnBeforeExecuting.RaiseEvent(this,args);

                if (args.Cancel)
                    return;
            }

            OnExecute?.Invoke(this);
        }

        /// <summary>
        /// Primary shortcut is the first key.
        /// </summary>
        public IList<Keys> ShortcutKeys { get; }

        /// <summary>
        /// Reads the first shortcut key, or Keys.None when the list is empty. Setting it adds a key
        /// to an empty list or replaces the first one, and only raises PropertyChanged when
        /// something changed; the notification carries the name "PrimaryShortcutKeys" through
        /// CallerMemberName, which CommandBinding matches with nameof.
        /// </summary>
        public Keys PrimaryShortcutKeys
        {
            set
            {
                if (ShortcutKeys.Count == 0)
                {
                    ShortcutKeys.Add(value);
                    OnPropertyChanged();
                }
                else
                {
                    if (ShortcutKeys[0] != value)
                    {
                        ShortcutKeys[0] = value;
                        OnPropertyChanged();
                    }
                }
            }
            get => ShortcutKeys.Count > 0 ? ShortcutKeys[0] : Keys.None;
        }


        public string Name { get; }

        public Image Image { get; }

        [NotNull]
        public CommandGroup Group { get; }

        public string ToolTip
        {
            get { return _toolTip; }
            set
            {
                if (_toolTip != value)
                {
                    _toolTip = value;
                    OnPropertyChanged(ToolTipProperty);
                }
            }
        }

        public string Text
        {
            get => _text;
            set
            {
                if (_text != value)
                {
                    _text = value;
                    OnPropertyChanged(TextProperty);
                }
                _text = value;
            }
        }

        private string _displayText;

        public string DisplayText
        {
            // Falls back to Text while no display text is set, so assigning null restores the
            // plain Text.
            get => _displayText ?? Text;
            set
            {
                if (_displayText != value)
                {
                    _displayText = value;
                    OnPropertyChanged(DisplayTextProperty);
                }

                _displayText = value;
            }
        }

        /// <summary>
        /// Drops every '&amp;', the WinForms mnemonic marker; for example "&amp;Save" becomes
        /// "Save".
        /// </summary>
        public string DisplayTextWithoutAmpersands => DisplayText.Replace("&", "");

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked != value)
                {
                    _checked = value;
                    OnPropertyChanged(CheckedProperty);
                }

                _checked = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string argPropertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(argPropertyName));
        }

        public override string ToString()
        {
            return Name;
        }


        /// <summary>
        /// Shared Application.Idle handler. It runs a pass only when the throttle time has passed
        /// and updates are not suspended, calls Update on each registered command, logs and
        /// swallows any exception so one failing command does not stop the rest, and then sets the
        /// next allowed time. Because nextUpdate is set after the loop, the 333 ms gap is measured
        /// from the end of a pass: a pass ending at 10.000 s blocks passes until 10.333 s, and the
        /// next one waits for the next Idle event after that.
        /// </summary>
        private static void Application_Idle(object sender, EventArgs e)
        {
            // Update all commands every updateInterval so they can take advantage of the
            // changes to the environment (i.e. change error list selection). Note that because commands
            // get updated on every context menu every time it's opened, there needs to be a 
            // time-based throttling of the Update function to avoid causing noticeable lag.
            if (DateTime.Now < nextUpdate || Interlocked.Read(ref m_updateSuspendCount) > 0)
            {
                return;
            }

            lock (AllCommands)
            {
                foreach (var command in AllCommands)
                {

                    try
                    {
                        command.Update();
                    }
                    catch (Exception ex)  // Don't let one problematic command break the whole Application
                    {
                        // Fallback label for the log message; reading Name is guarded separately
                        // so a failure there still lets the original exception be logged.
                        string name = "[command is null!]";
                        if (command != null)
                        {
                            try
                            {
                                name = command.Name;
                            }
                            catch (Exception ex2)
                            {
                                Log.LogException(Log.TraceLevel.Error, Log.TraceTag.None, ex2, "ERROR : {0} failed.", "Retrieve Command Name");
                                name = "[FAILED]";

                            }
                        }
                        var action = $"Update Command : {name}";
                        Log.LogException(Log.TraceLevel.Error,Log.TraceTag.None,ex,"ERROR : {0} failed.", action);
                    }
                }
            }

            nextUpdate = DateTime.Now + updateInterval;
        }


        /// <summary>
        /// Calls nest: two SupendUpdates calls need two ResumeUpdates calls before idle passes run
        /// again.
        /// </summary>
        public static void SupendUpdates()
        {
            Interlocked.Increment(ref m_updateSuspendCount);
        }

        public static void ResumeUpdates()
        {
            Interlocked.Decrement(ref m_updateSuspendCount);
        }


        /// <summary>
        /// Clears all event subscribers so handlers no longer keep their targets reachable through
        /// this command, and removes it from the registry so idle passes stop updating it.
        /// </summary>
        private void Dispose(bool argDisposing)
        {
            if (argDisposing)
            {
                OnExecute = null;
                OnBeforeExecuting = null;
                OnUpdate = null;
                PropertyChanged = null;

                lock (AllCommands)
                    AllCommands.Remove(this);
            }
        }
    }

    
    /// <summary>
    /// Event data for OnBeforeExecuting; Cancel starts false and the command being executed is
    /// stored read-only.
    /// </summary>
    public class CancelProcessEventArgs : EventArgs
    {
        public CancelProcessEventArgs(Command argCommand)
        {
            Command = argCommand;
            Cancel = false;
        }

        public bool Cancel { get; set; }
        public Command Command { get; }
    }
}
