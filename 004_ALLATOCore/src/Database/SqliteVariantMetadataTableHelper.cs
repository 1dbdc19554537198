/*
 * Describes the per-variant metadata table: each public property holds one column of
 * ZVARIANTMETADATA, built in InitializeProperties from its column name and DbType. The constructor
 * only passes an optional alias to the base class. Most columns are String, and the only other
 * types are the Int64 variant reference and the Int32 rating and label. Several property names
 * differ from their column names, so schema work should match the column strings given to Column.
 */
using System.Data;

namespace ALLATO.Core.Database
{
    /// <summary>
    /// The variant metadata table (ZVARIANTMETADATA), one row per variant.
    /// </summary>
    public class SqliteVariantMetadataTableHelper : SqliteBaseTableHelper
    {
        /// <summary>
        /// ZVARIANT is an Int64, the same type as the variant table's Z_PK.
        /// </summary>
        public SqliteColumn Variant { get; private set; }
        public SqliteColumn Rating { get; private set; }
        /// <summary>
        /// ColorTag reads ZBASIC_LABEL as an Int32 code.
        /// </summary>
        public SqliteColumn ColorTag { get; private set; }
        public SqliteColumn Keywords { get; private set; }
        public SqliteColumn Creator { get; private set; }
        public SqliteColumn CreatorsJobTitle { get; private set; }
        /// <summary>
        /// The property Adress reads the ZCONTACT_ADDRESS column.
        /// </summary>
        public SqliteColumn Adress { get; private set; }
        public SqliteColumn City { get; private set; }
        public SqliteColumn StateProvince { get; private set; }
        public SqliteColumn PostalCode { get; private set; }
        public SqliteColumn Country { get; private set; }
        public SqliteColumn Phones { get; private set; }
        public SqliteColumn Emails { get; private set; }
        public SqliteColumn Websites { get; private set; }
        public SqliteColumn Headline { get; private set; }
        public SqliteColumn Description { get; private set; }
        /// <summary>
        /// IPTCSubject reads ZCONTENT_SUBJECTCODE, and IPTCScene reads ZIMAGE_SCENE.
        /// </summary>
        public SqliteColumn IPTCSubject { get; private set; }
        public SqliteColumn IntellectualGenre { get; private set; }
        public SqliteColumn IPTCScene { get; private set; }
        public SqliteColumn Location { get; private set; }
        /// <summary>
        /// The ZIMAGE_ columns are separate from the ZCONTACT_ ones: City and Country read the
        /// contact address, ImageCity and ImageCountry the image location.
        /// </summary>
        public SqliteColumn ImageCity { get; private set; }
        public SqliteColumn ImageCountry { get; private set; }
        public SqliteColumn ISOCountryCode { get; private set; }
        /// <summary>
        /// Title and the other status fields come from ZSTATUS_ columns, and RightsUsageTerms reads
        /// ZSTATUS_USAGETERMS.
        /// </summary>
        public SqliteColumn Title { get; private set; }
        public SqliteColumn JobIdentifier { get; private set; }
        public SqliteColumn Instructions { get; private set; }
        public SqliteColumn Source { get; private set; }
        public SqliteColumn RightsUsageTerms { get; private set; }
        public SqliteColumn GettyOriginalFilename { get; private set; }
        public SqliteColumn GettyParentMEID { get; private set; }

        /// <summary>
        /// With the default null, no alias reaches the base class.
        /// </summary>
        public SqliteVariantMetadataTableHelper(string argTableAlias = null)
            : base(argTableAlias)
        {
        }

        protected override void InitializeProperties()
        {
            // The table name is assigned before any column is created.
            Name = "ZVARIANTMETADATA";
            Variant = Column("ZVARIANT", DbType.Int64);
            Rating = Column("ZBASIC_RATING", DbType.Int32);
            ColorTag = Column("ZBASIC_LABEL", DbType.Int32);
            Keywords = Column("ZCONTENT_KEYWORDS", DbType.String);
            Creator = Column("ZCONTACT_CREATOR", DbType.String);
            CreatorsJobTitle = Column("ZCONTACT_CREATORSTITLE", DbType.String);
            Adress = Column("ZCONTACT_ADDRESS", DbType.String);
            City = Column("ZCONTACT_CITY", DbType.String);
            StateProvince = Column("ZCONTACT_STATE_PROVINCE", DbType.String);
            PostalCode = Column("ZCONTACT_POSTALCODE", DbType.String);
            Country = Column("ZCONTACT_COUNTRY", DbType.String);
            Phones = Column("ZCONTACT_PHONES", DbType.String);
            Emails = Column("ZCONTACT_EMAILS", DbType.String);
            Websites = Column("ZCONTACT_WEBSITES", DbType.String);
            Headline = Column("ZCONTENT_HEADLINE", DbType.String);
            Description = Column("ZCONTENT_DESCRIPTION", DbType.String);
            IPTCSubject = Column("ZCONTENT_SUBJECTCODE", DbType.String);
            IntellectualGenre = Column("ZIMAGE_INTELLECTUALGENRE", DbType.String);
            IPTCScene = Column("ZIMAGE_SCENE", DbType.String);
            Location = Column("ZIMAGE_LOCATION", DbType.String);
            ImageCity = Column("ZIMAGE_CITY", DbType.String);
            ImageCountry = Column("ZIMAGE_COUNTRY", DbType.String);
            ISOCountryCode = Column("ZIMAGE_ISOCOUNTRYCODE", DbType.String);
            Title = Column("ZSTATUS_TITLE", DbType.String);
            JobIdentifier = Column("ZSTATUS_JOBIDENTIFIER", DbType.String);
            Instructions = Column("ZSTATUS_INSTRUCTIONS", DbType.String);
            Source = Column("ZSTATUS_SOURCE", DbType.String);
            RightsUsageTerms = Column("ZSTATUS_USAGETERMS", DbType.String);
            GettyOriginalFilename = Column("ZGETTY_ORIGINALFILENAME", DbType.String);
            GettyParentMEID = Column("ZGETTY_PARENTMEID", DbType.String);
        }
    }
}
