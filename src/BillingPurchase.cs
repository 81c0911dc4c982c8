/*
 * Holds one billing purchase as public string fields; the constructor leaves each null.
 */
using UnityEngine;

public class BillingPurchase
{
	public string orderId;
	public string packageName;
	public string productId;
	public string purchaseTime;
	public string  purchaseState;
	public string developerPayload;
	public string purchaseToken;

	public BillingPurchase()
	{
		
	}
}
