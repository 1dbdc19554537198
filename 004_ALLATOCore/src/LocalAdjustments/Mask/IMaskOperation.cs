/*
 * Mask operations that can be reverted and executed with no argument, one argument or three; the
 * type parameters are contravariant.
 */
namespace ALLATO.Core.LocalAdjustments.Mask
{
	public interface IMaskOperation : IMaskOperationRevertable
	{
		void Execute();
	}

	public interface IMaskOperationRevertable
	{
		void Revert();
	}

	public interface IMaskOperation<in T> : IMaskOperationRevertable
	{
		void Execute(T arg);
	}

	public interface IMaskOperation<in T1, in T2, in T3> : IMaskOperationRevertable
	{
		void Execute(T1 arg1, T2 arg2, T3 arg3);
	}
}
