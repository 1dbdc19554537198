/*
 * Internal holder for a serializable class object that can be swapped to disk; both retrieving and
 * swapping report success as a bool.
 */
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace ALLATO.Core.LocalAdjustments.UndoSupport
{
	internal interface IObjectToDiskSwapper<T> where T : class, ISerializable
	{
		bool IsSwappedToDisk { get; }

		bool TryGetValue(out T argResult);
		bool TrySwapToDisk();
	}
}
