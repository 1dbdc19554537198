/*
 * Says whether the proxy, the raw, or both are invalid.
 */
namespace ALLATO.Core
{
	public enum ProxyAndRawState
	{
		ProxyInvalid = 0,
		RawInvalid = 1,
		AllInvalid = 2
	}
}
