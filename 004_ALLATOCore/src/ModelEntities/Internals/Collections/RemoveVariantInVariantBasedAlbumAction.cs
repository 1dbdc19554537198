using System.Collections.Generic;
using System.Linq;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Internals.Collections;

using I18N = ALLATO.Core.Resources.I18N;

/// <summary>
/// Removes variants from a variant-based album (written from its caller, VariantsLogic); undoing
/// puts back those that the removal took out.
/// </summary>
internal class RemoveVariantInVariantBasedAlbumAction : UndoableAction
{
	[NotNull]
	private readonly IVariantBasedCollection m_collection;

	[NotNull]
	private readonly IReadOnlyList<IVariant> m_variants;

	private IReadOnlyList<IVariant> m_removed = new IVariant[0];

	public RemoveVariantInVariantBasedAlbumAction([NotNull] IVariantBasedCollection argCollection, [NotNull] IEnumerable<IVariant> argVariants)
	{
		m_collection = argCollection;
		m_variants = argVariants.ToList();
	}

	public override void Do()
	{
		m_removed = m_variants.Where(m_collection.Contains).ToList();
		if (m_removed.Count > 0)
		{
			m_collection.RemoveVariants(m_removed);
		}
	}

	public override void Undo()
	{
		if (m_removed.Count > 0)
		{
			m_collection.AddVariants(m_removed);
		}
	}

	public override string Name => I18N.CATALOG_REMOVE_IMAGE_FROM_ALBUM;
}
