/*
 * Stores typed values in per-array slot tables addressed by 64-bit property keys, each packing 16
 * bits of user data (bits 48-63), an array number (40-47), a per-subclass signature byte (32-39)
 * and a single set bit for the slot (0-31). A subclass supplies one IArrayInfo descriptor per
 * array and its PropertySignature; GeneratePropertySignature must run before GeneratePropertyKey,
 * which rejects signatures not yet issued. Each array's container is created on its first SetValue
 * and dropped when Clear empties it, while m_setPropertiesBuckets records which slots hold values.
 * MultiPropertyKey sets mirror that bitmask layout, so bulk queries and Difference work array by
 * array with bitwise AND.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace ALLATO.Framework.Collections
{
	public abstract partial class DedicatedStorage
	{
		/// <summary>
		/// Exposes both signatures as properties; the formatted message puts the given value first
		/// and the expected one second, the reverse of the constructor's argument order.
		/// </summary>
		public class SignatureMismatchException : Exception
		{
			public SignatureMismatchException(ulong argExpectedSignature, ulong argGivenSignature, string argMessage)
				: base(string.Format("ERROR : Given signature ({0}) is different than expected value ({1}). {2}", argGivenSignature, argExpectedSignature, argMessage ?? string.Empty))
			{
				this.m_expectedSignature = argExpectedSignature;
				this.m_givenSignature    = argGivenSignature;
			}
			private readonly ulong m_expectedSignature, m_givenSignature;

			public ulong ExpectedSignature { get { return this.m_expectedSignature; } }
			public ulong GivenSignature { get { return this.m_givenSignature; } }
		}

		/// <summary>
		/// Zero never passes IsKeyValid, which requires a key greater than zero.
		/// </summary>
		public const ulong INVALID_KEY_VALUE = 0;

		/// <summary>
		/// The four masks do not overlap and together cover all 64 bits, so every key splits
		/// cleanly into its fields.
		/// </summary>
		private const ulong c_maskUserData          = 0xFFFF000000000000;
		private const ulong c_maskIndexData         = 0x00000000FFFFFFFF;
		private const ulong c_maskArrayNumberData   = 0x0000FF0000000000;
		private const ulong c_maskPropertySignature = 0x000000FF00000000;
		private const int c_userDataOffset        = 48;
		private const int c_arrayNumberDataOffset = 40;
		private const int c_signatureDataOffset   = 32;

		/// <summary>
		/// 32 slots per array matches the 32 bits of each uint bucket in m_setPropertiesBuckets and
		/// in multi-keys.
		/// </summary>
		protected const byte MAX_ARRAY_CAPACITY = 32;
		/// <summary>
		/// 256 arrays is the full range of the one-byte array number field.
		/// </summary>
		protected const int MAX_ARRAYS_COUNT    = 256;

		/// <summary>
		/// One container per descriptor, null until SetValue first writes to that array.
		/// </summary>
		private readonly IArrayContainer[] m_arrays;
		private readonly IArrayInfo[] m_clustersData;
		/// <summary>
		/// Bit n of entry a is set while slot n of array a holds a value; a zero entry means that
		/// array holds nothing.
		/// </summary>
		private readonly uint[] m_setPropertiesBuckets;
		/// <summary>
		/// Counts the non-null entries of m_arrays; IsEmpty reports whether it is zero.
		/// </summary>
		private int m_aliveArraysCount;

		/// <summary>
		/// Volatile, so a Seal on one thread is seen by later IsSealed reads on other threads.
		/// </summary>
		private volatile bool m_isSealed;
		/// <summary>
		/// Shared by every subclass, so each GeneratePropertySignature call across all storage
		/// types takes the next counter value.
		/// </summary>
		private static int s_lastAssignedPropertySignature;

		/// <summary>
		/// Compared with a key's masked signature bits, so it must contain only bits 32-39 for any
		/// key to validate.
		/// </summary>
		protected abstract ulong PropertySignature { get; }

		/// <summary>
		/// Both per-array tables are sized to the descriptor count, so array numbers in keys must
		/// stay below argClustersData.Length.
		/// </summary>
		protected DedicatedStorage(IArrayInfo[] argClustersData, bool argInitializeAsSealed)
		{
			this.m_isSealed = argInitializeAsSealed;
			this.m_clustersData = argClustersData;
			this.m_arrays = new IArrayContainer[argClustersData.Length];
			this.m_setPropertiesBuckets = new uint[argClustersData.Length];
		}
		/// <summary>
		/// Copying is refused: this constructor throws NotSupportedException.
		/// </summary>
		protected DedicatedStorage(DedicatedStorage argOther)
		{
			throw new NotSupportedException();
		}

		public bool IsSealed { get { return m_isSealed; } }

		/// <summary>
		/// After this call SetValue and Clear throw InvalidOperationException and CanSetValuesFrom
		/// returns false.
		/// </summary>
		public void Seal()
		{
			this.m_isSealed = true;
		}

		/// <summary>
		/// An empty key set, or one built for another signature, yields false without reading the
		/// buckets.
		/// </summary>
		public bool IsAnyValueSet(MultiPropertyKey argKeys)
		{
			if (argKeys.PropertiesCount == 0)
				return false;
			var mpk = ((MultiPropertyKeyPrivate)argKeys);
			return mpk.PropertySignature == this.PropertySignature && CoreIsAnyValueSet(mpk);
		}
		/// <summary>
		/// Scans only the key's array range and returns true at the first bucket sharing a bit with
		/// the stored set bits, e.g. key bucket 0b0110 against stored 0b0100.
		/// </summary>
		protected virtual bool CoreIsAnyValueSet(MultiPropertyKey argKeys)
		{
			var mpk = ((MultiPropertyKeyPrivate)argKeys);
			for (int arrayIndex = mpk.ArrayIndexMinimum; arrayIndex <= mpk.ArrayIndexMaximum; arrayIndex++)
			{
				var propertiesBucket = mpk.PropertiesBuckets[arrayIndex];
				if (propertiesBucket > 0 && (propertiesBucket & m_setPropertiesBuckets[arrayIndex]) != 0)
					return true;
			}
			return false;
		}
		/// <summary>
		/// Also false for an empty key set, so an empty set is never reported as fully set.
		/// </summary>
		public bool AreAllValuesSet(MultiPropertyKey argKeys)
		{
			if (argKeys.PropertiesCount == 0)
				return false;
			var mpk = ((MultiPropertyKeyPrivate)argKeys);
			return mpk.PropertySignature == this.PropertySignature && CoreAreAnyValuesSet(mpk);
		}
		/// <summary>
		/// Returns false at the first array where the key's bits are not a subset of the stored
		/// bits; key 0b0110 passes against stored 0b0111 and fails against 0b0100.
		/// </summary>
		protected virtual bool CoreAreAnyValuesSet(MultiPropertyKey argKeys)
		{
			var mpk = ((MultiPropertyKeyPrivate)argKeys);
			for (int arrayIndex = mpk.ArrayIndexMinimum; arrayIndex <= mpk.ArrayIndexMaximum; arrayIndex++)
			{
				var propertiesBucket = mpk.PropertiesBuckets[arrayIndex];
				if (propertiesBucket > 0 && (propertiesBucket & m_setPropertiesBuckets[arrayIndex]) != propertiesBucket)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Returns false rather than throwing for zero or for keys of another signature.
		/// </summary>
		public bool IsValueSet(ulong argPropertyKey)
		{
			if (!this.IsKeyValid(argPropertyKey))
				return false;
			// The array number comes straight from the key, so it must be below the descriptor
			// count or the bucket lookup throws IndexOutOfRangeException.
			byte arrayNumber = (byte) ((argPropertyKey & c_maskArrayNumberData) >> c_arrayNumberDataOffset);
			// Only the low 32 bits, holding the slot's single set bit, are tested against the
			// bucket.
			int propertyKeyBinary = (int) (argPropertyKey & c_maskIndexData);
			return ((m_setPropertiesBuckets[arrayNumber] & propertyKeyBinary) != 0);
		}

		/// <summary>
		/// Yields default(T) for invalid or unset keys, so a stored default value looks the same;
		/// TryGetValue tells the two apart.
		/// </summary>
		public T GetValue<T>(ulong argProperty)
		{
			if (!this.IsKeyValid(argProperty))
				return default(T);
			if (!this.IsValueSet(argProperty))
				return default(T);

			byte arrayNumber, itemIndex;
			ReadPropertyKey(argProperty, out arrayNumber, out itemIndex);
			// T must equal the element type of the array's descriptor, otherwise the cast throws
			// InvalidCastException.
			return ((ArrayContainer<T>) this.m_arrays[arrayNumber]).Array[itemIndex];
		}
		public DedicatedStorage GetValues(params ulong[] argKeys)
		{
			return GetValues((IEnumerable<ulong>) argKeys);
		}
		/// <summary>
		/// Wraps the keys in a multi-key named after this overload and forwards it; keys of mixed
		/// signatures throw SignatureMismatchException while that set is built.
		/// </summary>
		public DedicatedStorage GetValues(IEnumerable<ulong> argKeys)
		{
			return GetValues(new MultiPropertyKeyPrivate(argKeys, "GetValues overload call"));
		}
		/// <summary>
		/// Key validity is checked inside IsValueSet; the out value stays default(TValue) whenever
		/// false is returned.
		/// </summary>
		public bool TryGetValue<TValue>(ulong argKey, out TValue argValue)
		{
			argValue = default(TValue);
			if (!this.IsValueSet(argKey))
				return false;
			byte arrayNumber, itemIndex;
			ReadPropertyKey(argKey, out arrayNumber, out itemIndex);
			argValue = ((ArrayContainer<TValue>) this.m_arrays[arrayNumber]).Array[itemIndex];
			return true;
		}

		/// <summary>
		/// Checks only sealing and matching signatures; the source's contents are not inspected.
		/// </summary>
		public bool CanSetValuesFrom(DedicatedStorage argSource)
		{
			if (this.IsSealed)
				return false;
			if (argSource.PropertySignature != this.PropertySignature)
				return false;
			return true;
		}

		/// <summary>
		/// The key is validated before sealing, so a foreign key on a sealed storage reports the
		/// key error first.
		/// </summary>
		public void SetValue<T>(ulong argProperty, T argValue)
		{
			if (!IsKeyValid(argProperty))
				throw new InvalidOperationException("ERROR : Given key does not belong to the data set");

			if (this.IsSealed)
				throw new InvalidOperationException("ERROR : Attempt to write to sealed storage");

			byte arrayNumber, itemIndex;

			ReadPropertyKey(argProperty, out arrayNumber, out itemIndex);

			// A zero bucket with a null array means this array holds no values yet, so its
			// container is created at the descriptor's design size and counted as alive.
			if (m_setPropertiesBuckets[arrayNumber] == 0 && m_arrays[arrayNumber] == null)
			{
				var cluster = m_clustersData[arrayNumber];
				m_arrays[arrayNumber] = cluster.CreateContainer(cluster.ArrayDesignSize);
				++m_aliveArraysCount;
			}

			((ArrayContainer<T>)m_arrays[arrayNumber]).Array[itemIndex] = argValue;
			// Marking the slot after the write keeps IsValueSet false if the cast or the array
			// index above throws.
			m_setPropertiesBuckets[arrayNumber] |= IndexToBinary(itemIndex);
		}
		public virtual bool IsKeyValid(ulong argKey)
		{
			return IsKeyValid(argKey, this.PropertySignature);
		}

		/// <summary>
		/// True until the first SetValue and again once Clear has emptied every array.
		/// </summary>
		public virtual bool IsEmpty { get { return this.m_aliveArraysCount == 0; } }

		/// <summary>
		/// Sealing is checked before the set test, so clearing an unset key on a sealed storage
		/// still throws.
		/// </summary>
		public void Clear<T>(ulong argProperty)
		{
			if (this.IsSealed)
				throw new InvalidOperationException("ERROR : Attempt to write to sealed storage");
			if (!this.IsValueSet(argProperty))
				return;
			if (!this.IsValueSet(argProperty))
				return;

			byte arrayNumber, itemIndex;
			ReadPropertyKey(argProperty, out arrayNumber, out itemIndex);

			// Removes the slot's bit; when it was the last one the container is released and the
			// next SetValue to this array allocates a fresh one, otherwise the slot is reset to
			// default(T) so it keeps no old value.
			this.m_setPropertiesBuckets[arrayNumber] &= ~IndexToBinary(itemIndex);
			if (m_setPropertiesBuckets[arrayNumber] == 0)
			{
				m_arrays[arrayNumber] = null;
				--m_aliveArraysCount;
			}
			else
				((ArrayContainer < T>) m_arrays[arrayNumber]).Array[itemIndex] = default(T);
		}

		/// <summary>
		/// Atomically takes the next shared counter value and moves it into the signature byte; the
		/// first call yields 1 &lt;&lt; 32, i.e. 0x0000000100000000.
		/// </summary>
		protected static ulong GeneratePropertySignature()
		{
			var id = (ulong) Interlocked.Increment(ref s_lastAssignedPropertySignature);
			return ((id << c_signatureDataOffset) & c_maskPropertySignature);
		}

		/// <summary>
		/// Also rejects zero, so INVALID_KEY_VALUE is never valid.
		/// </summary>
		private static bool IsKeyValid(ulong argKey, ulong argSignature)
		{
			// The key's signature byte must equal the given signature exactly.
			return (argKey > 0 && (argKey & c_maskPropertySignature) == argSignature);
		}
		/// <summary>
		/// Ignores the user-data bits, so keys differing only there are equal; a first key with no
		/// array, signature or slot bits equals nothing.
		/// </summary>
		public static bool KeysEqual(ulong argKey, ulong argKey2)
		{
			const ulong c_containerMask = (c_maskArrayNumberData | c_maskPropertySignature | c_maskIndexData);
			ulong meaningfulKey1 = (argKey & c_containerMask);
			if (meaningfulKey1 == 0)
				return false;
			ulong meaningfulKey2 = (argKey2 & c_containerMask);
			return (meaningfulKey1 == meaningfulKey2);
		}

		/// <summary>
		/// Example: array 2, item 5, user data 0 and signature 3 &lt;&lt; 32 give
		/// 0x0000020300000020.
		/// </summary>
		protected static ulong GeneratePropertyKey(byte argArrayNumber, byte argItemIndex, ushort argUserData, ulong argPropertySignature)
		{
			// Rejects a zero signature, one above the last issued counter value, or one with bits
			// outside 32-39.
			if (argPropertySignature == 0 || (int) (argPropertySignature >> c_signatureDataOffset) > s_lastAssignedPropertySignature || argPropertySignature != (argPropertySignature & c_maskPropertySignature))
				throw new InvalidOperationException("Attempt to register property with invalid signature has been made.");
			ulong user = argUserData;
			user <<= c_userDataOffset;
			// The item index becomes a one-hot bit; indices must stay below 32, since larger ones
			// land in the signature or array fields.
			ulong itemIndex = (((ulong)1) << (int)argItemIndex);
			ulong containerIndex = ((ulong)argArrayNumber);
			containerIndex <<= c_arrayNumberDataOffset;
			return user | containerIndex | itemIndex | argPropertySignature;
		}

		/// <summary>
		/// Lookup table for the multiply-and-shift bit-position technique; it yields the right
		/// position only for inputs with exactly one set bit.
		/// </summary>
		private static readonly byte[] s_multiplyDeBruijnBitPosition2 = { 0, 1, 28, 2, 29, 14, 24, 3, 30, 22, 20, 15, 25, 17, 4, 8, 31, 27, 13, 23, 21, 19, 16, 7, 26, 12, 18, 6, 11, 5, 10, 9 };
		/// <summary>
		/// Example: 0b1010 smears to 0b1111, the top bit is isolated as 0b1000, and the lookup
		/// returns 3.
		/// </summary>
		private static byte MostSignificantBitIndex(uint argBinaryValue)
		{
			if (argBinaryValue == 0)
				throw new ArgumentOutOfRangeException();
			// These shifts copy the highest set bit into every lower position.
			argBinaryValue |= argBinaryValue >> 1;
			argBinaryValue |= argBinaryValue >> 2;
			argBinaryValue |= argBinaryValue >> 4;
			argBinaryValue |= argBinaryValue >> 8;
			argBinaryValue |= argBinaryValue >> 16;
			return s_multiplyDeBruijnBitPosition2[(((argBinaryValue & ~(argBinaryValue >> 1)) * 0x077CB531) >> 27)];
		}
		/// <summary>
		/// x ^ (x &amp; (x - 1)) keeps only the lowest set bit; for 0b1100 that is 0b0100, so the
		/// lookup returns 2.
		/// </summary>
		private static byte LeastSignificantBitIndex(uint argBinaryValue)
		{
			if (argBinaryValue == 0)
				throw new ArgumentOutOfRangeException();
			return s_multiplyDeBruijnBitPosition2[(((argBinaryValue ^ (argBinaryValue & (argBinaryValue - 1))) * 0x077CB531) >> 27)];
		}

		/// <summary>
		/// Accepts 0-31; the limit reuses the signature offset constant, whose value 32 equals the
		/// bucket width.
		/// </summary>
		private static uint IndexToBinary(int argIndex)
		{
			if (argIndex + 1 > c_signatureDataOffset)
				throw new ArgumentOutOfRangeException("argIndex", "Value must be in range of 0 - 31");
			return (uint)(1 << argIndex);
		}
		/// <summary>
		/// Reads the array byte and converts the slot bit to its index; keys from
		/// GeneratePropertyKey carry exactly one slot bit, as the lookup needs, and a zero slot
		/// field throws ArgumentException.
		/// </summary>
		private static void ReadPropertyKey(ulong argKey, out byte argArrayNumber, out byte argItemIndex)
		{
			argArrayNumber = (byte)((argKey & c_maskArrayNumberData) >> c_arrayNumberDataOffset);
			uint indexValue = (uint)(argKey & c_maskIndexData);
			if (indexValue == 0)
				throw new ArgumentException("Invalid key format", "argKey");
			argItemIndex = s_multiplyDeBruijnBitPosition2[(indexValue * 0x077CB531) >> 27];
		}
		/// <summary>
		/// The user data is extracted even when the key is invalid for the given signature, so
		/// callers must check the return value before using it.
		/// </summary>
		protected static bool ReadUserData(ulong argKey, ulong argPropertySignature, out ushort argData)
		{
			argData = (ushort)((argKey & c_maskUserData) >> c_userDataOffset);
			return IsKeyValid(argKey, argPropertySignature);
		}

		/// <summary>
		/// Describes one array: a name, the slot count used when its container is created, a
		/// container factory and a per-slot equality test used by Difference.
		/// </summary>
		protected interface IArrayInfo
		{
			string Name { get; }
			short ArrayDesignSize { get; }
			IArrayContainer CreateContainer(int argCount);
			bool AreValuesEqual(IArrayContainer argContainerA, IArrayContainer argContainerB, int argIndex);
		}

		/// <summary>
		/// The readonly modifier fixes only the array reference; SetValue and Clear still write
		/// elements in place.
		/// </summary>
		private class ArrayContainer<T> : IArrayContainer
		{
			public readonly T[] Array;
			public ArrayContainer(int argArraySize)
			{
				this.Array = new T[argArraySize];
			}
		}

		/// <summary>
		/// Binds the element type T so the untyped storage can create containers and compare slots;
		/// both containers passed to AreValuesEqual must hold T.
		/// </summary>
		private struct ArrayInfo<T> : IArrayInfo
		{
			private readonly string m_name;
			private readonly short m_arrayDesignSize;
			private readonly IEqualityComparer<T> m_equalityComparer;

			public string Name { get { return m_name; } }
			public short ArrayDesignSize { get { return m_arrayDesignSize; } }

			public IArrayContainer CreateContainer(int argCount)
			{
				return new ArrayContainer<T>(argCount);
			}
			public bool AreValuesEqual(IArrayContainer argContainerA, IArrayContainer argContainerB, int argIndex)
			{
				return this.m_equalityComparer.Equals(((ArrayContainer<T>) argContainerA).Array[argIndex], ((ArrayContainer<T>) argContainerB).Array[argIndex]);
			}
			public ArrayInfo(string argName, short argDesignLength, IEqualityComparer<T> argEqualityComparer)
			{
				this.m_name              = argName;
				this.m_arrayDesignSize   = argDesignLength;
				this.m_equalityComparer  = argEqualityComparer;
			}
		}

		/// <summary>
		/// The storage casts each MultiPropertyKey it receives to MultiPropertyKeyPrivate, so any
		/// other subclass causes InvalidCastException there.
		/// </summary>
		public abstract class MultiPropertyKey
		{
			private readonly string m_name;
			public abstract int PropertiesCount { get; }
			public abstract bool ContainsKey(ulong argKey);
			public abstract bool ContainsAny(MultiPropertyKey argKeys);
			public abstract bool ContainsAll(MultiPropertyKey argKeys);
			public abstract MultiPropertyKey AddProperty(ulong argKey);
			public abstract MultiPropertyKey AddProperties(params ulong[] argKeys);
			public abstract MultiPropertyKey RemoveProperty(ulong argKey);
			public abstract MultiPropertyKey RemoveProperties(params ulong[] argKeys);
			public abstract MultiPropertyKey Union(MultiPropertyKey argMultiKey);

			protected MultiPropertyKey(string argName)
			{
				argName = argName ?? "[Unnamed]";
				this.m_name = argName;
			}
			public string Name { get { return m_name; } }
		}
		private sealed partial class MultiPropertyKeyPrivate : MultiPropertyKey
		{
			/// <summary>
			/// Shared empty set with counter 0, null arrays and signature 0, so adding a key to it
			/// adopts that key's signature.
			/// </summary>
			public static readonly MultiPropertyKeyPrivate Empty = new MultiPropertyKeyPrivate("Empty Properties Set");
			private const string c_noName = "No name";

			/// <summary>
			/// Together with ArrayIndexMinimum bounds the arrays holding any bit, so loops skip
			/// arrays outside that range.
			/// </summary>
			public readonly byte ArrayIndexMaximum;
			public readonly byte[] ItemIndexMaximas;
			public readonly byte[] ItemIndexMinimas;
			/// <summary>
			/// Bit n of entry a marks the key for slot n of array a; the array is sized to the
			/// highest array number plus one, and ItemIndexMinimas/Maximas bound the set bits per
			/// array.
			/// </summary>
			public readonly uint[] PropertiesBuckets;
			public readonly int PropertiesCounter;
			public readonly ulong PropertySignature;

			/// <summary>
			/// Merges keys through ProcessProperty into this instance's own readonly fields, which
			/// a constructor may pass by ref; keys with a zero signature byte but a slot bit are
			/// skipped, and a second signature throws.
			/// </summary>
			public MultiPropertyKeyPrivate(IEnumerable<ulong> argProperties, string argMultiKeyName = null)
				: this(argMultiKeyName)
			{
				foreach (var property in argProperties)
					ProcessProperty(property, ref this.PropertySignature, ref this.PropertiesBuckets, ref this.ArrayIndexMinimum, ref this.ArrayIndexMaximum, ref this.ItemIndexMinimas, ref this.ItemIndexMaximas, ref this.PropertiesCounter);
				// With nothing added the minimum would still be Byte.MaxValue, so both bounds are
				// reset to 0.
				if (this.PropertiesCounter == 0)
					this.ArrayIndexMinimum = this.ArrayIndexMaximum = 0;
			}
			/// <summary>
			/// Stores the given arrays without copying, so callers must not modify them afterwards;
			/// AddProperty and AddProperties hand over clones.
			/// </summary>
			public MultiPropertyKeyPrivate(ulong argSignature, uint[] argPropertiesBuckets, byte argArrayIndexMinimum, byte argArrayIndexMaximum, byte[] argItemIndexMinimas, byte[] argItemIndexMaximas, int argPropertiesConuter, string argName = null)
				:this(string.IsNullOrEmpty(argName) ? c_noName : argName)
			{
				if (argSignature == 0)
					throw new ArgumentException("Properties signature is not valid", "argSignature");
				if (argPropertiesConuter == 0)
					throw new InvalidOperationException("Use empty instance instead, don't construct new item...");
				PropertySignature = argSignature;
				PropertiesBuckets = argPropertiesBuckets;
				ArrayIndexMinimum = argArrayIndexMinimum;
				ArrayIndexMaximum = argArrayIndexMaximum;
				ItemIndexMinimas = argItemIndexMinimas;
				ItemIndexMaximas = argItemIndexMaximas;
				PropertiesCounter = argPropertiesConuter;
			}
			private MultiPropertyKeyPrivate(string argMultiKeyName) : base(string.IsNullOrEmpty(argMultiKeyName) ? c_noName : argMultiKeyName)
			{
				this.PropertiesCounter = 0;
			}
			/// <summary>
			/// Starts at Byte.MaxValue so the first Math.Min in ProcessProperty takes the real
			/// array number; this initializer runs before every constructor body.
			/// </summary>
			public readonly byte ArrayIndexMinimum = Byte.MaxValue;

			public static MultiPropertyKeyPrivate Union(MultiPropertyKeyPrivate properties1, MultiPropertyKeyPrivate properties2)
			{
				return null;
			}
			public static MultiPropertyKeyPrivate Intersect(MultiPropertyKeyPrivate properties1, MultiPropertyKeyPrivate properties2)
			{
				return null;
			}
			public static MultiPropertyKeyPrivate RelativeComplement(MultiPropertyKeyPrivate properties1, MultiPropertyKeyPrivate properties2)
			{
				return null;
			}
			public static MultiPropertyKeyPrivate SymmetricDifference(MultiPropertyKeyPrivate properties1, MultiPropertyKeyPrivate properties2)
			{
				return null;
			}

			public override int PropertiesCount { get { return this.PropertiesCounter; } }

			/// <summary>
			/// Requires a matching signature and the key's slot bit in its array's bucket, after a
			/// range check that keeps the index within the bucket array built by ProcessProperty.
			/// </summary>
			public override bool ContainsKey(ulong argKey)
			{
				if (this.PropertiesCounter == 0)
					return false;
				if (!IsKeyValid(argKey, this.PropertySignature))
					return false;
				byte arrayNumber = (byte)((argKey & c_maskArrayNumberData) >> c_arrayNumberDataOffset);
				if (arrayNumber > this.ArrayIndexMaximum || arrayNumber < this.ArrayIndexMinimum)
					return false;
				uint keyBinaryValue = (uint)(argKey & c_maskIndexData);
				return (this.PropertiesBuckets[arrayNumber] & keyBinaryValue) == keyBinaryValue;
			}
			public override bool ContainsAny(MultiPropertyKey argKeys)
			{
				var keys = (MultiPropertyKeyPrivate)argKeys;
				if (keys == null || this.PropertiesCounter == 0 || keys.PropertiesCounter == 0)
					return false;
				if (keys.PropertySignature != this.PropertySignature)
					return false;
				// Only arrays in both ranges can share bits; for ranges 1-4 and 3-6 only arrays 3
				// and 4 are compared.
				int minimum = Math.Max(this.ArrayIndexMinimum, keys.ArrayIndexMinimum);
				int maximum = Math.Min(this.ArrayIndexMaximum, keys.ArrayIndexMaximum);
				for (int arrayIndex = minimum; arrayIndex <= maximum; arrayIndex++)
				{
					if ((this.PropertiesBuckets[arrayIndex] & keys.PropertiesBuckets[arrayIndex]) != 0)
						return true;
				}
				return false;
			}
			public override bool ContainsAll(MultiPropertyKey argKeys)
			{
				var keys = (MultiPropertyKeyPrivate)argKeys;
				if (keys == null || this.PropertiesCounter == 0 || keys.PropertiesCounter == 0)
					return false;
				if (keys.PropertySignature != this.PropertySignature)
					return false;
				// Cheap rejections come first: a larger set, or one whose array range reaches
				// outside this one, cannot be a subset.
				if (keys.PropertiesCounter > this.PropertiesCounter)
					return false;
				if (keys.ArrayIndexMinimum < this.ArrayIndexMinimum || keys.ArrayIndexMaximum > this.ArrayIndexMaximum)
					return false;
				for (int arrayIndex = keys.ArrayIndexMinimum; arrayIndex <= keys.ArrayIndexMaximum; arrayIndex++)
				{
					if ((this.PropertiesBuckets[arrayIndex] & keys.PropertiesBuckets[arrayIndex]) != keys.PropertiesBuckets[arrayIndex])
						return false;
				}
				return true;
			}
			/// <summary>
			/// Returns this when the key is already present or ignored by ProcessProperty;
			/// otherwise builds a new set from cloned arrays, leaving this instance unchanged.
			/// </summary>
			public override MultiPropertyKey AddProperty(ulong argKey)
			{
				if (this.ContainsKey(argKey))
					return this;
				ulong expectedSignature           = this.PropertySignature;
				uint[] propertiesBuckets          = this.PropertiesBuckets == null ? null : (uint[]) this.PropertiesBuckets.Clone();
				// A set built from zero keys has its minimum reset to 0, so the bound restarts at
				// Byte.MaxValue before the new key is merged.
				byte arrayIndexMinimum            = this.PropertiesCounter == 0 ? Byte.MaxValue : this.ArrayIndexMinimum;
				byte arrayIndexMaximum            = this.ArrayIndexMaximum;
				byte[] itemIndexMinimas           = this.ItemIndexMinimas == null ? null : (byte[]) this.ItemIndexMinimas.Clone();
				byte[] itemIndexMaximas           = this.ItemIndexMaximas == null ? null : (byte[]) this.ItemIndexMaximas.Clone();
				int propertiesCounter             = this.PropertiesCounter;
				ProcessProperty(argKey, ref expectedSignature, ref propertiesBuckets, ref arrayIndexMinimum, ref arrayIndexMaximum, ref itemIndexMinimas, ref itemIndexMaximas, ref propertiesCounter);
				if (propertiesCounter == this.PropertiesCounter)
					return this;
				return new MultiPropertyKeyPrivate(expectedSignature, propertiesBuckets, arrayIndexMinimum, arrayIndexMaximum, itemIndexMinimas, itemIndexMaximas, propertiesCounter, "AddProperty Result");
			}
			/// <summary>
			/// All keys merge into one new set; a signature mismatch midway throws
			/// SignatureMismatchException with this instance untouched, since only the clones were
			/// changed.
			/// </summary>
			public override MultiPropertyKey AddProperties(params ulong[] argKeys)
			{
				if (argKeys == null || argKeys.Length == 0)
					return this;

				ulong expectedSignature           = this.PropertySignature;
				uint[] propertiesBuckets          = this.PropertiesBuckets == null ? null : (uint[]) this.PropertiesBuckets.Clone();
				byte arrayIndexMinimum            = this.PropertiesCounter == 0 ? Byte.MaxValue : this.ArrayIndexMinimum;
				byte arrayIndexMaximum            = this.ArrayIndexMaximum;
				byte[] itemIndexMinimas           = this.ItemIndexMinimas == null ? null : (byte[]) this.ItemIndexMinimas.Clone();
				byte[] itemIndexMaximas           = this.ItemIndexMaximas == null ? null : (byte[]) this.ItemIndexMaximas.Clone();
				int propertiesCounter             = this.PropertiesCounter;
				foreach (var property in argKeys)
					ProcessProperty(property, ref expectedSignature, ref propertiesBuckets, ref arrayIndexMinimum, ref arrayIndexMaximum, ref itemIndexMinimas, ref itemIndexMaximas, ref propertiesCounter);
				if (propertiesCounter == this.PropertiesCounter)
					return this;
				return new MultiPropertyKeyPrivate(expectedSignature, propertiesBuckets, arrayIndexMinimum, arrayIndexMaximum, itemIndexMinimas, itemIndexMaximas, propertiesCounter, "AddProperties Result");
			}
			public override MultiPropertyKey Union(MultiPropertyKey argMultiKey)
			{
				return Union(this, (MultiPropertyKeyPrivate)argMultiKey);
			}

			/// <summary>
			/// Merges one key into the working arrays passed by ref and returns true only for a new
			/// key. Trace: from an empty state, array 2 slot 5 allocates three-element arrays, sets
			/// bucket 2 to 0x20, item bounds 5-5, counter 1; then array 2 slot 1 makes the bucket
			/// 0x22, bounds 1-5, counter 2.
			/// </summary>
			public static bool ProcessProperty(ulong argPropertyKey, ref ulong argExpectedSignature, ref uint[] argPropertiesBuckets, ref byte argArrayIndexMinimum, ref byte argArrayIndexMaximum, ref byte[] argItemIndexMinimas, ref byte[] argItemIndexMaximas, ref int argPropertiesCounter)
			{
				byte container, index;
				ReadPropertyKey(argPropertyKey, out container, out index);

				// Check the signature
				var signature = argPropertyKey & c_maskPropertySignature;
				if (signature == 0)
					return false; // invalid property key
				// The first valid key fixes the signature while the expected one is still zero;
				// any later key with another signature throws.
				if (argExpectedSignature == 0ul)
					argExpectedSignature = signature;
				else if (argExpectedSignature != signature)
					throw new SignatureMismatchException(argExpectedSignature, signature, string.Empty);

				// Check whether the value has index set...
				uint keyIndex = (uint) (argPropertyKey & DedicatedStorage.c_maskIndexData); // index of the stored value
				if (keyIndex == 0)
					return false; // invalid property key

				// Update the container index boundaries (min, max)
				argArrayIndexMinimum = Math.Min(argArrayIndexMinimum, container);
				argArrayIndexMaximum = Math.Max(argArrayIndexMaximum, container);

				// Ensure that the containers are here to be populated...
				int requiredContainerIndex = container + 1;
				// Arrays are allocated or grown to the container number plus one; Array.Resize
				// keeps existing entries and zero-fills new ones.
				if (argPropertiesBuckets == null)
				{
					argPropertiesBuckets = new uint[requiredContainerIndex];
					argItemIndexMinimas = new byte[requiredContainerIndex];
					argItemIndexMaximas = new byte[requiredContainerIndex];
				}
				else if (argPropertiesBuckets.Length < requiredContainerIndex)
				{
					Array.Resize(ref argPropertiesBuckets, requiredContainerIndex);
					Array.Resize(ref argItemIndexMinimas, requiredContainerIndex);
					Array.Resize(ref argItemIndexMaximas, requiredContainerIndex);
				}

				// Get the container and check whether it does not exist already
				uint containerValue = argPropertiesBuckets[container] | keyIndex;
				if (containerValue == argPropertiesBuckets[container]) // current key is already present within given container
					return false;

				// Given key value parameter is valid so:
				// - update the container indices
				// - store given binary key index
				// - add value to given container
				// - increment the properties counter
				if (argPropertiesBuckets[container] == 0)
				{
					// The first bit in this array sets both item bounds to its index; later bits
					// only widen them.
					argItemIndexMinimas[container] = index;
					argItemIndexMaximas[container] = index;
				}
				else
				{
					argItemIndexMinimas[container] = Math.Min(argItemIndexMinimas[container], index);
					argItemIndexMaximas[container] = Math.Max(argItemIndexMaximas[container], index);
				}
				argPropertiesBuckets[container] = containerValue;
				argPropertiesCounter += 1;
				return true;
			}
		}

		/// <summary>
		/// Public handle on the shared empty set, also returned by CreateMultiPropertyKey and
		/// Difference.
		/// </summary>
		public static readonly MultiPropertyKey MultiPropertyKeyEmpty = MultiPropertyKeyPrivate.Empty;

		/// <summary>
		/// An empty argument list returns the shared empty instance, while the enumerable overload
		/// builds a new instance even for no keys.
		/// </summary>
		public static MultiPropertyKey CreateMultiPropertyKey(params ulong[] argKeys)
		{
			if (argKeys.Length == 0)
				return MultiPropertyKeyEmpty;
			return CreateMultiPropertyKey((IEnumerable<ulong>) argKeys);
		}
		public static MultiPropertyKey CreateMultiPropertyKey(IEnumerable<ulong> argKeys)
		{
			return new MultiPropertyKeyPrivate(argKeys);
		}
		public MultiPropertyKey Difference(DedicatedStorage argOther, MultiPropertyKey argKeysToCompare, bool argIncludeUnsetValuesFromThis, bool argIncludeUnsetValuesFromOther)
		{
			return Difference(this, argOther, argKeysToCompare, argIncludeUnsetValuesFromThis, argIncludeUnsetValuesFromOther);
		}
		/// <summary>
		/// Returns those keys of argKeysToCompare whose values differ between the two storages,
		/// each rebuilt with user data 0.
		/// </summary>
		private static MultiPropertyKey Difference(DedicatedStorage argStorage1, DedicatedStorage argStorage2, MultiPropertyKey argKeysToCompare, bool argIncludeUnsetValuesStorage1, bool argIncludeUnsetValuesStorage2)
		{
			// The same instance cannot differ; mismatched storage signatures throw before any key
			// is examined.
			if (ReferenceEquals(argStorage1, argStorage2))
				return MultiPropertyKeyPrivate.Empty;
			if (argStorage1.PropertySignature != argStorage2.PropertySignature)
				throw new SignatureMismatchException(argStorage1.PropertySignature, argStorage2.PropertySignature, "Storage signatures are different.");
			var keysToCompare = (MultiPropertyKeyPrivate) argKeysToCompare;
			// An empty key set returns here, before its signature, zero for an empty set, would be
			// compared and throw.
			if (argKeysToCompare.PropertiesCount == 0)
				return MultiPropertyKeyPrivate.Empty;
			if (argStorage1.PropertySignature != keysToCompare.PropertySignature)
				throw new SignatureMismatchException(argStorage1.PropertySignature, keysToCompare.PropertySignature, "Keys to compare have invalid signature value");

			ulong expectedSignature  = argStorage1.PropertySignature;
			var propertiesBuckets    = default(uint[]);
			byte arrayIndexMinimum   = Byte.MaxValue, arrayIndexMaximum = 0;
			byte[] itemIndexMinimas  = default(byte[]), itemIndexMaximas = default(byte[]);
			var propertiesCounter    = 0;

			// Walking arrays from the highest number down makes the first ProcessProperty call
			// size the result arrays for the highest array, so later calls never resize them.
			for (int arrayIndex = keysToCompare.ArrayIndexMaximum; arrayIndex >= keysToCompare.ArrayIndexMinimum; arrayIndex--)
			{
				var propertiesBucket = keysToCompare.PropertiesBuckets[arrayIndex];
				if (propertiesBucket == 0)
					continue;
				byte itemIndexMinimum = keysToCompare.ItemIndexMinimas[arrayIndex];
				byte itemIndexMaximum = keysToCompare.ItemIndexMaximas[arrayIndex];
				// Only the span between the key's lowest and highest slot in this array is
				// visited; slots without a key bit are skipped.
				for (int itemIndex = itemIndexMaximum; itemIndex >= itemIndexMinimum; itemIndex--)
				{
					var valueBinaryForm = IndexToBinary(itemIndex);
					if ((propertiesBucket & valueBinaryForm) == 0)
						continue; // index invalid for keysToCompare, check the next one...
					// Array numbers beyond a storage's descriptor count are treated as unset
					// instead of indexing past its bucket table.
					bool storage1SetProperty = arrayIndex < argStorage1.m_setPropertiesBuckets.Length ? (argStorage1.m_setPropertiesBuckets[arrayIndex] & valueBinaryForm) != 0 : false;
					bool storage2SetProperty = arrayIndex < argStorage2.m_setPropertiesBuckets.Length ? (argStorage2.m_setPropertiesBuckets[arrayIndex] & valueBinaryForm) != 0 : false;
					bool mustAdd = false;
					// Both set: included when the array's comparer finds the values unequal. Only
					// one set: included when the flag for the side lacking the value is true, e.g.
					// set only in storage 1 needs argIncludeUnsetValuesStorage2. Neither set:
					// never included.
					if (storage1SetProperty && storage2SetProperty)
						mustAdd = !argStorage1.m_clustersData[arrayIndex].AreValuesEqual(argStorage1.m_arrays[arrayIndex], argStorage2.m_arrays[arrayIndex], itemIndex);
					else
						mustAdd = (storage1SetProperty && argIncludeUnsetValuesStorage2) || (storage2SetProperty && argIncludeUnsetValuesStorage1);
					if (!mustAdd)
						continue;
					// The rebuilt key has user data 0, so it may differ from the caller's key in
					// those bits while KeysEqual still treats the two as equal.
					MultiPropertyKeyPrivate.ProcessProperty(GeneratePropertyKey((byte) arrayIndex, (byte) itemIndex, 0, expectedSignature), ref expectedSignature, ref propertiesBuckets, ref arrayIndexMinimum, ref arrayIndexMaximum, ref itemIndexMinimas, ref itemIndexMaximas, ref propertiesCounter);
				}
			}
			if (propertiesCounter > 0)
				return new MultiPropertyKeyPrivate(expectedSignature, propertiesBuckets, arrayIndexMinimum, arrayIndexMaximum, itemIndexMinimas, itemIndexMaximas, propertiesCounter, "Storage difference result");
			return MultiPropertyKeyPrivate.Empty;
		}

		/// <summary>
		/// Builds the per-array descriptor a subclass passes to the constructor; argSize becomes
		/// the container length allocated on first write.
		/// </summary>
		protected static IArrayInfo CreateArrayInfo<T>(string argName, short argSize, IEqualityComparer<T> argEqualityComparer)
		{
			return new ArrayInfo<T>(argName, argSize, argEqualityComparer);
		}
	}
}
