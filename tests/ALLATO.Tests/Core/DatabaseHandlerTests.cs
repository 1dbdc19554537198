/*
 * Creates a catalog database in a per-test temp folder, damages it with raw SQL, and checks that
 * the handler detects the damage, repairs, migrates and backs it up; then that an extra version
 * row makes a full check ask for an upgrade, and that a missing file gives no handler.
 */
using System.Data.SQLite;
using ALLATO.Core;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Persistency;
using GARTARO.DataCore;
using Xunit;

namespace ALLATO.Tests.Core;

public class DatabaseHandlerTests : IDisposable
{
    private readonly string m_folder = Path.Combine(Path.GetTempPath(), "dbhandler-" + Guid.NewGuid().ToString("N"));

    public DatabaseHandlerTests() => Directory.CreateDirectory(m_folder);

    public void Dispose()
    {
        // Pooled SQLite connections can keep the database files open, which would make deleting
        // the folder fail.
        SQLiteConnection.ClearAllPools();
        Directory.Delete(m_folder, true);
    }

    /// <summary>
    /// Opens and disposes its own connection per statement, so the change is in the file before a
    /// handler opens it.
    /// </summary>
    private static void Sql(string path, string sql)
    {
        using var connection = new SQLiteConnection("Data Source=" + path);
        connection.Open();
        using var command = new SQLiteCommand(sql, connection);
        command.ExecuteNonQuery();
    }

    [Fact]
    public void CatalogIsCheckedFixedMigratedAndBackedUp()
    {
        string path = Path.Combine(m_folder, "catalog.db");
        var version = DataCoreFactory.CreateDatabaseVersionInfo("tests", "10.0.0 Mac / 10.0.0 Win", "tests");
        Assert.True(DataCoreFactory.CreateBriviVelDatabase(DataCoreFactory.CreateDatabaseCreationInfo(path, EnumDatabaseType.DatabaseTypeCatalog, Guid.NewGuid().ToString(), version)));
        // Dropping a table the catalog needs is what the full check is expected to flag.
        Sql(path, "DROP TABLE ZKEYWORDS");

        using (var handler = DatabaseHandlerFactory.CreateDatabaseHandler(path))
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.DatabaseNeedsFixing, handler.RunFullDatabaseCheck());
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, handler.AttempFixDatabase());
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, handler.RunQuickDatabaseCheck());
            var info = new AuthorInfo("tests", "Tests");
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, handler.MigrateToCurrentVersion(info, new DocumentMigrationExtraData(new Dictionary<string, float>())));
            // The backup folder does not exist yet, so the call has to create it for the file
            // check after the block to pass.
            Assert.True(handler.BackupDatabase(Path.Combine(m_folder, "backup", "catalog.db"), true, true));
        }
        Assert.True(File.Exists(Path.Combine(m_folder, "backup", "catalog.db")));

        Sql(path, "INSERT INTO ZVERSIONINFO (ZVERSION) VALUES (1)");
        using (var handler = DatabaseHandlerFactory.CreateDatabaseHandler(path))
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.DatabaseNeedsUpgrade, handler.RunFullDatabaseCheck());
        }
        Assert.Null(DatabaseHandlerFactory.CreateDatabaseHandler(Path.Combine(m_folder, "missing.db")));
    }
}
