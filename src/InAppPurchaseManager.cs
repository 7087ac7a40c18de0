using UnityEngine;
using Billing;

public class InAppPurchaseManager : MonoBehaviour {

	/// <summary>
	/// Asks the store. A consumable product is used up when it is bought, so only a non-consumable one
	/// stays owned.
	/// </summary>
	public bool HasPurchased(int _productId, bool _nonConsumable) {

		return _nonConsumable && BillingService.IsOwned(_productId);
	}
}
