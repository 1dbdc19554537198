using System.Data;

namespace ALLATO.Core.Database
{
    /// <summary>
    /// The process history table (ZPROCESSHISTORY): a row for each time a variant was processed.
    /// </summary>
    public class SqliteProcessHistoryTableHelper : SqliteBaseTableHelper
    {
        public SqliteColumn Variant { get; private set; }

        public SqliteProcessHistoryTableHelper(string argTableAlias = null)
            : base(argTableAlias)
        {
        }

        protected override void InitializeProperties()
        {
            Name = "ZPROCESSHISTORY";
            Variant = Column("ZVARIANT", DbType.Int64);
        }
    }
}
