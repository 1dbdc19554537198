/*
 * Describes the variant table with two Int64 columns: its own key Z_PK and ZIMAGE, the column that
 * holds an image key.
 */
using System.Data;

namespace ALLATO.Core.Database
{
    /// <summary>
    /// The variant table (ZVARIANT).
    /// </summary>
    public class SqliteVariantTableHelper : SqliteBaseTableHelper
    {
        public SqliteColumn PrimaryKey { get; private set; }
        public SqliteColumn Image { get; private set; }

        public SqliteVariantTableHelper(string argTableAlias = null)
            : base(argTableAlias)
        {
        }

        protected override void InitializeProperties()
        {
            Name = "ZVARIANT";
            PrimaryKey = Column("Z_PK", DbType.Int64);
            Image = Column("ZIMAGE", DbType.Int64);
        }
    }
}
