/*
 * Pairs two ICounter instances, one for images and one for variants, and forwards each count call
 * to the matching one. The image or variant argument only selects the overload and is not passed
 * on. Whether predictions or persistence flags have any effect therefore depends on which counter
 * implementation is supplied.
 */
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Internals.Collections.Counters;

internal class CollectionCounter : ICollectionCounter
{
	[NotNull]
	private readonly ICounter m_variantsCount;

	[NotNull]
	private readonly ICounter m_imagesCount;

	/// <inheritdoc />
	public long TotalNumberOfImages => m_imagesCount.TotalNumber;

	/// <inheritdoc />
	public long TotalNumberOfVariants => m_variantsCount.TotalNumber;

	/// <inheritdoc />
	public bool SetPredictedTotalNumberOfImages(long argNumber) =>
		m_imagesCount.SetPredictedTotalNumber(argNumber);

	/// <inheritdoc />
	public bool SetPredictedTotalNumberOfVariants(long argNumber) =>
		m_variantsCount.SetPredictedTotalNumber(argNumber);

	/// <inheritdoc />
	public void IncrementPredictedTotalNumberOfImages() =>
		m_imagesCount.IncrementPredictedNumber();

	/// <inheritdoc />
	public void IncrementPredictedTotalNumberOfVariants() =>
		m_variantsCount.IncrementPredictedNumber();

	/// <inheritdoc />
	public void DecrementPredictedTotalNumberOfImages() =>
		m_imagesCount.DecrementPredictedNumber();

	/// <inheritdoc />
	public void DecrementPredictedTotalNumberOfVariants() =>
		m_variantsCount.DecrementPredictedNumber();

	/// <summary>
	/// Images come first in the parameter list, but the fields are assigned variants first; callers
	/// must keep this argument order, or the two totals swap.
	/// </summary>
	internal CollectionCounter(
		ICounter argImagesCounter, ICounter argVariantsCounter)
	{
		m_variantsCount = argVariantsCounter;
		m_imagesCount = argImagesCounter;
	}

	public void AddItem(IInternalImage argImage, bool argFromPersistence)
		=> m_imagesCount.AddItem(argFromPersistence);

	public void AddItem(IVariant argVariant, bool argFromPersistence)
		=> m_variantsCount.AddItem(argFromPersistence);

	public void RemoveItem(IInternalImage argImage)
		=> m_imagesCount.RemoveItem();

	public void RemoveItem(IVariant argVariant)
		=> m_variantsCount.RemoveItem();
}
