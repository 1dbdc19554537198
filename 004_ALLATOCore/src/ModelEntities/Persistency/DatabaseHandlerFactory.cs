namespace ALLATO.Core.ModelEntities.Persistency
{
	using System;

	using ALLATO.Framework;
	using ALLATO.Framework.UserAnalytics;
	using GARTARO.DataCore;

	/// <summary>
	/// We want to create database verifier using a DatabaseDocumentHandler
	/// But we want to decouple the verification (Missing links etc...) from the validation (connection can be
	/// openned, it implements the right interface etc...)
	/// This factory returns a DatabaseDocumentHandler that has been tested to work (can be openned, is a valid
	/// document (implement the interface methods and can call the methods etc...)
	/// </summary>
	public static class DatabaseHandlerFactory
	{
		/// <summary>
		/// Creates the database verifier.
		/// </summary>
		/// <param name="argDatabasePath">The arg database path.</param>
		/// <returns>A BriviVelDatabaseHandler or null.</returns>
		public static BriviVelDatabaseHandler CreateDatabaseHandler(string argDatabasePath)
		{
			try
			{
				// The handler is created with false as its second argument; any exception thrown
				// while opening or checking the file is caught below.
				var handler = DataCoreFactory.CreateDocumentDatabaseHandler(argDatabasePath, false);
				return new BriviVelDatabaseHandler(handler);
			}
			catch (Exception ex)
			{
				// Both the full exception and its message are logged with the path, so a failure
				// can be traced to the exact file.
				Log.LogLine(Log.TraceLevel.Exception, Log.TraceTag.Database,
					$"ERROR : Exception trying to create document verifier: path: {argDatabasePath} ({ex} - {ex.Message})");
				UserAnalyticsMonitor.TrackException(false, ex, "verifying database : {0}", argDatabasePath);
				// Returning null instead of rethrowing means callers must handle a null handler
				// when the file cannot be opened.
				return null;
			}
		}
	}
}
