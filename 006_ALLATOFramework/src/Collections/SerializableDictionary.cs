/*
 * Forwards each constructor to Dictionary. The protected one receives the SerializationInfo that
 * deserialization passes, and the stored entries are read back from it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ALLATO.Framework.Collections
{
	/// <summary>A dictionary that keeps its entries through serialization.</summary>
	[Serializable]
	public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
	{
		public SerializableDictionary()
		{
		}

		public SerializableDictionary(IDictionary<TKey, TValue> argOther) : base(argOther)
		{
		}

		protected SerializableDictionary(SerializationInfo argInfo, StreamingContext argContext) : base(argInfo, argContext)
		{
		}
	}
}
