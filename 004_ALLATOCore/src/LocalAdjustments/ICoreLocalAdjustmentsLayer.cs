namespace ALLATO.Core.LocalAdjustments
{
	/// <summary>
	/// A local adjustment layer as the layer collection, the clipboard and the video profile check
	/// see it: its values, its kind, its mask and the brush style it was painted with.
	/// </summary>
	public interface ICoreLocalAdjustmentsLayer : IReadOnlyPropertySet, ICoreLocalAdjustmentsLayerTypeSpecific, IMaskedCoreLocalAdjustmentsLayer
	{
		/// <summary>
		/// The style the layer was painted with as a brush; null for a plain layer.
		/// </summary>
		string BrushStyleName { get; set; }
	}
}
