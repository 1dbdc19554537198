/*
 * Models the desktop root node and the special Computer, Network, network-host and Libraries nodes
 * created beneath it. The desktop watches itself and registers a direct disk-event subscription on
 * its own shell item. An update-directory event from that subscription starts a recursive contents
 * refresh from the root. Paths are routed downward in two steps: GetPotentialParentFor maps a
 * file-system path to the parsing name of the Computer or Network node, and each
 * CreateDirectoryCore override picks the node subclass from the parsing name of the shell
 * directory it is given. The special nodes refuse to create files: they log the request and return
 * null.
 */
using System;
using System.Threading;

using ALLATO.FileSystem.ShellWrappers;
using static ALLATO.FileSystem.Core.CoreFileSystemDirectory;

namespace ALLATO.FileSystem.Core
{
	/// <summary>
	/// Represent the desktop of the operation system.
	/// </summary>
	internal sealed class CoreFileSystemSpecialDirectoryDesktop : CoreFileSystemDirectory
	{
		/// <summary>
		/// Token from the direct-notification registration, or null when none is held;
		/// UnregisterAdditionalNotifications hands it back and clears it.
		/// </summary>
		object m_directNotificationsRegistrationId;

		#region Desktop-specific overrides

		public CoreFileSystemSpecialDirectoryDesktop(CoreFileSystem argCoreFileSystem,
			ShellDirectory argShellDirectory) : base(argShellDirectory, argCoreFileSystem, true, false)
		{
			// Loads attributes but not names during construction, with no cancellation and no
			// request time.
			RefreshItemCore(false, true, CancellationToken.None, null, true);
		}

		public override bool IsRoot => true;

		/// <summary>
		/// The item base class asks the parent directory to watch, but the root is built without
		/// one, so the first ItemChanged subscriber makes the desktop watch itself and the last
		/// unsubscribe releases that watch.
		/// </summary>
		protected override void ObservationRegister()
		{
			WatchRequest();
		}

		protected override void ObservationUnregister()
		{
			WatchRelease();
		}

		protected override void RegisterForAdditionalNotifications()
		{
			base.RegisterForAdditionalNotifications();

			if (!IsValid)
			{
				return;
			}

			// A token still held here is released first so the field never overwrites a live
			// registration.
			if (m_directNotificationsRegistrationId != null)
			{
				FileSystemLog.LogLineAndDebugFail("WARNING: Attempt to register for desktop direct notification while still having previous token held");
				UnregisterAdditionalNotifications();
			}

			// Direct-only registration for disk events on the desktop's own shell item; callbacks
			// arrive in DirectNotificationReceived.
			m_directNotificationsRegistrationId =
				FileSystem.InternalUseonlyRegisterForDirectoryNotificatons(
					ShellItemNoLock, SHCNE.SHCNE_DISKEVENTS, ShellNotificationsManager.RecursiveMode.DirectOnly,
					DirectNotificationReceived);

			// On failure the field stays null, so UnregisterAdditionalNotifications skips the
			// unregister call.
			if (m_directNotificationsRegistrationId == null)
			{
				FileSystemLog.LogLineAndDebugFail("ERROR: Failed to register item watcher for root node");
			}
		}

		private void DirectNotificationReceived(SHCNE argNotificationType, ShellItemUnknown argItem1, ShellItemUnknown argItem2, char[] argFreeSpaceChangedDriveLetters, DateTime argTimeReceived)
		{
			// Only notifications about the desktop path itself are acted on; a null first item or
			// any other path is logged and dropped.
			if (argItem1 is null || !FileSystemUtilities.ArePathsEqual(argItem1.FileSystemPath, FileSystemPath))
			{
				FileSystemLog.LogLineAndDebugFail("ERROR : Expected direct notification in root node.");
				return;
			}

			switch (argNotificationType)
			{
				// The refresh starts at this node with auto mode, and the time the notification
				// arrived is passed as the request time.
				case SHCNE.SHCNE_UPDATEDIR:
					// Items got updated on the disk,
					// We need to update all content of the desktop, to all sub-roots.
					FileSystem.BeginDirectoryContentsRefreshInternal(this, true, true, CancellationToken.None, IntPtr.Zero, new EnumerateOperationTag(ContentsRefreshMode.Auto), argTimeReceived);
					break;

				case SHCNE.SHCNE_UPDATEITEM:
					// Cannot update anything in desktop, the changes must 
					// come from subroot-level participant.
					break;

				default:
					FileSystemLog.LogLineAndDebugFail(
						$"WARNING : Unexpected notification in root node : {argNotificationType}");
					break;
			}
		}

