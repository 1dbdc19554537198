/*
 * Copies chosen values of a storage into a new storage, and removes keys from a multi-property key
 * set. GetValues walks the arrays in the key set's index range. For each array it intersects the
 * requested bits with the bits set here, and copies only the matching items into a SelectedValues
 * storage that shares the cluster data and keeps this storage's signature. RemoveProperties
 * rebuilds a key set from the bucket bits left after dropping the given keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ALLATO.Framework.Collections
{
	public abstract partial class DedicatedStorage
	{
		/// <summary>One typed value array of a storage; see ArrayContainer&lt;T&gt;.</summary>
		protected interface IArrayContainer
		{
		}

		/// <summary>A new, unsealed storage of the same schema holding copies of the values of argKeys that are set here.</summary>
		public DedicatedStorage GetValues(MultiPropertyKey argKeys)
		{
			var keys = (MultiPropertyKeyPrivate)argKeys;
			var result = new SelectedValues(m_clustersData, PropertySignature);
			// An empty key set returns the empty result before the signature check, so its
			// signature is never compared.
			if (keys.PropertiesCount == 0)
				return result;
			if (keys.PropertySignature != PropertySignature)
				throw new SignatureMismatchException(PropertySignature, keys.PropertySignature, "Keys have invalid signature value");

			// The loop also stops at this storage's array count, so requested arrays beyond it are
			// skipped.
			for (int arrayIndex = keys.ArrayIndexMinimum; arrayIndex <= keys.ArrayIndexMaximum && arrayIndex < m_arrays.Length; arrayIndex++)
			{
				// Only items both requested and set here are copied; requested 0b0110 and set
				// 0b0011 give 0b0010, so item 1 alone.
				uint bits = keys.PropertiesBuckets[arrayIndex] & m_setPropertiesBuckets[arrayIndex];
				if (bits == 0)
					continue;
				var source = ValuesOf(m_arrays[arrayIndex]);
				// The new container has the source's length, so every item keeps its index.
				result.m_arrays[arrayIndex] = m_clustersData[arrayIndex].CreateContainer(source.Length);
				var target = ValuesOf(result.m_arrays[arrayIndex]);
				for (int itemIndex = 0; itemIndex < source.Length && itemIndex < MAX_ARRAY_CAPACITY; itemIndex++)
				{
					if ((bits & IndexToBinary(itemIndex)) != 0)
						target.SetValue(source.GetValue(itemIndex), itemIndex);
				}
				result.m_setPropertiesBuckets[arrayIndex] = bits;
				++result.m_aliveArraysCount;
			}
			return result;
		}

		private static Array ValuesOf(IArrayContainer argContainer)
		{
			// The container's type must have a public field named Array holding its values, read
			// here by reflection.
			return (Array)argContainer.GetType().GetField("Array").GetValue(argContainer);
		}

		private sealed class SelectedValues : DedicatedStorage
		{
			private readonly ulong m_propertySignature;

			public SelectedValues(IArrayInfo[] argClustersData, ulong argPropertySignature) : base(argClustersData, false)
			{
				m_propertySignature = argPropertySignature;
			}

			protected override ulong PropertySignature => m_propertySignature;
		}

		private sealed partial class MultiPropertyKeyPrivate
		{
			public override MultiPropertyKey RemoveProperty(ulong argKey)
			{
				return RemoveProperties(argKey);
			}

			/// <summary>
			/// Keys not in the set are ignored; returns this instance when nothing is removed, else a
			/// new set (the empty one when nothing is left).
			/// </summary>
			public override MultiPropertyKey RemoveProperties(params ulong[] argKeys)
			{
				// A null argument counts as no keys, and keys not in the set are dropped, so an
				// empty array means nothing changes.
				var keysToRemove = (argKeys ?? new ulong[0]).Where(ContainsKey).ToArray();
				if (keysToRemove.Length == 0)
					return this;

				var remainingKeys = new List<ulong>();
				for (int arrayIndex = ArrayIndexMinimum; arrayIndex <= ArrayIndexMaximum; arrayIndex++)
				{
					for (int itemIndex = ItemIndexMinimas[arrayIndex]; itemIndex <= ItemIndexMaximas[arrayIndex]; itemIndex++)
					{
						if ((PropertiesBuckets[arrayIndex] & IndexToBinary(itemIndex)) == 0)
							continue;
						// Each set bit is turned back into a key with 0 as its third part, so it
						// is compared through KeysEqual.
						var key = GeneratePropertyKey((byte)arrayIndex, (byte)itemIndex, 0, PropertySignature);
						if (!keysToRemove.Any(removedKey => KeysEqual(removedKey, key)))
							remainingKeys.Add(key);
					}
				}

				return remainingKeys.Count == 0 ? Empty : new MultiPropertyKeyPrivate(remainingKeys, "RemoveProperties Result");
			}
		}
	}
}
