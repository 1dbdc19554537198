
using Microsoft.Win32.SafeHandles;

using ALLATO.Framework.Behaviours;
using ALLATO.Framework.Collections;
using ALLATO.Framework.DelayedUpdates;
using ALLATO.Framework.Drawing;
using ALLATO.Framework.Extensions;
using ALLATO.Framework.Fabrication;
using ALLATO.Framework.IO;
using ALLATO.Framework.Messaging;
using ALLATO.Framework.NativeInterop;
using ALLATO.Framework.Networking;
using ALLATO.Framework.RectangleManipulations;
using ALLATO.Framework.Routines;
using ALLATO.Framework.Settings;
using ALLATO.Framework.Threading;
using ALLATO.Framework.Timers;
using ALLATO.Framework.Validation;
using ALLATO.Framework.Windows;
using ALLATO.Framework.Windows.IPC.Interfaces;

using GARTARO.ResharperAnnotations;

// --- File: Framework/Interfaces/IActivity.cs ---


namespace ALLATO.Framework
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Media;

    public interface IActivityManager
    {
        public IReadOnlyList<IActivity> Activities { get; }
        /// <summary>
        /// argDelayCreation defaults to a zero TimeSpan, meaning no delay; a nonzero value
        /// postpones creation by that span.
        /// </summary>
        IActivity CreateNewActivity(string argType, string[] argDisplayNames, long argTotalSteps, object argActivityBitmap, bool argCanCancel, bool argDocumentDependent = true, TimeSpan argDelayCreation = new TimeSpan(), bool argAutoShow = true, bool argStart = true, bool argNotCancelledOnShutdown = false);
        /// <summary>
        /// Unlike CreateNewActivity, this overload takes no document-dependent, start or shutdown
        /// flags, so the implementation's defaults apply to those.
        /// </summary>
        IActivity CreateActivityWithCustomId(string argCustomId, string argType, string[] argDisplayNames, long argTotalSteps, object argActivityBitmap, bool argCanCancel, TimeSpan argDelayCreation = new TimeSpan(), bool argAutoShow = true);
        void CancelAllActivities();

    }

// --- File: Framework/Interfaces/IClamper.cs ---

    public interface IClamper<T>
    {
        T Minimum { get; }
        T Maximum { get; }
        T Clamp(T argValue);
    }


// --- File: Framework/Interfaces/IColorProfilePath.cs ---

    public interface IColorProfilePath
    {
        string? ColorProfilePath { get; }
    }

// --- File: Framework/Interfaces/IDisposableEx.cs ---

    public interface IDisposableEx : IDisposable
    {
        bool IsDisposing { get; }
        bool IsDisposed { get; }
        event EventHandler? Disposed;
    }

// --- File: Framework/Interfaces/IFileSystemPathProvider.cs ---

    public interface IFileSystemPathProvider
    {
        public string getPath(string argBrowseDialogDescription);
        public (bool success, string? filename) getFilenameFromUser(string argPath, string argBrowseDialogTitle,
            string argFileExtension, Func<string, bool> argOutsideOfLibrary,
            string defaultFilename);
        public string[] getFolderPathsFromUser(string argPath, string argOpen, string argCancel, string argTitle);

    }

// --- File: Framework/Interfaces/IIdentifiable.cs ---

    public interface IIdentifiable
    {
        Guid Id { get; }
    }

// --- File: Framework/Interfaces/ILog.cs ---

    public interface ILog
    {
        void DebugLine(bool argAssert, Log.TraceLevel argCategory, Log.TraceTag argTag, string argText);
        void LogLine(Log.TraceLevel argCategory, Log.TraceTag argTag, string argText);
        void LogLineApplication(string argText);
        void LogLineAndDebugFail(string argText);
        void LogException(Log.TraceLevel argTraceLevel, Log.TraceTag argTraceTag, Exception argEx, string argLogMessage);
        void LogException(Log.TraceLevel argTraceLevel, Log.TraceTag argTraceTag, Exception argEx, string argUserAnalyticsContextMessage, bool argIsCrash, string argLogMessage);

        void LogLineAndDebugFail(Log.TraceLevel argCategory, Log.TraceTag argTag, string argText);
        void LogExceptionAndDebugFailApplication(Exception argException, string argTextBeforeException = "Unexpected error. ");
    }

