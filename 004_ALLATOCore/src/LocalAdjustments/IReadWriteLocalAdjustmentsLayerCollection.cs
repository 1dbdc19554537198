namespace ALLATO.Core.LocalAdjustments
{
	/// <summary>
	/// The layers of a variant as the undo actions see them: read them, and add, remove and select
	/// them with or without undo.
	/// </summary>
	public interface IReadWriteLocalAdjustmentsLayerCollection : IReadOnlyLocalAdjustmentsLayerCollection, IModifiableLocalAdjustmentsLayerCollection
	{
	}
}
