/*
 * Layer whose settings are readable as a property set with change notification, and which writes
 * its mask settings by reference into a config the caller supplies.
 */
using System.ComponentModel;

using ImgCore;

using ALLATO.ModelEntities;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments
{
	public interface IProcessSettingsLocalAdjustmentsLayer : IReadOnlyPropertySet, INotifyPropertyChanged, IMaskedCoreLocalAdjustmentsLayer
	{
		void GetMaskSettings(ref IC_LocalAdjustCfg argLayerSettings, bool argPreparingSettingsForUpdateApi);
	}
}