// --- File: Framework/Interfaces/ResizeMode.cs ---

    public enum ResizeMode
    {
        /// <summary>
        /// Order differs from AnchorPointCornerManipulation, which lists TopRight before
        /// BottomLeft; map these by name, not by numeric value.
        /// </summary>
        TopLeft, BottomLeft, TopRight, BottomRight
    }
}

// --- File: Framework/Interfaces/Behaviours/ISleepable.cs ---


namespace ALLATO.Framework.Behaviours
{
    public interface ISleepable
    {
        bool IsSleeping { get; }
        /// <summary>
        /// argBit defaults to 0; the name suggests sleep state is tracked per bit, so separate
        /// callers should use separate bits.
        /// </summary>
        void SetSleeping(bool argSleep, int argBit = 0);
    }
}

// --- File: Framework/Interfaces/Collections/IIndexAwareItem.cs ---


namespace ALLATO.Framework.Collections
{
    public interface IIndexAwareItem<T>
    {
        int Index { get; set; }
        T Item { get; set; }
    }
}

// --- File: Framework/Interfaces/Collections/INotifyCollectionChangedExt.cs ---


namespace ALLATO.Framework.Collections
{
    using System.Collections.Specialized;

    public interface INotifyCollectionChangedExt : INotifyCollectionChanged
    {
        /// <summary>
        /// Redeclared with new, so handlers added through this interface and through
        /// INotifyCollectionChanged may reach different events depending on the implementation.
        /// </summary>
        public new event NotifyCollectionChangedEventHandler? CollectionChanged;
    }

    /// <summary>
    /// Extra action beyond the standard NotifyCollectionChangedAction, used to signal a reorder
    /// without adds or removes.
    /// </summary>
    public enum NotifyCollectionChangedExtAction
    {
        Sort
    }
}

// --- File: Framework/Interfaces/DelayedUpdates/IUpdateScheduler.cs ---


namespace ALLATO.Framework.DelayedUpdates
{
    using System;

    public interface IUpdateScheduler : IDisposable
    {
        void ScheduleUpdate();
        void Register(IUpdatee argUpdatee);
        void Unregister(IUpdatee argUpdatee);
    }

// --- File: Framework/Interfaces/DelayedUpdates/IUpdatee.cs ---

    public interface IUpdatee
    {
        void Update();
    }
}

// --- File: Framework/Interfaces/Drawing/DPIs.cs ---


namespace ALLATO.Framework.Drawing
{
    using System.Windows.Media.Imaging;

    public static class DPIs
    {
        /// <summary>
        /// Point-based unit; converting 96-dpi pixels to points multiplies by 72/96 = 0.75.
        /// </summary>
        public const uint ppi72 = 72;
        /// <summary>
        /// Dividing a DPI by ppi96 gives the layout scale; 144 / 96 = 1.5 for 150%.
        /// </summary>
        public const uint ppi96 = 96; // 96 dpi is the "default" DPI. (at 100% layout scaling)
    }

// --- File: Framework/Interfaces/Drawing/IBitmapLoader.cs ---

    public interface IBitmapLoader
    {
        BitmapSource LoadImageAndConvertToColorSpace(string argPath);
    }
}

// --- File: Framework/Interfaces/Extensions/AnchorPointCornerManipulation.cs ---


namespace ALLATO.Framework.Extensions
{
    public enum AnchorPointCornerManipulation
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        Center,
        NW = TopLeft, NE = TopRight, SW = BottomLeft, SE = BottomRight,
    }

// --- File: Framework/Interfaces/Extensions/AnchorPointEdgeManipulation.cs ---

    public enum AnchorPointEdgeManipulation
    {
        Left, Right, Top, Bottom, Center,
        W = Left, E = Right, N = Top, S = Bottom,
    }

// --- File: Framework/Interfaces/Extensions/Corner.cs ---

    public enum Corner
    {
        /// <summary>
        /// None comes first so that default(Corner) means no corner is hit.
        /// </summary>
        None, Ne, Se, Sw, Nw
    }

