/*
 * Describes how one info block metadata key is stored in a database column, and moves that value
 * between the database, a property set, an image and a variant. The constructor derives the column
 * name, the value type and the SQL column type from the key, and these read-only fields then steer
 * every conversion. LoadMetadataIntoPropertySet writes a database value into a property set under
 * either the info block key or the mapped model property name. GetMetadataToPersistFromImage and
 * GetVariantMetadataValue produce the value to store, with dates turned into a number through
 * Date2Single. The search-condition builder reads DatabaseKey and DatabaseType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALLATO.Core.Filters;
using ALLATO.Framework;
using ALLATO.ModelEntities;
using ALLATO.ModelEntities.Filters;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Persistency
{
    internal class MetadataFieldInfo
    {
        /// <summary>
        /// Column name: the given column name, or Z followed by the key from its sixth character
        /// on.
        /// </summary>
        public readonly string DatabaseKey;
        /// <summary>
        /// One of the four constants below, chosen from the value type; date values are stored as
        /// FLOAT.
        /// </summary>
        public readonly string DatabaseType;
        private readonly string m_infoBlockKey;
        private readonly TypeCode m_type;
        /// <summary>
        /// Model property name mapped to the info block key in VariantMetadataMapper, or null when
        /// the key has no mapping; HasModelProperty and GetVariantMetadataValue depend on it.
        /// </summary>
        private readonly string m_modelPropertyString;

        public const string INTEGER = "INTEGER";
        public const string BOOLEAN = "BOOLEAN";
        public const string VARCHAR = "VARCHAR";
        public const string FLOAT = "FLOAT";

        /// <summary>
        /// Selects which name LoadMetadataIntoPropertySet uses as the property set key.
        /// </summary>
        public enum KeyChoice
        {
            InfoBlockKey,
            ModelPropertyString,
        }

        /// <summary>
        /// Fallback for integer fields when the database value can't be read. It must be boxed as
        /// the field's exact integer type, because it is unboxed with that type's cast.
        /// </summary>
        private readonly object m_defaultValue;

        public bool HasModelProperty => m_modelPropertyString != null;

        /// <summary>
        /// A field loaded under its info block key as well as under its model property.
        /// </summary>
        public bool LoadBothModelAndInfoBlockKeys { get; protected set; }

        public bool IsMatchForInfoBlockKey(string argString)
        {
            return m_infoBlockKey == argString;
        }

        /// <summary>
        /// Keys of six characters or fewer leave every field at its default. Example: key IB_F_ABC
        /// with no column or type given yields DatabaseKey ZABC, type Single from the character at
        /// index 3, and DatabaseType FLOAT.
        /// </summary>
        public MetadataFieldInfo(String infoblockKey, String columnName = null, TypeCode type = TypeCode.DBNull, object defaultVal = null)
        {
            m_defaultValue = defaultVal;
            if (infoblockKey.Length > 6)
            {
                m_infoBlockKey = infoblockKey;
                VariantMetadataMapper.MetaDataPropertiesToVariantMap.TryGetValue(m_infoBlockKey, out m_modelPropertyString);

                if (columnName == null)
                {
                    DatabaseKey = "Z" + infoblockKey.Substring(5);
                }
                else
                {
                    DatabaseKey = columnName;
                }

                // TypeCode.DBNull is the parameter's default and means no type was given, so the
                // type is read from the key.
                if (type == TypeCode.DBNull) // Types can be given explicitly
                {
                    switch (infoblockKey[3]) // "IB_XXX"
                    {
                        case 'I': m_type = TypeCode.Int64;
                            break;
                        case 'B': m_type = TypeCode.Boolean;
                            break;
                        case 'S': m_type = TypeCode.String;
                            break;
                        case 'F': m_type = TypeCode.Single;
                            break;
                        // A type letter other than I, B, S or F throws, and so does an explicit
                        // type not handled by the next switch.
                        default: throw new ArgumentException("Unknown format");
                    }
                }
                else
                {
                    m_type = type;
                }

                switch (m_type)
                {
                    case TypeCode.Int16:
                    case TypeCode.Int32:
                    case TypeCode.Int64:
                        DatabaseType = INTEGER;
                        break;
                    case TypeCode.Boolean:
                        DatabaseType = BOOLEAN;
                        break;
                    case TypeCode.String:
                        DatabaseType = VARCHAR;
                        break;
                    case TypeCode.Single:
                    case TypeCode.DateTime: // Store as floating point number
                        DatabaseType = FLOAT;
                        break;
                    default: throw new ArgumentException("Unknown format");
                }
            }
        }

        public void LoadMetadataIntoPropertySet(
            [NotNull] IPropertySet argDestination,
            [CanBeNull] object argDbValue, KeyChoice argKeyChoice)
        {
            // With ModelPropertyString chosen for a key that has no mapping, the key is null.
            var key = argKeyChoice == KeyChoice.InfoBlockKey ? m_infoBlockKey : m_modelPropertyString;
            switch (m_type)
            {
                // Integer fields fall back through GetInt to the default value, or to -1 when none
                // was given.
                case TypeCode.Int16:
                    // ReSharper disable once PossibleNullReferenceException
                    var val = (short) PersistencyLayerCommandsBase.GetInt(argDbValue, m_defaultValue != null ? (short) m_defaultValue : -1);
                    argDestination.SetValue(key, val);
                    break;
                case TypeCode.Int32:
                    var valInt32 = (int) PersistencyLayerCommandsBase.GetInt(argDbValue, m_defaultValue != null ? (int) m_defaultValue : -1);
                    // ReSharper disable once PossibleNullReferenceException
                    argDestination.SetValue(key, valInt32);
                    break;
                case TypeCode.Int64:
                    var valInt64 = PersistencyLayerCommandsBase.GetInt(argDbValue, m_defaultValue != null ? (long) m_defaultValue : -1);
                    // ReSharper disable once PossibleNullReferenceException
                    argDestination.SetValue(key, valInt64);
                    break;
                case TypeCode.Single:
                    var floatVal = PersistencyLayerCommandsBase.GetFloat(argDbValue);
                    // ReSharper disable once PossibleNullReferenceException
                    argDestination.SetValue(key, floatVal);
                    break;
                case TypeCode.Boolean:
                    var boolVal = PersistencyLayerCommandsBase.GetBool(argDbValue);
                    // ReSharper disable once PossibleNullReferenceException
                    argDestination.SetValue(key, boolVal);
                    break;
                // A date that can't be read is logged and nothing is written, so the property set
                // keeps any earlier value under the key.
                case TypeCode.DateTime:
                    var date = PersistencyLayerCommandsBase.GetNullableDate(argDbValue);
                    if (date != null)
                    {
                        // ReSharper disable once PossibleNullReferenceException
                        argDestination.SetValue(key, date.Value);
                    }
                    else
                    {
                        Log.LogLineAndDebugFail("GetValueFromSourceAndSetToPropertySet error: !date.HasValue " + key);
                    }
                    break;
                // String fields and any other type without its own case are stored as text.
                default:
                    var strVal = PersistencyLayerCommandsBase.GetString(argDbValue);
                    // These list-valued properties are stored under the string-representation key
                    // of the property rather than the property itself; GetVariantMetadataValue
                    // writes them from the list.
                    if (key == "Keywords" ||
                        key == "IptcSupplementalCategories" ||
                        key == "IptcImageSceneProperty" ||
                        key == "IptcContentSubjectCode" ||
                        key == "IptcGettyPersonality")
                    {
                        // Example: stored text "a; b; c" goes in as that string under the
                        // string-representation key and as the list a, b, c under the property
                        // itself; empty entries are dropped.
                        var propertyString = VariantPropertyStrings.GetCorrespondingPropertyStringRepFromProperty(key);
                        argDestination.SetValue(propertyString, strVal);
                        // The list too (its items joined by "; " in the text form), which the variant reads.
                        argDestination.SetValue(key, (IReadOnlyList<string>)strVal.Split(new[] { "; " }, StringSplitOptions.RemoveEmptyEntries).ToList().AsReadOnly());
                    }
                    else
                    {
                        argDestination.SetValue(key, strVal);
                    }

                    break;
            }
        }

        /// <summary>
        /// Reads the value under the info block key, typed by the field type, and a missing value
        /// gives null. Int16 is read as an int, strings go through Image.ConvertToStringRep, and
        /// dates become a number through Date2Single to match the FLOAT column.
        /// </summary>
        [CanBeNull]
        public object GetMetadataToPersistFromImage([NotNull]IImage argImage)
        {
            switch (m_type)
            {
                case TypeCode.Int16:
                case TypeCode.Int32:
                    if (!argImage.TryGetMetaDataValueTyped(m_infoBlockKey, out int intVal))
                    {
                        return null;
                    }
                    return intVal;
                case TypeCode.Int64:
                    if (!argImage.TryGetMetaDataValueTyped(m_infoBlockKey, out long longVal))
                    {
                        return null;
                    }
                    return longVal;
                case TypeCode.Boolean:
                    if (!argImage.TryGetMetaDataValueTyped(m_infoBlockKey, out bool boolVal))
                    {
                        return null;
                    }
                    return boolVal;
                case TypeCode.String:
                    if (!argImage.TryGetMetaDataValueTyped(m_infoBlockKey, out object image))
                    {
                        return null;
                    }
                    return Image.ConvertToStringRep(image);
                case TypeCode.DateTime:
                    var dateVal = argImage.TryGetMetaDataValueTyped(m_infoBlockKey, out DateTime dt)
                        ? PersistencyLayerCommandsBase.Date2Single(dt)
                        : (double?)null;
                    return dateVal;
                case TypeCode.Single:
                    if (!argImage.TryGetMetaDataValueTyped(m_infoBlockKey, out float floatVal))
                    {
                        return null;
                    }
                    return floatVal;
                // A field built from a key of six characters or fewer has TypeCode.Empty and
                // throws here.
                default: throw new ArgumentException("Unknown format");
            }
        }

        /// <summary>
        /// For mapped fields other than Aperture and FocalLength, the value comes from the property
        /// set under the model property name. A mapped field whose property is absent returns null
        /// with no further lookup, because alreadyQueried is set either way. Any other field tries
        /// the property set under the info block key, then the image's metadata string.
        /// </summary>
        [CanBeNull]
        public object GetVariantMetadataValue([NotNull] IPersistencyVariant variant, [NotNull] IReadOnlyPropertySet pps)
        {
            object metaValue = null;
            bool alreadyQueried = false;
            if (m_modelPropertyString != null && m_modelPropertyString != "Aperture"
                                              && m_modelPropertyString != "FocalLength")
            {
                if (pps.Contains(m_modelPropertyString))
                {
                    switch (m_type)
                    {
                        case TypeCode.String:
                            if (m_modelPropertyString == "Keywords"
                                || m_modelPropertyString == "IptcSupplementalCategories"
                                || m_modelPropertyString == "IptcGettyPersonality"
                                || m_modelPropertyString == "IptcImageSceneProperty"
                                || m_modelPropertyString == "IptcContentSubjectCode")
                            {
                                // The list itself, in its text form (the text form read with it is not kept when the list changes).
                                metaValue = Image.ConvertToStringRep(pps.GetValueUntyped(m_modelPropertyString));
                            }
                            else
                            {
                                metaValue = pps.GetValue<string>(m_modelPropertyString);
                            }
                            break;
                        case TypeCode.Boolean:
                            metaValue = pps.GetValue<bool>(m_modelPropertyString);
                            break;
                        case TypeCode.Int16:
                        case TypeCode.Int32:
                        case TypeCode.Int64:
                            // All integer widths are read as int here.
                            metaValue = pps.GetValue<int>(m_modelPropertyString);
                            break;
                        case TypeCode.Single:
                            metaValue = pps.GetValue<float>(m_modelPropertyString);
                            break;
                        // Uses the same conversion as persisting from an image, so both paths
                        // store the same number for a date.
                        case TypeCode.DateTime:
                            metaValue =
                                PersistencyLayerCommandsBase.Date2Single(
                                    pps.GetValue<DateTime>(m_modelPropertyString));
                            break;
                        default: throw new ArgumentOutOfRangeException();
                    }
                }

                alreadyQueried = true;
            }

            // This fallback yields the image's value as a string, whatever the field type.
            if (!alreadyQueried && !pps.TryGetValue(m_infoBlockKey, out metaValue))
            {
                metaValue = ((ICoreImage) ((IVariant) variant).Image).GetMetaDataValueString(m_infoBlockKey);
            }

            return metaValue;
        }
    }
}
