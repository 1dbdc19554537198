using System.Diagnostics.CodeAnalysis;
using ALLATO.ModelEntities;

namespace ALLATO.Core;

/// <summary>
/// Extension helpers for reading property sets.
/// </summary>
public static class PropertySetExtensions
{
	/// <summary>
	/// Attempts to retrieve the value of key <paramref name="argKey"/> and then unsets it.
	/// If the retrieval fails, it returns <c>false</c>.
	/// </summary>
	public static bool TryGetAndUnset<TValue>(this IPropertySet argPSet,
		string argKey, [MaybeNullWhen(false), NotNullWhen(true)] out TValue argVal)
	{
		// The key is unset whether or not the read succeeded, so a value of the wrong type is
		// still removed.
		var res = argPSet.TryGetValue(argKey, out argVal);
		argPSet.UnsetValue(argKey);

		return res;
	}
}
