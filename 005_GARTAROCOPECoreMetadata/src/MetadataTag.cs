/*
 * Holds one metadata tag: an ID, a value type and a fixed number of values. String tags keep their
 * values in a string array. Every other type packs its values into one byte buffer of GetDataSize
 * times Count bytes, with each value at its index times its size. The typed SetValue overloads
 * first check the declared type, then convert the number to bytes with BitConverter, and write
 * them through the private byte-array SetValue, which checks the index.
 */
using System;
using System.Linq;

namespace GARTARO.COPE.Core.Metadata
{
    public class MetadataTag
    {
        private byte[] m_data;
        private string[] m_stringData;

        #region CONSTRUCTORS
        /// <summary>
        /// Count fixes the capacity for the tag's whole life. Example: Rational with count 3
        /// allocates 24 bytes, while a String tag with count 2 gets two null entries and an empty
        /// byte buffer. A negative count throws when the array is created.
        /// </summary>
        public MetadataTag(uint tagId, DataType dataType, int count)
        {
            TagId = tagId;
            Type = dataType;
            Count = count;
            if (Type == DataType.String)
            {
                m_stringData = new string[Count];
                m_data = new byte[0];
            }
            else
            {
                m_data = new byte[GetDataSize(Type) * Count];
                m_stringData = new string[0];
            }
        }
        #endregion

        #region GETTERS
        public uint TagId
        {
            get;
            private set;
        }

        public DataType Type
        {
            get;
            private set;
        }

        public int Count
        {
            get;
            private set;
        }

        public byte[] Data
        {
            get
            {
                // Returns a copy, so writing to the result does not change the tag. For String
                // tags it is empty.
                return m_data.ToArray();
            }
        }

        public string[] StringData
        {
            get
            {
                // Also a copy. Entries never set stay null, and for non-string tags the array is
                // empty.
                return m_stringData.ToArray();
            }
        }
        #endregion

        #region SETTERS
        /// <summary>
        /// Only valid for DataType.Rational(3)
        /// </summary>
        public void SetValue(uint numerator, uint denominator, int index)
        {
            ValidateType(DataType.Rational);
            // The numerator's 4 bytes come first and the denominator's 4 follow, both in the
            // machine's byte order, filling the 8-byte slot at index.
            SetValue(BitConverter.GetBytes(numerator).Concat(
                BitConverter.GetBytes(denominator)).ToArray(), index);
        }

        /// <summary>
        /// Only valid for DataType.SRational(4)
        /// </summary>
        public void SetValue(int numerator, int denominator, int index)
        {
            ValidateType(DataType.SRational);
            SetValue(BitConverter.GetBytes(numerator).Concat(
                BitConverter.GetBytes(denominator)).ToArray(), index);
        }

        /// <summary>
        /// Only valid for DataType.Long(2)
        /// </summary>
        public void SetValue(uint value, int index)
        {
            // C# picks the overload by the argument's static type, so a uint argument lands here
            // and fails validation unless the tag is Long. Pass a ushort for Short, a byte for
            // Byte, and an int for SLong.
            ValidateType(DataType.Long);
            SetValue(BitConverter.GetBytes(value), index);
        }

        /// <summary>
        /// Only valid for DataType.SLong(5)
        /// </summary>
        public void SetValue(int value, int index)
        {
            ValidateType(DataType.SLong);
            SetValue(BitConverter.GetBytes(value), index);
        }

        /// <summary>
        /// Only valid for DataType.Short(1)
        /// </summary>
        public void SetValue(ushort value, int index)
        {
            ValidateType(DataType.Short);
            SetValue(BitConverter.GetBytes(value), index);
        }

        /// <summary>
        /// Only valid for DataType.Byte(0) and DataType.Undefined(6)
        /// </summary>
        public void SetValue(byte value, int index)
        {
            ValidateType(DataType.Byte, DataType.Undefined);
            SetValue(new byte[] { value }, index);
        }

        /// <summary>
        /// Only valid for DataType.String(7)
        /// </summary>
        public void SetValue(string value, int index)
        {
            ValidateType(DataType.String);
            // The string array bounds the index itself: outside 0 to Count - 1 the access throws
            // IndexOutOfRangeException, the same exception ValidateIndex raises for byte data.
            m_stringData[index] = value;
        }

        /// <summary>
        /// Returns on the first type that matches. With no match it throws ArgumentException, and
        /// since every public SetValue validates first, nothing has been written by then.
        /// </summary>
        private void ValidateType(params DataType[] types)
        {
            foreach (var type in types)
            {
                if (Type == type)
                {
                    return;
                }
            }

            throw new ArgumentException("Invalid data type");
        }

        private void ValidateIndex(int index)
        {
            if (Count <= index || index < 0)
            {
                throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// Writes value's bytes starting at index times the element size. Example: a Short tag at
        /// index 2 writes 2 bytes at offsets 4 and 5.
        /// </summary>
        private void SetValue(byte[] value, int index)
        {
            ValidateIndex(index);

            var dataIndex = index * GetDataSize(Type);
            for (int j = 0; j < value.Count(); j++)
            {
                m_data[dataIndex + j] = value[j];
            }
        }
        #endregion

        public enum DataType
        {
            Byte = 0,
            Short = 1,
            Long = 2,
            Rational = 3,
            SRational = 4,
            SLong = 5,
            Undefined = 6,
            String = 7,

            // The names of the EXIF tag types in the WIC codec's terms.
            WTS_EXIFTAG_TYPE_EXIF_BYTE = Byte,
            WTS_EXIFTAG_TYPE_EXIF_SHORT = Short,
            WTS_EXIFTAG_TYPE_EXIF_LONG = Long,
            WTS_EXIFTAG_TYPE_EXIF_RATIONAL = Rational,
            WTS_EXIFTAG_TYPE_EXIF_SIGNED_RATIONAL = SRational,
            WTS_EXIFTAG_TYPE_EXIF_SIGNED_LONG = SLong,
            WTS_EXIFTAG_TYPE_UNDEFINED = Undefined,
            WTS_EXIFTAG_TYPE_NUL_TTERMINATED_ASCII_STRING = String
        }

        /// <summary>
        /// Byte size of one value. String, and any other type not listed, returns 1.
        /// </summary>
        private static int GetDataSize(DataType type)
        {
            switch (type)
            {
                case DataType.Byte:
                case DataType.Undefined:
                    return 1;
                case DataType.Short:
                    return 2;
                case DataType.Long:
                case DataType.SLong:
                    return 4;
                case DataType.Rational:
                case DataType.SRational:
                    return 8;
            }
            return 1;
        }
    }
}