// --- File: Framework/Interfaces/Extensions/Edge.cs ---

    public enum Edge
    {
        /// <summary>
        /// None comes first so that default(Edge) means no edge is hit.
        /// </summary>
        None, N, E, S, W
    }
}

// --- File: Framework/Interfaces/Fabrication/IFactory.cs ---


namespace ALLATO.Framework.Fabrication
{
    public interface IFactory<TItem>
    {
        TItem Create();
    }
}



namespace ALLATO.Framework.Fabrication
{
    public interface IFactory<TItem, TItemCtorArgs>
    {
        TItem Create(TItemCtorArgs argConstructorArgs);
    }
}

// --- File: Framework/Interfaces/IO/IDirectoryServices.cs ---


namespace ALLATO.Framework.IO
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;

    public interface IDirectoryServices
    {
        string[] GetFiles(string argPath, string argSearchPattern = "*", SearchOption argSearchOptions = SearchOption.TopDirectoryOnly);
        IEnumerable<string> EnumerateFiles(string argPath, string argSearchPattern = "*", SearchOption argSearchOptions = SearchOption.TopDirectoryOnly);
        string[] GetDirectories(string argPath, string argSearchPattern = "*", SearchOption argSearchOptions = SearchOption.TopDirectoryOnly);
        IEnumerable<string> EnumerateDirectories(string argPath, string argSearchPattern = "*", SearchOption argSearchOptions = SearchOption.TopDirectoryOnly);
        DirectoryInfo CreateDirectory(string argPath);
        /// <summary>
        /// NotNullWhen(true) lets callers treat argPath as non-null after a true result.
        /// </summary>
        bool Exists([NotNullWhen(true)] string? argPath);
    }

// --- File: Framework/Interfaces/IO/FileConstants.cs ---

    public static class FileConstants
    {
        /// <summary>
        /// MaxPath here is 255, shorter than the Windows MAX_PATH of 260, so paths checked against
        /// it are rejected a few characters early.
        /// </summary>
        public const int MaxPath = 255;
        /// <summary>
        /// Suffix for files written beside their target before replacing it; keep it stable so
        /// leftover files stay recognisable.
        /// </summary>
        public const string TemporaryFileExtensionNew = ".new";
    }

// --- File: Framework/Interfaces/IO/IFileServices.cs ---

    public interface IFileServices
    {
        void Copy(string argSourceFileName, string argDestFileName);
        void Move(string argSourceFileName, string argDestFileName);
        void Delete(string argPath);
        bool Exists(string argPath);
        void WriteAllLines(string argPath, IEnumerable<string> argContents);
    }

// --- File: Framework/Interfaces/IO/IFileUtilities.cs ---

    public interface IFileUtilities
    {
        IFileServices FileServices { get; }
        IDirectoryServices DirectoryServices { get; }
        /// <summary>
        /// Tries at most argMaxIterations candidate names, 100 by default; what happens when all
        /// are taken depends on the implementation.
        /// </summary>
        public string GetUniqueFilename(string argIntendedFilePath, int argMaxIterations = 100);
    }

// --- File: Framework/Interfaces/IO/ITemporaryFileManager.cs ---

    public interface ITemporaryFileManager
    {
        string GetTempFile();
        string GetTempSubDirectory();
        void TryToDeleteAllTempFiles();
    }

// --- File: Framework/Interfaces/IO/IZipServices.cs ---

    /// <summary>Creates .zip from file paths, and extracts from existing .zip files.</summary>
    public interface IZipServices
    {
        void CreateFromDirectory(string argSourceDirectoryPath, string argDestinationArchiveFilePath);
        void ExtractToDirectory(string sourceArchiveFileName, string destinationDirectoryName);
    }
}

// --- File: Framework/Interfaces/Input/IKeyboardWrapper.cs ---


namespace ALLATO.Framework.Input
{
    using System.Windows.Forms;

    public interface IKeyboardWrapper
    {
        bool IsKeyDown(Keys argKeys);
        Keys Modifiers { get; }
    }
}

// --- File: Framework/Interfaces/Messaging/IHandleKeyedMessage.cs ---


