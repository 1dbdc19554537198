/*
 * Editable layer properties, such as enabled, expanded, match look, opacity and the ILayerName
 * name, plus read-only submask names, submask details and the selected submask index; a submask is
 * renamed by its UI index.
 */
using System.Collections.Generic;

using ALLATO.ImageCoreWrapper.LocalAdjustments;

namespace ALLATO.Core.LocalAdjustments
{
	public interface ICoreLocalAdjustmentsLayerProperties : ILayerName
	{
		bool LayerEnabled { get; set; }
		bool LayerExpanded { get; set; }
		bool MatchLook { get; set; }
		float LayerOpacity { get; set; }
		bool IsLumaMask { get; }
		List<string> SubmaskNames { get; }
		List<SubmaskInformation> SubmasksInformation { get; }
		int SelectedSubmaskIndex { get; }
		LocalAdjustmentsMask.GeneratedMaskContentsType GeneratedMaskContents { get; }

		void RenameSubmask(int argUiIndex, string argNewName);
	}
}
