using System;
using System.Data;

namespace ALLATO.Core.ModelEntities.Persistency
{
    /// <summary>
    /// Maps one variant property to its database column, its DbType and the SQL column type derived
    /// from that DbType.
    /// </summary>
    internal class VariantFieldInfo
    {
        /// <summary>
        /// Flag or flags OR-ed into the layer data whenever this field has a non-NULL value in the
        /// row.
        /// </summary>
        public readonly VariantSettings.LensLayerSettingsAffectingCurves
                            LayerSettingsAffectingCurves;

        public string VariantPropertyName { get; protected set; }

        public string DatabaseKey { get; protected set; }

        public DbType Type { get; protected set; }

        public string DatabaseType { get; protected set; }

        public bool IsSupportedInLocalAdjustmentsLayers { get; protected set; }

        /// <summary>
        /// The final argument defaults to None, so most fields contribute no curve flags.
        /// </summary>
        public VariantFieldInfo( string argDatabaseKey
                               , string argVariantPropertyName
                               , DbType argType
                               , bool argIsSupportedInLocalAdjustmentsLayers
                               , VariantSettings.LensLayerSettingsAffectingCurves argSpecialProperty = VariantSettings
                                     .LensLayerSettingsAffectingCurves.None )
        {
            LayerSettingsAffectingCurves = argSpecialProperty;
            DatabaseKey = argDatabaseKey;
            VariantPropertyName = argVariantPropertyName;
            Type = argType;
            IsSupportedInLocalAdjustmentsLayers = argIsSupportedInLocalAdjustmentsLayers;

            // DatabaseType is derived only from Type. Boolean becomes "BOOLEAN", Single becomes
            // "FLOAT", the Int16, Int32 and Int64 types become "INTEGER", and every other type,
            // String included, becomes "VARCHAR".
            switch (Type)
            {
                case DbType.Boolean:
                    DatabaseType = "BOOLEAN";
                    break;
                case DbType.Single:
                    DatabaseType = "FLOAT";
                    break;
                case DbType.String:
                    DatabaseType = "VARCHAR";
                    break;
                case DbType.Int16:
                case DbType.Int32:
                case DbType.Int64:
                    DatabaseType = "INTEGER";
                    break;
                default:
                    DatabaseType = "VARCHAR";
                    break;
            }
        }
    }
}