namespace ALLATO.Framework.Messaging
{
    using System.Collections.Generic;

    /// <summary>
    /// Subscribers receive only messages whose key is in KeyFilter.
    /// </summary>
    public interface IHandleKeyedMessage<T, TKey>
        : IHandleMessage<T>
    {
        IEnumerable<TKey> KeyFilter { get; }
    }

// --- File: Framework/Interfaces/Messaging/IHandleMessage.cs ---

    public interface IHandleMessage<T> : IIdentifiable
    {
        void Handle(T argMessage);
    }

// --- File: Framework/Interfaces/Messaging/IKeyedMessage.cs ---

    public interface IKeyedMessage
    {
        object? Key { get; }
    }

// --- File: Framework/Interfaces/Messaging/IMessageBroadcaster.cs ---

    public interface IMessageBroadcaster
    {
        IMessageBus GlobalBus { get; }
        void Broadcast<T>(T argMessage);
        void Broadcast<T, TKey>(T argMessage, TKey argKey);
    }

// --- File: Framework/Interfaces/Messaging/IMessagePostService.cs ---

    public interface IMessagePostService
    {
        void Post<T>(T argMessage);
        void Post<T, TKey>(T argMessage, TKey argKey);
        void ClearAll();
    }

// --- File: Framework/Interfaces/Messaging/IMessageSubscribeService.cs ---

    public interface IMessageSubscribeService
    {
        void Subscribe<T>(IHandleMessage<T> argSubscriber);
        void Subscribe<T, TKey>(IHandleKeyedMessage<T, TKey> argSubscriber);
        /// <summary>
        /// Alternative to IHandleKeyedMessage that passes the key filter here; unsubscribe with the
        /// same keys through the matching Unsubscribe overload.
        /// </summary>
        void Subscribe<T, TKey>(IHandleMessage<T> argSubscriber, params TKey[] argKeyFilter);
        void Unsubscribe<T>(IHandleMessage<T> argSubscriber);
        void Unsubscribe<T, TKey>(IHandleKeyedMessage<T, TKey> argSubscriber);
        void Unsubscribe<T, TKey>(IHandleMessage<T> argSubscriber, params TKey[] argKeyFilter);
        /// <summary>
        /// Counts subscribers for the message type only; keyed subscribers are counted through the
        /// overload that takes a key.
        /// </summary>
        int SubscribersFor<T>();
        int SubscribersFor<T, TKey>(TKey argKey);
    }
}

// --- File: Framework/Interfaces/NativeInterop/ActiveWindowInterop.cs ---


namespace ALLATO.Framework.NativeInterop
{
    using System.Runtime.InteropServices;

    public static partial class ActiveWindowInterop
    {
        /// <summary>
        /// ExactSpelling stops the marshaller from looking for A/W suffixed variants;
        /// GetActiveWindow has none.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true)]
        public static extern nint GetActiveWindow();
    }

// --- File: Framework/Interfaces/NativeInterop/IRegistry.cs ---

    public enum RegistryRoot
    {
        ClassesRoot, CurrentUser, LocalMachine
    }

    public enum RegistryEntryType
    {
        String, DWord
    }

    // Wraps windows registry access in a simpler to use interface. Use Dependency injection to acces this service.
    public interface IRegistry
    {
        public bool ContainsKey(RegistryRoot argRoot, [NotNull] string argRegistryPath, [NotNull] string argRegistryKey);
        /// <summary>
        /// On false argRegistryValue is default and must not be used.
        /// </summary>
        public bool TryGetValue<TValue>(RegistryRoot argRoot, [NotNull] string argRegistryPath, [NotNull] string argRegistryKey, [CanBeNull] out TValue argRegistryValue);
        /// <summary>
        /// Despite the name, argEntryType picks between String and DWord storage, so the value must
        /// convert to that type.
        /// </summary>
        public bool TrySetValueString<TValue>(RegistryRoot argRoot, [NotNull] string argRegistryPath, [NotNull] string argRegistryKey, [NotNull] TValue argRegistryValue, RegistryEntryType argEntryType);
        public bool TryDeleteValue(RegistryRoot argRoot, [NotNull] string argRegistryPath, [NotNull] string argRegistryKey);
    }
}

