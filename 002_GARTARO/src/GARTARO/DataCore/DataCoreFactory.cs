using System;

namespace GARTARO.DataCore
{
	/// <summary>
	/// Makes the wrapper objects of the DataCore database library.
	/// </summary>
	public static class DataCoreFactory
	{
		public static IBriviVelDatabaseVersionInfo CreateDatabaseVersionInfo(string argAuthor, string argCompatibility, string argFormat)
		{
			return new BriviVelDatabaseVersionInfo(argAuthor, argCompatibility, argFormat);
		}

		/// <summary>
		/// argDatabaseType is an <see cref="EnumDatabaseType"/> or an enum with the same values.
		/// </summary>
		public static IBriviVelDatabaseCreationInfo CreateDatabaseCreationInfo(string argPath, Enum argDatabaseType, string argUUID, IBriviVelDatabaseVersionInfo argVersionInfo)
		{
			return new BriviVelDatabaseCreationInfo(argPath, argDatabaseType, argUUID, argVersionInfo);
		}

		/// <summary>
		/// Creates the database file that the creation info describes; false when the file exists already.
		/// </summary>
		public static unsafe bool CreateBriviVelDatabase(IBriviVelDatabaseCreationInfo argCreationInfo)
		{
			IntPtr info = (IntPtr)((BriviVelDatabaseCreationInfo)argCreationInfo).GetNativePtr();
			return DataCoreCalls.Call(() => NativeModule.CreateDatabase((DatabaseCreationInfo*)info));
		}

		/// <summary>
		/// Copies the document at argDocumentPath to argTemplatePath without its images.
		/// </summary>
		public static bool CreateBriviVelTemplate(string argDocumentPath, string argTemplatePath)
		{
			return DataCoreCalls.Call(() => NativeModule.CreateTemplate(argDocumentPath, argTemplatePath));
		}

		public static IBriviVelDatabaseHandler CreateDocumentDatabaseHandler(string argPath, bool argReadOnly)
		{
			return new BriviVelDocumentDatabase(argPath, argReadOnly);
		}

		public static IBriviVelSessionContent GetSessionReader(string argPath)
		{
			return new BriviVelSessionContent(argPath);
		}

		public static IBriviVelKeywordLibraryContent GetKeywordLibraryContent(string argPath, string argName, bool argIsDocumentLibrary)
		{
			return new BriviVelKeywordLibraryContent(argPath, argName, argIsDocumentLibrary);
		}

		public static IBriviVelKeywordLibraryWriterWrapped CreateKeywordLibraryWriter(string argPath)
		{
			return new BriviVelKeywordLibraryWriter(argPath);
		}
	}
}
