/*
 * Represents a folder path that belongs to a document. It wraps its own CrossPlatformPath and
 * re-raises that object's events with itself as sender. Path queries and changes go to the wrapped
 * path, and relative or absolute conversions use the document's FolderPath. A lock-guarded
 * database id reaches persistence code through a nested proxy and raises DatabaseIdChanged on each
 * real change. Equality needs the same document and equal paths, while IsEquivalentTo compares
 * paths only. GPSCoordinates, in the same file, turns raw latitude, longitude and altitude strings
 * into display values.
 */
using System;
using System.ComponentModel;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.Interfaces;
using ALLATO.FileSystem;
using ALLATO.Framework;
using ALLATO.Framework.Extensions;
using ALLATO.Framework.IO;
using GARTARO.ResharperAnnotations;
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core
{
	[System.Diagnostics.DebuggerDisplay("{AbsoluteFileSystemPath}")]
	internal sealed class FolderLocation : IEquatable<FolderLocation>, IEditablePathProvider, INotifyPropertyChanged
	{
		/// <summary>
		/// Used as the PropertyChanged name when the wrapped path's IsRoot changes, and its text
		/// matches nameof(IsRoot).
		/// </summary>
		public const String IsRootProperty = "IsRoot";
		[NotNull]
		private readonly CrossPlatformPath m_crossPlatformPath;

		internal delegate void DatabaseIdChangedHandler(FolderLocation argSender, Int64 argOldDatabaseId, Int64 argNewDatabaseId);
		internal event DatabaseIdChangedHandler DatabaseIdChanged;

		/// <summary>
		/// Starts with database id -1, the value m_databaseId already holds, so the setter treats
		/// it as no change and raises nothing.
		/// </summary>
		internal FolderLocation(Core.ModelEntities.IBriviVelDocument argDocument, string argFileSystemPath) : this(argDocument, new CrossPlatformPath(argFileSystemPath), -1)
		{
		}

		private Int64 m_databaseId = -1;

		/// <summary>
		/// Builds a new CrossPlatformPath from argCppath and subscribes to that new object's three
		/// events, so events raised by argCppath itself are not forwarded here.
		/// </summary>
		internal FolderLocation(Core.ModelEntities.IBriviVelDocument argDocument, CrossPlatformPath argCppath, Int64 argInitialDatabaseId)
		{
			DatabaseId = argInitialDatabaseId;
			// The proxy keeps only a back reference and reads the id and path when asked, so
			// building it before the path is set leaves nothing unset when it is used.
			m_persistencyDataProxy = new FolderLocationIdentificationDataProxy(this);

			Document = argDocument;
			m_crossPlatformPath = new CrossPlatformPath(argCppath, true);
			m_crossPlatformPath.IdentificationNormalizedPathChanged += OnCrossPlatformPathIdentificationNormalizedPathChanged;
			m_crossPlatformPath.PropertyChanged += OnCrossplatformPathPropertyChanged;
			m_crossPlatformPath.PathDataChanged += OnCrossPlatformPathPathDataChanged;
		}

		internal Int64 DatabaseId
		{
			// These information might be updated from different threads so it requires lock protection
			get { return m_databaseId; }
			private set
			{
				// Locking on this makes concurrent setters run one at a time, so the captured
				// previous id matches the event. Handlers run while the lock is held.
				lock (this)
				{
					// Setting the same id again does nothing and raises no event.
					if (m_databaseId == value)
					{
						return;
					}
					Int64 previousDatabaseId = m_databaseId;
					m_databaseId = value;
					// For example, changing -1 to 42 raises the event with (this, -1, 42).
					DatabaseIdChanged?.Invoke(this, previousDatabaseId, m_databaseId);
				}
			}
		}

		public Boolean IsFolder
		{
			get { return true; }
		}

		public PathType PathType
		{
			get { return m_crossPlatformPath.PathType; }
		}

		public Boolean IsValidPath
		{
			get { return m_crossPlatformPath.IsValidPath; } 
		}

		public String AbsoluteFileSystemPath
		{
			get { return m_crossPlatformPath.AbsoluteFileSystemPath; }			
		}

		public String RelativePath
		{
			get { return m_crossPlatformPath.RelativePath; }
		}


		private Core.ModelEntities.IBriviVelDocument Document { get; }

		public event PropertyChangedEventHandler PropertyChanged;

		#region Path identification

		public Boolean IsPathResolved
		{
			get { return m_crossPlatformPath.IsPathResolved; }
		}

		/// <summary>
		/// This delegates wholly to FileSystemUtilities.IsValidFileSystemPath, and ChangePathTo
		/// applies the same check.
		/// </summary>
		public Boolean CanChangePathTo(String argNewAbsoluteFileSystemPath)
		{
			return FileSystemUtilities.IsValidFileSystemPath(argNewAbsoluteFileSystemPath);
		}

		public void ChangePathTo(String argNewAbsoluteFileSystemPath)
		{
			// An invalid path throws instead of returning false, so callers test CanChangePathTo
			// first.
			if (!CanChangePathTo(argNewAbsoluteFileSystemPath))
			{
				throw new InvalidOperationException("Unable to resolve path");
			}

			m_crossPlatformPath.SetFileSystemPath(argNewAbsoluteFileSystemPath);
		}

		public Boolean CanSubstituteParentPathTo(FolderLocation argParentToSubstitute, String argNewAbsoluteFileSystemPathForParent)
		{
			if (argParentToSubstitute == null)
			{
				return false;
			}
			// The new parent string is wrapped in a temporary CrossPlatformPath, and the wrapped
			// path's CanSetParentPath makes the decision.
			var substitutingParent = new CrossPlatformPath(argNewAbsoluteFileSystemPathForParent);
			return m_crossPlatformPath.CanSetParentPath(argParentToSubstitute.m_crossPlatformPath, substitutingParent);
		}

		#endregion

		/// <summary>
		/// Re-raised by OnCrossPlatformPathIdentificationNormalizedPathChanged with this
		/// FolderLocation as sender in place of the wrapped path.
		/// </summary>
		internal event PathChangedHandler IdentificationNormalizedPathChanged;

		internal String IdentificationNormalizedPath
		{
			get { return m_crossPlatformPath.IdentificationNormalizedPath; }
		}

		public String DisplayName
		{
			get { return m_crossPlatformPath.DisplayName; }
		}

		public String DisplayPath
		{
			get { return m_crossPlatformPath.DisplayPath; }
		}

		internal event PathDataChangedHandler PathDataChanged;

		private void OnCrossPlatformPathIdentificationNormalizedPathChanged(Object argSender, String argOldpath, String argNewpath)
		{
			IdentificationNormalizedPathChanged?.Invoke(this, argOldpath, argNewpath);
		}

		private void OnCrossPlatformPathPathDataChanged(Object argSender, PathDataChangedEventArgs argEventArgs)
		{
			PathDataChanged?.Invoke(this, argEventArgs);
		}

		#region Changing path type

		/// <summary>
		/// A relative path here is relative to the owning document's FolderPath, so this requires
		/// Document to be set.
		/// </summary>
		private Boolean CanMakeRelative
		{
			get { return m_crossPlatformPath.CanMakeRelative(Document.FolderPath); }
		}

		private Boolean CanMakeAbsolute
		{
			get { return m_crossPlatformPath.CanMakeAbsolute(); }
		}

		public Boolean CanChangePathType
		{
			get
			{
				// An unresolved path can never switch type, whatever its current type.
				if (!IsPathResolved)
				{
					return false;
				}
				// Asks whether the opposite type can be reached: an absolute path checks
				// CanMakeRelative and a relative one checks CanMakeAbsolute. Any other PathType
				// throws ArgumentOutOfRangeException.
				switch (PathType)
				{
					case PathType.AbsoluteFileSystemPath:
						return CanMakeRelative;
					case PathType.RelativeDocumentPath:
						return CanMakeAbsolute;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		/// <summary>
		/// Returns the wrapped path's success flag. RelativeDocumentPath goes through
		/// MakeRelativeIfPossible, not MakeRelativeIfInsideDocumentFolder.
		/// </summary>
		public Boolean SetPathType(PathType argType)
		{
			switch (argType)
			{
				case PathType.AbsoluteFileSystemPath:
					return MakeAbsolute();

				case PathType.RelativeDocumentPath:
					return MakeRelativeIfPossible();

				default:
					throw new ArgumentOutOfRangeException(nameof(argType));
			}
		}

		/// <summary>
		/// Unlike CanChangePathType, this does not first require IsPathResolved.
		/// </summary>
		public Boolean CanSetPathType(PathType argNewType)
		{
			switch (argNewType)
			{
				case PathType.AbsoluteFileSystemPath:
					return CanMakeAbsolute;

				case PathType.RelativeDocumentPath:
					return CanMakeRelative;

				default:
					throw new ArgumentOutOfRangeException(nameof(argNewType));
			}
		}

		/// <summary>
		/// The explicit interface member exposes the CanChangePathType property as a method.
		/// </summary>
		Boolean IEditablePathProvider.CanChangePathType()
		{
			return CanChangePathType;
		}

		public Boolean MakeAbsolute()
		{
			return m_crossPlatformPath.MakeAbsolute();
		}

		public Boolean MakeRelativeIfPossible()
		{
			return m_crossPlatformPath.MakeRelativeIfPossible(Document.FolderPath);
		}

		public Boolean MakeRelativeIfInsideDocumentFolder()
		{
			return m_crossPlatformPath.MakeRelativeIfInsideDirectory(Document.FolderPath);
		}
		#endregion

		private void OnCrossplatformPathPropertyChanged(Object argSender, PropertyChangedEventArgs argEventArgs)
		{
			// Only the four mapped path properties are re-raised, and other names map to null and
			// are dropped.
			var localProperty = CrossplatformPathPropertyNameToLocalProperty(argEventArgs.PropertyName);
			if (!String.IsNullOrEmpty(localProperty))
			{
				OnPropertyChanged(localProperty);
			}
		}

		/// <summary>
		/// For example, the path's IsRoot becomes IsRootProperty, while AbsoluteFileSystemPath,
		/// PathType and IsPathResolved keep their names.
		/// </summary>
		private static String CrossplatformPathPropertyNameToLocalProperty(String argPropertyName)
		{
			switch (argPropertyName)
			{
				case nameof(CrossPlatformPath.AbsoluteFileSystemPath):
					return nameof(AbsoluteFileSystemPath);
				case nameof(CrossPlatformPath.PathType):
					return nameof(PathType);
				case nameof(CrossPlatformPath.IsPathResolved):
					return nameof(IsPathResolved);
				case nameof(CrossPlatformPath.IsRoot):
					return IsRootProperty;
				default:
					return null;
			}
		}

		private void OnPropertyChanged(String argPropertyName)
		{
			PropertyChanged.RaiseEvent(this, new PropertyChangedEventArgs(argPropertyName));
		}

		#region Provider invalidation 


		internal delegate void LocationInvalidatedHandler(FolderLocation argSender, FolderLocation argReplacement);
		internal event LocationInvalidatedHandler LocationInvalidated;

		/// <summary>
		/// The replacement must be non-null and resolved, have an absolute path equal under
		/// FileSystemUtilities.ArePathsEqual and have the same PathType. Otherwise
		/// ArgumentException is thrown, and subscribers are told only when all of these hold.
		/// </summary>
		internal void InvalidateFolderLocation(FolderLocation argReplacement)
		{
			if (argReplacement == null || !argReplacement.IsPathResolved || !FileSystemUtilities.ArePathsEqual(argReplacement.AbsoluteFileSystemPath, AbsoluteFileSystemPath) || argReplacement.PathType != PathType)
			{
				throw new ArgumentException(nameof(argReplacement));
			}

			LocationInvalidated?.Invoke(this, argReplacement);
		}

		#endregion Provider invalidation 

		/// <summary>
		/// This is semantically similar to Equals but only compares the path
		/// </summary>
		internal Boolean IsEquivalentTo(CrossPlatformPath argCpp)
		{
			return m_crossPlatformPath.Equals(argCpp);
		}

		internal Boolean IsEquivalentTo(FolderLocation argOther)
		{
			// A null argument returns false rather than throwing.
			return argOther != null && IsEquivalentTo(argOther.m_crossPlatformPath);
		}

		/// <summary>
		/// Two locations are equal only when they belong to the same document reference and their
		/// paths are equal. The same reference returns true at once.
		/// </summary>
		public Boolean Equals(FolderLocation argOther)
		{
			if (argOther == null)
			{
				return false;
			}
			if (this == argOther)
			{
				return true;
			}
			return Document == argOther.Document && m_crossPlatformPath.Equals(argOther.m_crossPlatformPath);
		}

		public Boolean IsParentOf(CrossPlatformPath argOther)
		{
			return argOther != null && m_crossPlatformPath.IsParentTo(argOther);
		}

		/// <summary>
		/// Also requires the same document, whereas the CrossPlatformPath overload checks the path
		/// only.
		/// </summary>
		public Boolean IsParentOf(FolderLocation argOther)
		{
			if (argOther == null)
			{
				return false;
			}
			return Document == argOther.Document && IsParentOf(argOther.m_crossPlatformPath);
		}

		public Boolean IsRoot { get { return m_crossPlatformPath.IsRoot; } }

		#region Database access
		
		private readonly FolderLocationIdentificationDataProxy m_persistencyDataProxy;

		internal ILocationIdentificationData PersistencyLocationDataProxy { get { return m_persistencyDataProxy; } }

		/// <summary>
		/// Returns a new object built from the wrapped path, so callers never hold the instance
		/// this class is subscribed to.
		/// </summary>
		internal CrossPlatformPath ToCrossPlatformPath()
		{
			return new CrossPlatformPath(m_crossPlatformPath);
		}

		/// <summary>
		/// Lets persistence code read and write DatabaseId through ILocationIdentificationData
		/// while the owner's setter stays private. Writes pass through the owner's locked setter
		/// and can raise DatabaseIdChanged.
		/// </summary>
		private class FolderLocationIdentificationDataProxy : ILocationIdentificationData
		{
			private readonly FolderLocation m_owner;

			public FolderLocationIdentificationDataProxy(FolderLocation argOwner)
			{
				m_owner = argOwner;
			}

			public Int64 DatabaseId
			{
				get { return m_owner.DatabaseId; }
				set { m_owner.DatabaseId = value; }
			}

			public Boolean SupportsDatabaseIdSet { get { return true; } }

			public CrossPlatformPath PathDetails
			{
				// Each read builds a new CrossPlatformPath from the owner's path.
				get { return new CrossPlatformPath(m_owner.m_crossPlatformPath); }
			}
		}
		#endregion

		/// <summary>
		/// Calls ArePathsEqual on argOther's path, so argOther must not be null.
		/// </summary>
		internal Boolean IsEquivalentPathTo(FolderLocation argOther)
		{
			return argOther.m_crossPlatformPath.ArePathsEqual(m_crossPlatformPath);
		}

		/// <summary>
		/// Clears the handlers of three events only, so DatabaseIdChanged and
		/// IdentificationNormalizedPathChanged keep theirs. This object's own subscriptions to its
		/// wrapped path stay in place.
		/// </summary>
		public void ClearEventSubscriptions()
		{
			PathDataChanged = null;
			PropertyChanged = null;
			LocationInvalidated = null;
		}
	}

	/// <summary>
	/// Stores the three strings after null, empty and the placeholder "--" are mapped to null.
	/// HasLatitudeLongitude needs both latitude and longitude.
	/// </summary>
	public sealed class GPSCoordinates
	{
		private const string c_defaultValue = "--";

		public readonly String Latitude;
		public readonly String Longitude;
		public readonly String Altitude;
		public readonly Boolean HasLatitudeLongitude;
		public readonly Boolean IsEmpty;

		/// <summary>
		/// IsEmpty ignores a lone latitude or longitude. For example, ("12.5N", "--", "") gives
		/// HasLatitudeLongitude false and Altitude null, so IsEmpty is true even though Latitude is
		/// set.
		/// </summary>
		public GPSCoordinates(String argLatitude, String argLongitude, String argAltitude)
		{
			Latitude = ProcessInputArgument(argLatitude);
			Longitude = ProcessInputArgument(argLongitude);
			Altitude = ProcessInputArgument(argAltitude);

			HasLatitudeLongitude = Latitude != null && Longitude != null;
			IsEmpty = !HasLatitudeLongitude && Altitude == null;
		}

		/// <summary>
		/// Returns null when both latitude and longitude are blank. Otherwise each sign becomes a
		/// hemisphere letter: latitude "-12.5" becomes "12.5S" and "48.1" becomes "48.1N", while
		/// longitude "-3" becomes "3W". Altitude passes through unchanged apart from the
		/// constructor's placeholder mapping.
		/// </summary>
		public static GPSCoordinates Parse(string argLatitude, string argLongitude, string argAltitude)
		{
			string ApplyPostfix(string argVal, char argIfPrefixed, char argIfNotPrefixed)
			{
				if (string.IsNullOrWhiteSpace(argVal))
				{
					return null;
				}

				argVal = argVal.Trim();
				// Only a leading minus is recognised after trimming, so "+5" as a latitude becomes
				// "+5N".
				return argVal[0] == '-' ? $"{argVal.Substring(1)}{argIfPrefixed}" : $"{argVal}{argIfNotPrefixed}";
			}

			if (string.IsNullOrWhiteSpace(argLatitude) && string.IsNullOrWhiteSpace(argLongitude))
			{
				return null;
			}

			return new GPSCoordinates(ApplyPostfix(argLatitude, 'S', 'N'), ApplyPostfix(argLongitude, 'W', 'E'), argAltitude);
		}

		#region Parsing input

		/// <summary>
		/// Whitespace-only input is kept as given, because only null, empty and the placeholder
		/// become null.
		/// </summary>
		private static String ProcessInputArgument(String argInput)
		{
			if (String.IsNullOrEmpty(argInput))
			{
				return null;
			}
			if (!argInput.Equals(c_defaultValue))
			{
				return argInput;
			}

			return null;
		}
		#endregion
	}
}
