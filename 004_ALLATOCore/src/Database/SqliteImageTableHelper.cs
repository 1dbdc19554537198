/*
 * Describes the image table column by column: each public property holds one column of ZIMAGE,
 * built in InitializeProperties from its column name and the DbType given for it. The constructor
 * only hands an optional table alias to the base class. The table name and every column come from
 * the override. The setters are private, so nothing outside this class can replace a column.
 */
using System.Data;

namespace ALLATO.Core.Database
{
    /// <summary>
    /// The image table (ZIMAGE) and the columns that filters and sorting read.
    /// </summary>
    public class SqliteImageTableHelper : SqliteBaseTableHelper
    {
        /// <summary>
        /// Z_PK is an Int64, the same type as the variant table's Image column.
        /// </summary>
        public SqliteColumn PrimaryKey { get; private set; }
        public SqliteColumn Displayname { get; private set; }
        public SqliteColumn Width { get; private set; }
        public SqliteColumn Height { get; private set; }
        /// <summary>
        /// The property names do not always repeat the column names (Date reads ZEXP_DATE), so
        /// match against the column strings, not the property names.
        /// </summary>
        public SqliteColumn Date { get; private set; }
        public SqliteColumn Aperture { get; private set; }
        public SqliteColumn ShutterSpeed { get; private set; }
        public SqliteColumn FocalLength { get; private set; }
        public SqliteColumn ISOSpeedRating { get; private set; }
        public SqliteColumn ExposureCompensation { get; private set; }
        public SqliteColumn FlashCompensation { get; private set; }
        public SqliteColumn DriveMode { get; private set; }
        public SqliteColumn ExposureMode { get; private set; }
        public SqliteColumn ExposureProgram { get; private set; }
        public SqliteColumn FlashMode { get; private set; }
        public SqliteColumn MeteringMode { get; private set; }
        public SqliteColumn WhiteBalance { get; private set; }
        public SqliteColumn Cameramake { get; private set; }
        public SqliteColumn Cameramodel { get; private set; }
        public SqliteColumn Cameraowner { get; private set; }
        public SqliteColumn CameraSerial { get; private set; }
        public SqliteColumn Lens { get; private set; }
        public SqliteColumn Filesize { get; private set; }
        public SqliteColumn MultiShotSequenceId { get; private set; }
        public SqliteColumn MultiShotType { get; private set; }
        public SqliteColumn MultiShotCount { get; private set; }
        public SqliteColumn MultiShotTotal { get; private set; }

        /// <summary>
        /// With the default null, no alias reaches the base class.
        /// </summary>
        public SqliteImageTableHelper(string argTableAlias = null)
            : base(argTableAlias)
        {
        }

        protected override void InitializeProperties()
        {
            // The table name is assigned before any column is created.
            Name = "ZIMAGE";
            PrimaryKey = Column("Z_PK", DbType.Int64);
            Displayname = Column("ZDISPLAYNAME", DbType.String);
            Width = Column("ZWIDTH", DbType.Int32);
            Height = Column("ZHEIGHT", DbType.Int32);
            Date = Column("ZEXP_DATE", DbType.DateTime);
            Aperture = Column("ZEXP_APERTURE", DbType.Double);
            ShutterSpeed = Column("ZEXP_SHUTTERSPEED", DbType.Double);
            FocalLength = Column("ZEXP_FOCALLENGTH", DbType.Double);
            // ISO is an Int32, while the aperture, shutter, focal length and both compensation
            // columns are Double.
            ISOSpeedRating = Column("ZEXP_ISO", DbType.Int32);
            ExposureCompensation = Column("ZEXP_EXPOSURECOMPENSATION", DbType.Double);
            FlashCompensation = Column("ZEXP_FLASHCOMPENSATION", DbType.Double);
            // The mode and white balance columns are Int32 codes; nothing in this class says what
            // each code means.
            DriveMode = Column("ZEXP_DRIVEMODE", DbType.Int32);
            ExposureMode = Column("ZEXP_EXPOSUREMODE", DbType.Int32);
            ExposureProgram = Column("ZEXP_EXPOSUREPROG", DbType.Int32);
            FlashMode = Column("ZEXP_FLASHMODE", DbType.Int32);
            MeteringMode = Column("ZEXP_METERINGMODE", DbType.Int32);
            WhiteBalance = Column("ZEXP_WHITEBALANCE", DbType.Int32);
            // The camera make, model, owner, serial and lens columns are all read as String.
            Cameramake = Column("ZCAMERA_MAKE", DbType.String);
            Cameramodel = Column("ZCAMERA_MODEL", DbType.String);
            Cameraowner = Column("ZCAMERA_OWNER", DbType.String);
            CameraSerial = Column("ZCAMERA_SERIAL", DbType.String);
            Lens = Column("ZCAMERA_LENS", DbType.String);
            // The file size is Int64, while Width and Height are Int32.
            Filesize = Column("ZFILE_SIZE", DbType.Int64);
            // The multi-shot sequence id is a String; the type, count and total are Int32.
            MultiShotSequenceId = Column("ZMULTISHOT_SEQUENCEID", DbType.String);
            MultiShotType = Column("ZMULTISHOT_TYPE", DbType.Int32);
            MultiShotCount = Column("ZMULTISHOT_COUNT", DbType.Int32);
            MultiShotTotal = Column("ZMULTISHOT_TOTAL", DbType.Int32);
        }
    }
}
