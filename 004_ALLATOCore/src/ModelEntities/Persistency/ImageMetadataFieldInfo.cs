using System;

namespace ALLATO.Core.ModelEntities.Persistency
{
    internal class ImageMetadataFieldInfo : MetadataFieldInfo
    {
        /// <summary>
        /// Image fields always load both the model property and the info block key.
        /// </summary>
        public ImageMetadataFieldInfo(string infoblockKey,
            string columnName = null, TypeCode type = TypeCode.DBNull, object defaultVal = null)
            : base(infoblockKey, columnName, type, defaultVal)
            => LoadBothModelAndInfoBlockKeys = true;
    }
}