		protected override void UnregisterAdditionalNotifications()
		{
			base.UnregisterAdditionalNotifications();
			if (m_directNotificationsRegistrationId is null)
			{
				return;
			}
			FileSystem.InternalUseOnlyUnregisterDirectoryNotifications(m_directNotificationsRegistrationId);
			m_directNotificationsRegistrationId = null;
		}

		/// <summary>
		/// Replaces the base handling: the change is wrapped in a DesktopNotificationTask and
		/// dispatched through the file system.
		/// </summary>
		protected override void NotifyChanged(StateChangedEventArgs argS)
		{
			FileSystem.InternalUseOnlyDispatchNotification(new DesktopNotificationTask(this, argS));
		}

		/// <summary>
		/// Notification checks use a plain path-prefix test against the desktop path. Otherwise
		/// only non-immediate descendants that map to the Computer or Network node match, so
		/// "C:\Temp" gives true when argImmediate is false and false when it is true.
		/// </summary>
		protected override bool IsParentTo(string argAbsoluteFileSystemPath, bool argImmediate, bool argNotificationsCheck)
		{
			if (argNotificationsCheck)
			{
				return Utilities.IsParentTo(FileSystemPath, argAbsoluteFileSystemPath, argImmediate);
			}
			return !argImmediate && GetPotentialParentFor(argAbsoluteFileSystemPath) != null;
		}

		protected override string GetPotentialParentParsingName(string argTargetFileSystemPath)
		{
			return GetPotentialParentFor(argTargetFileSystemPath);
		}

		/// <summary>
		/// Example: "\\host\share" fails the Computer test because index 1 is a separator rather
		/// than a colon, then passes the Network test and yields the Network parsing name; a
		/// relative path such as "docs" yields null.
		/// </summary>
		static string GetPotentialParentFor(string argFileSystemPath)
		{
			if (CoreFileSystemSpecialDirectoryComputer.IsRootFor(argFileSystemPath))
			{
				return CoreFileSystemSpecialDirectoryComputer.PARSING_NAME_TO_CREATE_NODE;
			}
			else if (CoreFileSystemSpecialDirectoryNetwork.IsRootFor(argFileSystemPath))
			{
				return CoreFileSystemSpecialDirectoryNetwork.PARSING_NAME_TO_CREATE_NODE;
			}

			return null;
		}

		/// <summary>
		/// A virtual factory method to create "special" items of which node to create returns
		/// <c>false</c> from <see cref="IsParentTo"/>.
		/// </summary>
		/// <param name="argDirectory">The shell directory in the context of this item.</param>
		/// <returns>A specific instance of the node, or default instance.</returns>
		protected override CoreFileSystemDirectory CreateDirectoryCore(ShellDirectory argDirectory)
		{
			if (argDirectory is not null)
			{
				if (string.Equals(argDirectory.ParsingName, CoreFileSystemSpecialDirectoryNetwork.PARSING_NAME_TO_CREATE_NODE, StringComparison.OrdinalIgnoreCase))
				{
					return new CoreFileSystemSpecialDirectoryNetwork(argDirectory, this);
				}
				else if (string.Equals(argDirectory.ParsingName, CoreFileSystemSpecialDirectoryComputer.PARSING_NAME_TO_CREATE_NODE, StringComparison.OrdinalIgnoreCase))
				{
					return new CoreFileSystemSpecialDirectoryComputer(argDirectory, this);
				}
				else if (string.Equals(argDirectory.ParsingName, "::{031E4825-7B94-4DC3-B131-E946B44C8DD5}", StringComparison.OrdinalIgnoreCase))
				{
					return new CoreFileSystemSpecialDirectoryLibraries(argDirectory, this);
				}
			}
			return base.CreateDirectoryCore(argDirectory);
		}

		#endregion

		#region Special nodes under the root


		/// <summary>
		/// Represents the Computer node of the file system.
		/// </summary>
		class CoreFileSystemSpecialDirectoryComputer : CoreFileSystemDirectory
		{
			public CoreFileSystemSpecialDirectoryComputer(ShellDirectory argShellDirectory,
				CoreFileSystemSpecialDirectoryDesktop argParent) : base(argShellDirectory, argParent, false, false)
			{
			}

			/// <summary>
			/// Returned by GetPotentialParentFor for drive-rooted paths and compared with shell
			/// parsing names in the desktop's CreateDirectoryCore.
			/// </summary>
			public const string PARSING_NAME_TO_CREATE_NODE = "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}";

