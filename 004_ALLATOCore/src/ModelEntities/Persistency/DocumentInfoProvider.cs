namespace ALLATO.Core.ModelEntities.Persistency
{
	using System;
	using System.Data;
	using System.Data.SQLite;
	using System.IO;
	using System.Linq;

	using ALLATO.Core.Interfaces;
	using ALLATO.Framework;

	using AuthorInfo = ALLATO.Core.Interfaces.AuthorInfo;
	using CanBeNullAttribute = GARTARO.ResharperAnnotations.CanBeNullAttribute;

	/// <summary>
	/// The document information provider.
	/// </summary>
	internal static class DocumentInfoProvider
	{
		#region Methods and Functions

		/// <summary>
		/// Gets the document information.
		/// </summary>
		/// <param name="argDatabasePath">The database path.</param>
		/// <param name="argVersionInfo">The version information.</param>
		/// <param name="argDocumentMigrationExtraData">Extra data for the migration</param>
		/// <returns>DocumentDatabaseInfo that indicates the version, author and document type of the database</returns>
		[CanBeNull]
		internal static IDocumentFileMetadata GetDocumentInfo(string argDatabasePath, AuthorInfo argVersionInfo, DocumentMigrationExtraData argDocumentMigrationExtraData)
		{
			if (!File.Exists(argDatabasePath))
			{
				return null;
			}

			var documentName = System.IO.Path.GetFileNameWithoutExtension(argDatabasePath);

			using (var connection = OpenDatabaseConnectionForInfo(argDatabasePath))
			{
				try
				{
					EnumerableRowCollection<string> tableNames = null;
					DocumentDatabaseInfo returnValue = null;
					// The query takes no user input, so no parameters are needed; it lists the
					// names of every schema object.
					using (var command = SQLiteCommandFactory.create("SELECT name FROM sqlite_master", connection)) //don't use query param
					{
						using (var dataReader = command.CO_ExecuteReader())
						{
							var dataTable = new System.Data.DataTable();
							dataTable.Load(dataReader);
							tableNames = dataTable.AsEnumerable()
							   .Select(tables => tables.Field<string>("name"));
						}
					}

					// The old VERSION table marks a legacy session, which is always reported as
					// needing both an update and a migration.
					if (tableNames.Contains("VERSION"))
					{
						using (var command = SQLiteCommandFactory.create("SELECT * FROM VERSION", connection))
						using (var dataReader = command.CO_ExecuteReader())
						{
							if (dataReader.HasRows)
							{
								dataReader.Read();
								var versionNumber = SQLObjectConverter.GetInt(dataReader["NUMBER"], -1);
								string author = null;
								try
								{
									// A missing AUTHOR column is tolerated; the author stays null.
									author = SQLObjectConverter.GetString(dataReader["AUTHOR"]);
								}
								catch (Exception)
								{
								}

								returnValue = new DocumentDatabaseInfo(argDatabasePath, versionNumber, author, BriviVelDocumentType.Session, true, true, true);
							}
						}
					}
					else if (tableNames.Contains("ZVERSIONINFO"))
					{
						// Only the newest version row is read: the rows are ordered by ROWID
						// descending and limited to one.
						using (var command = SQLiteCommandFactory.create("SELECT ZVERSION, ZAUTHOR, ZCOMPATIBILITY, ZCOMPATIBLEVERSION, ZFORMAT, ZDOCUMENTTYPE, ZVERSIONINFO.ROWID  FROM ZVERSIONINFO JOIN ZDOCUMENTCONTENT ORDER BY ZVERSIONINFO.ROWID DESC LIMIT 1", connection))
						using (var dataReader = command.CO_ExecuteReader())
						{
							if (!dataReader.HasRows)
							{
								// returnValue is still null at this point, so a version table with
								// no rows gives a null result.
								return returnValue;
							}

							dataReader.Read();
							var versionNumber = SQLObjectConverter.GetInt(dataReader["ZVERSION"], -1);
							// A stored type of minus one, or any type other than session or
							// catalog, makes DocumentDatabaseInfo mark the result invalid.
							var documentType = (BriviVelDocumentType)SQLObjectConverter.GetInt(dataReader["ZDOCUMENTTYPE"], -1);
							var author = SQLObjectConverter.GetString(dataReader["ZAUTHOR"]);

							bool needsMigration = false;
							bool needsUpdate = false;
							bool documentVersionNotSupported = false;

							// Versions up to and including 608 need a migration; 609 and above do
							// not.
							if (versionNumber <= 608L)
							{
								needsMigration = true;
							}

							// This runs the full validation, which opens a second handler on the
							// same file while this connection is still open.
							var validated = DocumentInfoProvider.ValidateDatabase(argDatabasePath, argVersionInfo, argDocumentMigrationExtraData);
							if (validated == ModelEntitiesErrors.DbResult.DatabaseNeedsUpgrade)
							{
								needsUpdate = true;
							}

							if (validated == ModelEntitiesErrors.DbResult.DatabaseVersionIsNotSupportedCannotOpen)
							{
								documentVersionNotSupported = true;
							}

							// Only an Ok result counts as valid, so a database that needs an
							// upgrade is reported invalid even though it can be upgraded.
							bool valid = validated == ModelEntitiesErrors.DbResult.Ok;

							returnValue = new DocumentDatabaseInfo(argDatabasePath, versionNumber, author, documentType, valid, needsUpdate, needsMigration, documentVersionNotSupported);
						}
					}
					return returnValue;
				}
				catch (Exception)
				{
				}
				finally
				{
					if (connection != null && connection.State == ConnectionState.Open)
					{
						connection.Close();
					}
				}
			}
			// This is reached only when the query above throws: the exception is swallowed and the
			// caller gets null.
			return null;
		}

		/// <summary>
		/// Opens a connection to be used when querying for document Info
		/// </summary>
		/// <param name="argDatabasePath">The path for the DB</param>
		/// <returns>an open connection, or null if it could not be opened</returns>
		private static SQLiteConnection OpenDatabaseConnectionForInfo(string argDatabasePath)
		{
			var conn = new SQLiteConnection();

			//first we need to try openning the database. The users may have a corrupted database to handle

			//first try with write permissions
			try
			{
				// Read-write access is tried first; read-only access is used only if that open
				// fails.
				var connectionString = ConnectionStringBuilder.BuildConnectionString(argDatabasePath, true);
				conn.ConnectionString = connectionString;
				conn.Open();

				return conn;
			}
			catch (Exception)
			{
				//just continue catching the exception so we can try the read-only access
			}

			//now with read permissions
			try
			{
				// The same connection object is reused with a read-only connection string.
				var connectionString = ConnectionStringBuilder.BuildConnectionString(argDatabasePath, false);
				conn.ConnectionString = connectionString;
				conn.Open();

				return conn;
			}
			catch (Exception)
			{
				//we handle the exception
			}

			//we tried both so now return null
			return null;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Validates the database.
		/// </summary>
		/// <param name="argDatabasePath">The database path.</param>
		/// <param name="argVersionInfo">The version information.</param>
		/// <param name="argDocumentMigrationExtraData">Extra data for the migration</param>
		/// <param name="argUpgradeIfNeeded">Whether the DB version need to be updated.</param>
		/// <param name="argSkipQuickCheck">Whether to skip quick database checks.</param>
		/// <returns>Validate result</returns>
		public static ModelEntitiesErrors.DbResult ValidateDatabase(string argDatabasePath, AuthorInfo argVersionInfo, DocumentMigrationExtraData argDocumentMigrationExtraData, bool argUpgradeIfNeeded = false, bool argSkipQuickCheck = false)
		{
			// The factory returns null if it fails, and RunQuickDatabaseCheck would then throw.
			// That exception is caught below and reported as Error.
			using (var verifier = DatabaseHandlerFactory.CreateDatabaseHandler(argDatabasePath))
			{
				ModelEntitiesErrors.DbResult retVal;
				try
				{
					// When the quick check is skipped, retVal is Ok, so the method returns at once
					// and no upgrade is attempted.
					retVal = argSkipQuickCheck ? ModelEntitiesErrors.DbResult.Ok : verifier.RunQuickDatabaseCheck();
					// Only the needs-upgrade result goes on toward migration; every other result
					// is returned as is.
					if (retVal != ModelEntitiesErrors.DbResult.DatabaseNeedsUpgrade)
					{
						return retVal;
					}
				}
				catch (Exception ex)
				{
					Log.LogLine(Log.TraceLevel.Warning, Log.TraceTag.Database, "An Exception was caught when trying to validate the database: Message: " + ex.Message + "Error Stack Trace:" + ex.StackTrace);
					return ModelEntitiesErrors.DbResult.Error;
				}

				// The upgrade runs only when it was asked for and a handler exists.
				if (retVal != ModelEntitiesErrors.DbResult.DatabaseNeedsUpgrade || !argUpgradeIfNeeded || verifier == null)
				{
					return retVal;
				}

				try
				{
					Log.LogLine(Log.TraceLevel.Warning, Log.TraceTag.Database, "Upgrading the database " + argDatabasePath);
					retVal = verifier.MigrateToCurrentVersion(argVersionInfo, argDocumentMigrationExtraData);
				}
				catch (Exception ex)
				{
					Log.LogLine(Log.TraceLevel.Warning, Log.TraceTag.Database, "An Exception was caught when trying to validate the database: Message: " + ex.Message + "Error Stack Trace:" + ex.StackTrace);
					// Migration failures are rethrown rather than turned into a result, so callers
					// must catch them.
					throw;
				}

				return retVal;
			}
		}

		#endregion
	}
}
