/*
 * Defines a setter that writes a typed value under an integer property name in an IMcDictionary.
 */
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.CrossPlatformWrapping
{
	internal delegate void SetDelegate<in T>(IMcDictionary argMcLayer, int argMcPropertyName, T argValue);
}