// --- File: Framework/Interfaces/Networking/INetworkConnectionStateObserver.cs ---


namespace ALLATO.Framework.Networking
{
    using System;
    using System.Net.NetworkInformation;
    using System.Threading.Tasks;

    public enum NetworkConnectionState
    {
        Online, Offline
    }

    public interface INetworkConnectionStateObserver
    {
        NetworkConnectionState ConnectionState { get; }
        event Action<NetworkConnectionState> ConnectionStateChanged;
    }

// --- File: Framework/Interfaces/Networking/IPingService.cs ---

    public static class PingAddresses
    {
        /// <summary>
        /// Public DNS address; an IP needs no name lookup, so DNS failure alone cannot make the
        /// ping fail.
        /// </summary>
        public const string ADDRESS_GOOGLE = "8.8.8.8";
        /// <summary>
        /// Host name, so a ping to it also depends on DNS resolution.
        /// </summary>
        public const string ADDRESS_BAIDU = "www.baidu.com";
    }

    public interface IPingService
    {
        /// <summary>
        /// Default timeout is 3000 ms, so a blocking Send can stall the caller up to three seconds;
        /// use SendAsync on UI threads.
        /// </summary>
        bool Send(string argAddress = PingAddresses.ADDRESS_GOOGLE, int argTimeoutInMilliseconds = 3000);
        Task<bool> SendAsync(string argAddress = PingAddresses.ADDRESS_GOOGLE, int argTimeoutInMilliseconds = 3000);
    }
}

// --- File: Framework/Interfaces/RectangleManipulations/IRectangleManipulator.cs ---


namespace ALLATO.Framework.RectangleManipulations
{
    using Point = System.Windows.Point;
    using Rect = System.Windows.Rect;

    public interface IRectangleManipulator
    {
        Rect Manipulate(Point argMousePoint, Rect argAllowedArea);
    }
}

// --- File: Framework/Interfaces/RectangleManipulations/ManipulationMode.cs ---


namespace ALLATO.Framework.RectangleManipulations
{
    public enum ManipulationMode
    {
        /// <summary>
        /// None is the default value, meaning no drag in progress.
        /// </summary>
        None,

        Move,
        ResizeNe,
        ResizeSe,
        ResizeSw,
        ResizeNw,
    }
}

// --- File: Framework/Interfaces/Routines/ISuspendable.cs ---


namespace ALLATO.Framework.Routines
{
    public interface ISuspendable
    {
        bool IsSuspended { get; }
        void Resume();
        void Suspend();
    }
}

// --- File: Framework/Interfaces/Settings/ISettingsProvider.cs ---


namespace ALLATO.Framework.Settings
{
    using System.ComponentModel;

    public interface ISettingsProvider<T> : INotifyPropertyChanged
    {
        T Value { set; get; }
    }
}

// --- File: Framework/Interfaces/Threading/IBasicDispatcher.cs ---


namespace ALLATO.Framework.Threading
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using ALLATO.Framework.Drawing;

    public interface IBasicDispatcher
    {
        bool CheckAccess();
        void InvokeAsync(Action argAction);
    }

// --- File: Framework/Interfaces/Threading/INetworkAwareTaskQueue.cs ---

    public interface INetworkAwareTaskQueue : IDisposable
    {
        void AddAction(Func<Task> argAction);
    }

// --- File: Framework/Interfaces/Threading/INetworkAwareTaskQueueFactory.cs ---

    public interface INetworkAwareTaskQueueFactory
    {
        /// <summary>
        /// argTimespan is passed to the queue; its meaning, for example a retry interval, is set by
        /// the implementation.
        /// </summary>
        INetworkAwareTaskQueue CreateQueue(string argName, TimeSpan argTimespan);
    }

// --- File: Framework/Interfaces/Threading/IOperationQueueBase.cs ---

    public interface IOperationQueueBase<T> : IDisposable
    {
        CancellationToken CancellationToken { get; }
        /// <summary>
        /// NotNull marks null actions as invalid for every queue.
        /// </summary>
        void AddAction([NotNull]T argAction);
    }

