namespace ALLATO.Core.Sync.Interfaces
{
	public interface ISyncCoreWrapper
	{
		/// <summary>
		/// Will call the ShowUpgradeUrl method in the ModelCore which will try to open a web
		/// browser to the purchase page.
		/// </summary>
		void OpenPurchaseUrl();
	}
}
