/*
 * Snapshots a variant selection when it is built, so that the selection can be narrowed or
 * restored after an operation. Adjust keeps only snapshot variants whose image is in the given
 * list, compared by reference. Revert selects the snapshot again.
 */
using ALLATO.Core.Selection;
using ALLATO.ModelEntities;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Internals.Document;

public class SelectionAdjuster
{
	[NotNull]
	private SelectedVariantCollection selectedVariantsCollection;

	[NotNull]
	private List<IVariant> m_selectionBeforeExecution;

	public SelectionAdjuster([NotNull] SelectedVariantCollection argSelectionToAdjust)
	{
		selectedVariantsCollection = argSelectionToAdjust;
		m_selectionBeforeExecution = new List<IVariant>(selectedVariantsCollection);
	}

	public void Adjust(List<IImage> argImages)
	{
		// If the selection is empty now, it stays empty and the snapshot is not used.
		if (selectedVariantsCollection.Count <= 0)
		{
			selectedVariantsCollection.SelectNone();
			return;
		}
		List<IVariant> list = new List<IVariant>();
		foreach (IVariant item in m_selectionBeforeExecution)
		{
			// A linear search by reference for each variant, so the cost grows with the snapshot
			// size times the image count.
			if (argImages.Any((IImage i) => ReferenceEquals(i, item.Image)))
			{
				list.Add(item);
			}
		}
		selectedVariantsCollection.SelectOnly(list.ToArray());
	}

	public void Revert()
	{
		// An empty snapshot clears the selection instead of calling SelectOnly with no items.
		if (m_selectionBeforeExecution.Count > 0)
		{
			selectedVariantsCollection.SelectOnly(m_selectionBeforeExecution.ToArray());
		}
		else
		{
			selectedVariantsCollection.SelectNone();
		}
	}
}
