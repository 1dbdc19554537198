/*
 * Converts objects to and from byte arrays; both methods may throw.
 */
namespace ALLATO.Core.LocalAdjustments.Serialization
{
	public interface IBinarySerializer<T>
	{
		byte[] SerializeCanThrow(T argObject);
		T DeserializeCanThrow(byte[] argData);
	}
}
