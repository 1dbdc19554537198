namespace ALLATO.Core.CopyStand.Interfaces
{
	/// <summary>
	/// Pairs a settable typed value with a read-only enabled flag.
	/// </summary>
	public interface ICopyStandBasicProperty<T>
	{
		T Value { get; set; }

		bool Enabled { get; }
	}
}