// --- File: Framework/Interfaces/Threading/IReadWriteLockable.cs ---

    public enum LockType
    {
        ReadLock,
        UpgradableReadLock,
        WriteLock,
        Read = ReadLock, Write = WriteLock,
        E_READ = ReadLock, E_WRITE = WriteLock,
    }

    public interface IReadWriteLockable
    {
        bool HasWriteLock { get; }
        bool HasReadLock { get; }
        bool HasUpgradableLock { get; }
        /// <summary>
        /// False while other readers hold locks, since upgrading would suspend them; check this
        /// before UpgradeToWriteLock to avoid an unsafe upgrade.
        /// </summary>
        bool IsSafelyUpgradable { get; }
        /// <summary>
        /// The lock actually granted is returned in argLockTypeGiven, which may differ from a plain
        /// read lock, so release by the type given, not the type asked for.
        /// </summary>
        void EnterReadLock(out LockType argLockTypeGiven);
        void EnterWriteLock();
        /// <summary>
        /// As with reads, the granted type comes back in argLockTypeGiven and decides which Release
        /// call pairs with this entry.
        /// </summary>
        void EnterUpgradableLock(out LockType argLockTypeGiven);

        void ReleaseReadLock();
        void ReleaseWriteLock();
        void ReleaseUpgradableLock();

        /// <summary>
        /// msTimeout is in milliseconds; a false return means no lock is held and nothing must be
        /// released.
        /// </summary>
        bool TryEnterReadLock(int msTimeout, out LockType argLockTypeGiven);
        bool TryEnterWriteLock(int msTimeout);
        bool TryEnterUpgadableLock(int msTimeout, out LockType argLockTypeGiven);

        /// <summary>
        /// wasUpgradeSafe reports whether other readers were suspended during the upgrade; by the
        /// LockingOptions comment an unsafe upgrade throws unless DontFailIfUpgaredWasNotSafe is
        /// set.
        /// </summary>
        void UpgradeToWriteLock(out bool wasUpgradeSafe);
        /// <summary>
        /// On false no write lock is held and the caller still owns its upgradable lock.
        /// </summary>
        bool TryUpgradeToWriteLock(int msTimeout, out bool wasUpgradeSafe);
        /// <summary>
        /// Only valid while a write lock is held, typically one obtained by upgrading.
        /// </summary>
        void DowngradeFromWriteLock();
    }

    /// <summary>
    /// Flags enum, so values must stay distinct powers of two; Default aliases
    /// PreventRecursiveLocking, so clearing that bit also drops Default.
    /// </summary>
    [Flags]
    public enum LockingOptions
    {
        /// <summary>
        /// Default is the value 2, not 0, so a zero LockingOptions means no options at all rather
        /// than the default set.
        /// </summary>
        Default = PreventRecursiveLocking,

        AllowRecursiveLocking = 1 << 0,

        PreventRecursiveLocking = 1 << 1,

        /// <summary>If the upgrade was not safe (meaning other readers had a lock and were suspended while that upgrade happened) the default behaviour is to throw an exception.
        /// But this can be prevented if you turn on this flag.</summary>
        DontFailIfUpgaredWasNotSafe = 1 << 2,

        /// <summary>The locks in use cannot be abandoned, so this changes nothing.</summary>
        SuppressAbandonedException = 1 << 3,

        /// <summary>The older API's name for default locking, as the document's location cache
        /// passes it.</summary>
        E_FIRE_INVALID_VALUE_EXCEPTION_ON_NON_LOCKED_DISPOSE = PreventRecursiveLocking | 1 << 4,
    }

// --- File: Framework/Interfaces/Threading/IReadWriteSynchronizationObject.cs ---

    public interface IReadWriteSynchronizationObject
    {
        IDisposable GetReadLock();
        [NotNull] object WriteLock { get; }
    }

// --- File: Framework/Interfaces/Threading/ISimpleDisposableLockable.cs ---

    public interface ISimpleDisposableLockable
    {
        SimpleDisposableLock Lock();
    }