			public static bool IsRootFor(string argFileSystemPath)
			{
				// Matches drive-rooted paths such as "C:\" or "C:\Temp": at least three
				// characters, a colon at index 1 and a separator at index 2.
				// Where paths have no drive letters ("/" is the separator) every rooted path that is not
				// a network path belongs here.
				return argFileSystemPath is not null && ((argFileSystemPath.Length >= 3 && argFileSystemPath[1] == ':' &&
					   argFileSystemPath[2] == Utilities.DirectorySeparatorChar) ||
					   (Utilities.DirectorySeparatorChar == '/' && argFileSystemPath.StartsWith("/") && !CoreFileSystemSpecialDirectoryNetwork.IsRootFor(argFileSystemPath)));
			}

			static readonly char[] s_pathTrimmedChars = [Utilities.DirectorySeparatorChar, ' '];

			protected override bool IsParentTo(string argAbsoluteFileSystemPath, bool argImmediate,
				bool argNotificationsCheck)
			{
				if (!IsRootFor(argAbsoluteFileSystemPath))
				{
					return false;
				}
				// Non-immediate checks accept any path IsRootFor accepts. For immediate checks:
				// "C:\" trims to "C:", whose length is 2 with a colon, so it gives true; "C:\Temp"
				// stays seven characters and gives false; "/" trims to empty and gives true.
				return !argImmediate || ((argAbsoluteFileSystemPath.TrimEnd(s_pathTrimmedChars).Length == 2) &&
					(argAbsoluteFileSystemPath[1] == ':')) || argAbsoluteFileSystemPath.TrimEnd(s_pathTrimmedChars).Length == 0;
			}

			/// <summary>
			/// Files are not created directly under this node; the request is logged and null
			/// returned.
			/// </summary>
			protected override CoreFileSystemFile CreateFileCore(ShellFile argFile)
			{
				FileSystemLog.LogLineAndDebugFail("ERROR : Requesting to create file instance in a Networks node. {0}", argFile is null ? "[null file]" : argFile.ParsingPath);
				return null;
			}
		}


		/// <summary>
		/// Represents the Network node of the file system.
		/// </summary>
		class CoreFileSystemSpecialDirectoryNetwork : CoreFileSystemDirectory
		{
			public const string PARSING_NAME_TO_CREATE_NODE = @"::{F02C1A0D-BE21-4350-88B0-7367FC96EF3C}";

			internal CoreFileSystemSpecialDirectoryNetwork(ShellDirectory argShellDirectory,
				CoreFileSystemSpecialDirectoryDesktop argParent) : base(argShellDirectory, argParent, false, true)
			{
			}

			public static bool IsRootFor(string argFileSystemPath)
			{
				// Needs two leading separators and at least three characters, so "\\h" passes
				// while "\\" alone and "\h" fail.
				return argFileSystemPath is not null && argFileSystemPath.Length >= 3 && argFileSystemPath[0].Equals(Utilities.DirectorySeparatorChar) &&
					argFileSystemPath[1].Equals(Utilities.DirectorySeparatorChar);
			}

			static readonly char[] s_pathTrimmedChars = [Utilities.DirectorySeparatorChar, ' '];

			protected override bool IsParentTo(string argAbsoluteFileSystemPath, bool argImmediate,
				bool argNotificationsCheck)
			{
				if (!IsRootFor(argAbsoluteFileSystemPath))
				{
					return false;
				}
				// Example: "\\host\" trims to "\\host", whose last separator is at index 1, so it
				// gives true; "\\host\share" has its last separator at index 6, so it gives false.
				return !argImmediate || argAbsoluteFileSystemPath.TrimEnd(s_pathTrimmedChars).LastIndexOf(Utilities.DirectorySeparatorChar) == 1;
			}

			protected override bool PreFilterMessage(SHCNE argNotificationType, ShellItemUnknown argItem1,
				ShellItemUnknown argItem2, DateTime argTimeReceived)
			{
				// Only notifications whose first item has a parsing path starting with two
				// backslashes get through; a null first item is rejected.
				return argItem1 is not null && argItem1.ParsingPath.StartsWith(@"\\");
			}

			protected override CoreFileSystemDirectory CreateDirectoryCore(ShellDirectory argDirectory)
			{
				if (argDirectory is not null)
				{
					// Each non-null child directory of the Network node becomes a host node.
					return new CoreFileSystemSpecialDirectoryNetworkHost(argDirectory, this);
				}

				return null;
			}


