using UnityEngine;

using ZaltaZa;

/// <summary>
/// Receives the native plugin's store messages (sent to this object by method name) and raises
/// them as events for the screens.
/// </summary>
public class GalveLioPluginListener : Singleton<GalveLioPluginListener>
{
	public delegate void PurchasePriceUpdated(Purchase purchase, float price);
	public delegate void PurchaseFailed();

	public PurchasePriceUpdated OnPurchasePriceUpdated;
	public PurchaseFailed OnPurchaseFailed;

	/// <summary>
	/// A failed or cancelled purchase; the message is the store's reason.
	/// </summary>
	public void onPurchaseFailed(string message)
	{
		Debug.Log(GetType() + " onPurchaseFailed: " + message);
		if (OnPurchaseFailed != null) {
			OnPurchaseFailed();
		}
	}

	/// <summary>
	/// A completed purchase: the store's purchase JSON, a new line, then its signature. The server
	/// verifies it for the current user.
	/// </summary>
	public void onPurchaseCompleted(string message)
	{
		int split = message.IndexOf('\n');
		string json = split < 0 ? message : message.Substring(0, split);
		string signature = split < 0 ? string.Empty : message.Substring(split + 1);
		BillingPurchase purchase = ResourceHelper.DecodeObject<BillingPurchase>(json);
		Debug.Log(GetType() + " onPurchaseCompleted: " + purchase.productId);
		NetworkManager.Instance.purchaseInAppProduct(User.currentUser, purchase.productId, json, signature);
	}

	/// <summary>
	/// The store's prices: each stored product with a matching store id takes its price.
	/// </summary>
	public void onSkuDetails(string json)
	{
		SkuDetails details = ResourceHelper.DecodeObject<SkuDetails>(json);
		foreach (Sku sku in details.skus) {
			foreach (Purchase purchase in Purchase.allProducts) {
				if (purchase.android_store_id == sku.productId) {
					purchase.price = sku.priceValue;
					DatabaseManager.SharedManager.update(purchase);
					if (OnPurchasePriceUpdated != null) {
						OnPurchasePriceUpdated(purchase, sku.priceValue);
					}
				}
			}
		}
	}
}