// --- File: Framework/Interfaces/Threading/ISuspendableTaskQueue.cs ---

    public interface ISuspendableTaskQueue : IOperationQueueBase<Func<Task>>
    {
        void Resume();
        void Suspend();
    }

// --- File: Framework/Interfaces/Threading/IThreadDispatcher.cs ---

    // Designed to work with dependency injection containers.
    public interface IThreadDispatcher
    {
        void ExecuteOnMainThread(Action argAction);
        void ExecuteOnBackgroundThread(Action argAction);
        void ExecuteOnBackgroundThread(Action argAction, CancellationToken argCancellationToken);
    }
}

// --- File: Framework/Interfaces/Timers/ITimer.cs ---


namespace ALLATO.Framework.Timers
{
    using System.Timers;

    // Primarily useful for unit tests
    // Wraps timers.Timer into a mockable/auto-mockable service 
    public interface ITimer
    {
        event ElapsedEventHandler? Elapsed;

        /// <summary>
        /// With AutoReset false Elapsed fires once and the timer then stops.
        /// </summary>
        bool AutoReset { get; set; }
        bool Enabled { get; set; }
        /// <summary>
        /// Interval is in milliseconds, as in System.Timers.Timer.
        /// </summary>
        double Interval { get; set; }
        void BeginInit();
        void EndInit();
        void Start();
        void Stop();
        void Close();
    }
}

// --- File: Framework/Interfaces/Validation/IValidator.cs ---


namespace ALLATO.Framework.Validation
{
    public interface IValidator<T>
    {
        bool IsValid([CanBeNull] T argValue);
    }
}

// --- File: Framework/Interfaces/Windows/IDynamicMonitorInfo.cs ---


namespace ALLATO.Framework.Windows
{
    using System;
    using System.ComponentModel;

    using SysInfo;

    using Screen = System.Windows.Forms.Screen;

    public interface IDynamicMonitorInfo : IColorProfilePath, INotifyPropertyChanged, IDisposable
    {
        Screen Screen { get; }
        string? MonitorProfilePath { get; }
        /// <summary>
        /// Relative to 96 dpi, so 1.25 means 120 dpi layout scaling.
        /// </summary>
        double LayoutDpiScalingFactorForMonitor { get; }
        /// <summary>
        /// Raw value before normalising, not divided by 96.
        /// </summary>
        float ScreenDpiRaw { get; }
    }
}

// --- File: Framework/Interfaces/Windows/IPC/Interfaces/IInterProcessCommunicationMessage.cs ---


namespace ALLATO.Framework.Windows.IPC.Interfaces
{
    using System;
    using System.Windows.Interop;

    public interface IInterProcessCommunicationMessage
    {
        /// <summary>
        /// Receivers use the channel to tell which handler a payload belongs to.
        /// </summary>
        string IpcChannel { get; set; }
        object DataFromOtherProcess { get; set; }
        DateTime SentDate { get; set; }
    }

// --- File: Framework/Interfaces/Windows/IPC/Interfaces/IReceiveInterProcessCommunicationWithWindowHandles.cs ---

    //  higher level interprocess communication
    public interface IReceiveInterProcessCommunicationWithWindowHandles : IDisposable
    {
        public event EventHandler<IpcDataReceivedEventArgs>? DataReceivedEvent;
    }

// --- File: Framework/Interfaces/Windows/IPC/Interfaces/IReceiveMessages.cs ---

    // This allows us to listen events related to interprocess communication (IPC)
    internal interface IReceiveMessagesAcrossProcesses : IDisposable
    {
        event EventHandler<IpcDataReceivedEventArgs>? OnDataReceived;
        event EventHandler? OnWindowDestroyed;
    }

// --- File: Framework/Interfaces/Windows/IPC/Interfaces/ISendInterProcessCommunicationWithWindowHandles.cs ---

    // Lets you send a message from one process to another
    public interface ISendInterProcessCommunicationWithWindowHandles
    {
        /// <summary>
        /// Takes no destination handle; the higher-level sender finds target windows itself, unlike
        /// ISendMessagesAcrossProcesses.
        /// </summary>
        void Send(nint argSrcWindowHandle, string argChannelName, object argData);
    }

// --- File: Framework/Interfaces/Windows/IPC/Interfaces/ISendMessages.cs ---