			protected override CoreFileSystemFile CreateFileCore(ShellFile argFile)
			{
				FileSystemLog.LogLineAndDebugFail("ERROR : Requesting to create file instance in a Networks node. {0}", argFile is null ? "[null file]" : argFile.ParsingPath);
				return null;
			}

			/// <summary>
			/// Represents the node for a host on the network.
			/// </summary>
			class CoreFileSystemSpecialDirectoryNetworkHost : CoreFileSystemDirectory
			{
				public CoreFileSystemSpecialDirectoryNetworkHost(ShellDirectory argShellDirectory,
					CoreFileSystemSpecialDirectoryNetwork
						argParent) : base(argShellDirectory, argParent, false, false)
				{
				}

				protected override bool IsParentTo(string argAbsoluteFileSystemPath, bool argImmediate,
					bool argNotificationsCheck)
				{
					// We assume that we get here from the network root.
					// Then we know that this item is really what we
					// are supposed to populate.

					var parsingName = (ParsingName ?? string.Empty).ToUpperInvariant();
					// Both sides are upper-cased before comparing, so a host named "\\host"
					// matches "\\HOST\Share".
					if (argAbsoluteFileSystemPath is null)
					{
						return false;
					}

					argAbsoluteFileSystemPath = argAbsoluteFileSystemPath.ToUpperInvariant();
					if (!argAbsoluteFileSystemPath.StartsWith(parsingName))
					{
						return false;
					}

					// The path must be longer than the host name, and the next character must be a
					// separator; this rejects the host itself and "\\HOSTX\..." for host "\\HOST".
					if (argAbsoluteFileSystemPath.Length == parsingName.Length)
					{
						return false;
					}
					if (argAbsoluteFileSystemPath[parsingName.Length] != Utilities.DirectorySeparatorChar)
					{
						return false;
					}

					// Example: host "\\HOST" with "\\HOST\SHARE": the last separator is at index
					// 6, which equals the host name's length, so the share is an immediate child;
					// "\\HOST\SHARE\DIR" gives false.
					return !argImmediate || argAbsoluteFileSystemPath.TrimEnd(s_pathTrimmedChars).LastIndexOf(Utilities.DirectorySeparatorChar) == parsingName.Length;
				}

				protected override string GetPotentialParentParsingName(string argTargetFileSystemPath)
				{
					return Utilities.GetNextDirectoryName(ParsingName, argTargetFileSystemPath);
				}

				protected override ShellItemUnknown GetOfflineShellItemForParsingName(string argParsingName)
				{
					string hostParsingName = ParsingName;
					if (string.IsNullOrEmpty(hostParsingName) || string.IsNullOrEmpty(argParsingName))
					{
						return null;
					}

					// Child names are relative to the host, so they are joined to it before the
					// base lookup: "\\host" and "share" become "\\host\share". A null or empty
					// name on either side returns null instead.
					return base.GetOfflineShellItemForParsingName(System.IO.Path.Combine(hostParsingName, argParsingName));
				}
			}
		}

		/// <summary>
		/// Represents the libraries that are under the desktop root
		/// </summary>
		class CoreFileSystemSpecialDirectoryLibraries : CoreFileSystemDirectory
		{
			public CoreFileSystemSpecialDirectoryLibraries(ShellDirectory argShellDirectory,
				CoreFileSystemSpecialDirectoryDesktop argParent) : base(argShellDirectory, argParent, false, false)
			{
			}

			protected override CoreFileSystemFile CreateFileCore(ShellFile argFile)
			{
				FileSystemLog.LogLineAndDebugFail("ERROR : Requesting to create file instance in a Libraries node. {0}", argFile is null ? "[null file]" : argFile.ParsingPath);
				return null;
			}

			protected override CoreFileSystemDirectory CreateDirectoryCore(ShellDirectory argDirectory)
			{
				if (argDirectory is not null)
				{
					// Each non-null child directory of the Libraries node becomes a library node.
					return new CoreFileSystemSpecialDirectoryLibrary(argDirectory, this);
				}
				return null;
			}

			class CoreFileSystemSpecialDirectoryLibrary : CoreFileSystemDirectory
			{
				/// <summary>
				/// Yes, there are multiple entries for the libraries in the API.
				/// </summary>
				protected override bool ExpectsMultipleItemsWithTheSameParsingName { get => true; }

				internal CoreFileSystemSpecialDirectoryLibrary(ShellDirectory argShellDirectory,
					CoreFileSystemSpecialDirectoryLibraries
						argParent) : base(argShellDirectory, argParent, true, false)
				{
				}
			}
		}

		#endregion

	}
}
