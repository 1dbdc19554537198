/*
 * Defines a try-get that reads a typed value by integer property name and returns whether it
 * succeeded.
 */
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.CrossPlatformWrapping
{
	internal delegate bool TryGetDelegate<T>(IMcDictionary argMcLayer, int argMcPropertyName, out T argValue);
}