    // This allows us to send messages between processes
    internal interface ISendMessagesAcrossProcesses
    {
        void Send(nint argSrcWindowHandle, nint argDstWindowHandle, IInterProcessCommunicationMessage argDataToSend);
    }

// --- File: Framework/Interfaces/Windows/IPC/Interfaces/IWindowTagger.cs ---

    public interface IWindowTagger
    {
        /// <summary>
        /// Tags are attached to a native window handle, so they stay only as long as that window
        /// exists.
        /// </summary>
        void AddTag(nint argHWnd, string argTag);
        void RemoveTag(nint argHWnd, string argTag);
        bool IsTagPresent(nint argHWnd, string argTag);
    }
}

// --- File: Framework/Interfaces/ResharperAnnotations/AssertionConditionType.cs ---



namespace GARTARO.ResharperAnnotations
{
    /// <summary>
    /// Indicates the condition parameter of the assertion method.
    /// The method itself should be marked by <see cref="T:GARTARO.ResharperAnnotations.AssertionMethodAttribute"/> attribute.
    /// The mandatory argument of the attribute is the assertion type.
    /// </summary>
    public enum AssertionConditionType
    {
        /// <summary>
        /// Indicates that the marked parameter should be evaluated to true.
        /// </summary>
        IS_TRUE,
        /// <summary>
        /// Indicates that the marked parameter should be evaluated to false.
        /// </summary>
        IS_FALSE,
        /// <summary>
        /// Indicates that the marked parameter should be evaluated to null value.
        /// </summary>
        IS_NULL,
        /// <summary>
        /// Indicates that the marked parameter should be evaluated to not null value.
        /// </summary>
        IS_NOT_NULL,
    }
}

// --- File: Framework/Interfaces/ResharperAnnotations/CollectionAccessType.cs ---



namespace GARTARO.ResharperAnnotations
{
    /// <summary>
    /// Specifies types of a collection item modification.
    /// </summary>
    [System.Flags]
    public enum CollectionAccessType
    {
        /// <summary>Method does not use or modify content of the collection.</summary>
        None = 0,
        /// <summary>Method only reads content of the collection but does not modify it.</summary>
        Read = 1,
        /// <summary>Method can change content of the collection but does not add new elements.</summary>
        ModifyExistingContent = 2,
        /// <summary>Method can add new elements to the collection.</summary>
        UpdatedContent = 6,
    }
}

// --- File: Framework/Interfaces/ResharperAnnotations/ImplicitUseKindFlags.cs ---



namespace GARTARO.ResharperAnnotations
{
    /// <summary>
    /// Specifies how a member is implicitly used.
    /// Used together with <see cref="T:GARTARO.ResharperAnnotations.ImplicitUseTargetFlags"/>.
    /// </summary>
    [System.Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>Member is implicitly used if accessed, assigned or instantiated with a fixed constructor signature.</summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature, // 0x00000007
        /// <summary>Member is used when it is accessed.</summary>
        Access = 1, // 0x00000001
        /// <summary>Member is used when it is assigned.</summary>
        Assign = 2, // 0x00000002
        /// <summary>
        /// Denotes a type which is instantiated through a constructor with a fixed signature.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4, // 0x00000004
        /// <summary>
        /// Denotes a type which is instantiated through any constructor signature.
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8, // 0x00000008
    }
}

// --- File: Framework/Interfaces/ResharperAnnotations/ImplicitUseTargetFlags.cs ---



namespace GARTARO.ResharperAnnotations
{
    [System.Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>Targets the type itself.</summary>
        Default = Itself, // 0x00000001
        /// <summary>Targets the type itself, but not its members.</summary>
        Itself = 1, // 0x00000001
        /// <summary>
        /// Targets members of the type (constructors, fields, properties, methods) exclusively, does NOT automatically
        /// target the type.
        /// </summary>
        Members = 2, // 0x00000002
        /// <summary>
        /// Targets the type as well as its members.
        /// </summary>
        WithMembers = Members | Itself, // 0x00000003
    }
}
