/*
 * Exposes SyncCore.OpenPurchaseUrl through ISyncCoreWrapper, forwarding the call unchanged.
 */
using ALLATO.Core.Sync.Interfaces;
using ALLATO.Core.Sync;
using ALLATO.Framework;
using ALLATO.ModelEntities;

namespace ALLATO.Core.Sync
{
	public class SyncCoreWrapper : Sync.Interfaces.ISyncCoreWrapper
	{
		public void OpenPurchaseUrl()
		{
			SyncCore.OpenPurchaseUrl();
		}
	}
}
