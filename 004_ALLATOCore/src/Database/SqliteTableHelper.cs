/*
 * Holds one column-helper per table (image, variant, variant metadata and process history)
 * together with the alias each helper was built with. Each helper starts out built with a null
 * alias, while the alias fields start out as empty strings. Assigning an alias property replaces
 * the matching helper with a new one built from that alias. Callers therefore set the aliases they
 * need before reading the helper properties.
 */
namespace ALLATO.Core.Database
{
    // Database abstraction helper class used by SQLite migration code.
    public class SqliteTableHelper
    {

        // Table helpers.
        private SqliteImageTableHelper m_image = new SqliteImageTableHelper(null);
        private SqliteVariantTableHelper m_variant = new SqliteVariantTableHelper(null);
        private SqliteVariantMetadataTableHelper m_variantMetadata = new SqliteVariantMetadataTableHelper(null);
        private SqliteProcessHistoryTableHelper m_processHistory = new SqliteProcessHistoryTableHelper(null);

        // Table alias (used in select statements)
        private string variantMetadataTableAlias = string.Empty;
        private string imageTableAlias = string.Empty;
        private string processHistoryTableAlias = string.Empty;
        private string variantTableAlias = string.Empty;

        public string VariantMetadataTableAlias
        {
            get { return variantMetadataTableAlias; }
            set
            {
                variantMetadataTableAlias = value;
                // A new helper object replaces the old one rather than updating it, so a helper
                // reference taken before this assignment keeps the previous alias.
                m_variantMetadata = new SqliteVariantMetadataTableHelper(variantMetadataTableAlias);
            }
        }
        public string ImageTableAlias
        {
            get { return imageTableAlias; }
            set
            {
                imageTableAlias = value;
                // The same replacement happens here: setting ImageTableAlias twice builds two
                // helpers, and only the second one is reachable through Image.
                m_image = new SqliteImageTableHelper(imageTableAlias); 
            }
        }

        public string ProcessHistoryTableAlias
        {
            get { return processHistoryTableAlias; }
            set
            {
                processHistoryTableAlias = value;
                m_processHistory = new SqliteProcessHistoryTableHelper(processHistoryTableAlias);
            }
        }
        public string VariantTableAlias
        {
            get { return variantTableAlias; }
            set
            {
                variantTableAlias = value; 
                m_variant = new SqliteVariantTableHelper(variantTableAlias); 
            }
        }

        // Return members alias helpers

        public SqliteImageTableHelper Image
        {
            // Returns the helper from the most recent alias assignment, or the one built with a
            // null alias if no alias was ever set.
            get{ return m_image;}
        }

        public SqliteVariantTableHelper Variant
        {
            get { return m_variant; }
        }

        public SqliteVariantMetadataTableHelper VariantMetadata
        {
            get { return m_variantMetadata; }
        }

        public SqliteProcessHistoryTableHelper ProcessHistory
        {
            get { return m_processHistory; }
        }
    }
}
