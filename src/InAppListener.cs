/*
 * Bridges Prime31 Google billing events into InAppManager. Each handler forwards its payload to
 * one InAppManager method, so all purchase state lives there. The subscriptions exist only while
 * the component is enabled. When billing is supported, an inventory query starts; its success
 * feeds every owned purchase and store SKU into InAppManager before OnCheckInventoryComplete(true)
 * fires, and any failure reports false instead.
 */
using System.Collections.Generic;

/// <summary>
/// InAppManager.Instance adds this component beside the manager whenever it has to create its own
/// GameObject.
/// </summary>
public class InAppListener : UnityEngine.MonoBehaviour
{
	private void OnEnable()
	{
		// Each subscription is paired one for one with an unsubscription in OnDisable, so a
		// disabled or destroyed listener leaves no handler on the static events.
		Prime31.GoogleIABManager.billingSupportedEvent += this.billingSupportedEvent;
		Prime31.GoogleIABManager.billingNotSupportedEvent += this.billingNotSupportedEvent;
		Prime31.GoogleIABManager.purchaseSucceededEvent += this.purchaseSucceededEvent;
		Prime31.GoogleIABManager.purchaseFailedEvent += this.purchaseFailedEvent;
		Prime31.GoogleIABManager.consumePurchaseSucceededEvent += this.consumePurchaseSucceededEvent;
		Prime31.GoogleIABManager.consumePurchaseFailedEvent += this.consumePurchaseFailedEvent;
		Prime31.GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += this.purchaseCompleteAwaitingVerificationEvent;
		Prime31.GoogleIABManager.queryInventorySucceededEvent += this.queryInventorySucceededEvent;
		Prime31.GoogleIABManager.queryInventoryFailedEvent += this.queryInventoryFailedEvent;
	}

	private void OnDisable()
	{
		Prime31.GoogleIABManager.billingSupportedEvent -= this.billingSupportedEvent;
		Prime31.GoogleIABManager.billingNotSupportedEvent -= this.billingNotSupportedEvent;
		Prime31.GoogleIABManager.purchaseSucceededEvent -= this.purchaseSucceededEvent;
		Prime31.GoogleIABManager.purchaseFailedEvent -= this.purchaseFailedEvent;
		Prime31.GoogleIABManager.consumePurchaseSucceededEvent -= this.consumePurchaseSucceededEvent;
		Prime31.GoogleIABManager.consumePurchaseFailedEvent -= this.consumePurchaseFailedEvent;
		Prime31.GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= this.purchaseCompleteAwaitingVerificationEvent;
		Prime31.GoogleIABManager.queryInventorySucceededEvent -= this.queryInventorySucceededEvent;
		Prime31.GoogleIABManager.queryInventoryFailedEvent -= this.queryInventoryFailedEvent;
	}

	private void billingSupportedEvent()
	{
		InAppManager.Instance.IsAvailable = true;
		// Passing null makes QueryInventory fall back to the product list given to
		// InAppManager.Init.
		InAppManager.Instance.QueryInventory(null);
	}

	private void billingNotSupportedEvent(string error)
	{
		InAppManager.Instance.OnCheckInventoryComplete(false);
	}

	private void purchaseSucceededEvent(Prime31.GooglePurchase purchase)
	{
		InAppManager.Instance.OnPurchase(purchase.productId, purchase.originalJson, purchase.signature);
	}

	private void purchaseFailedEvent(string error, int result)
	{
		// Only result code -1005 is passed on as a cancellation; every other code counts as a
		// plain error.
		InAppManager.Instance.OnPurchaseError(error, result == -1005);
	}

	private void consumePurchaseSucceededEvent(Prime31.GooglePurchase purchase)
	{
		InAppManager.Instance.OnConsumeProduct(purchase.productId);
	}

	private void consumePurchaseFailedEvent(string error)
	{
		// A failed consume is reported through the same consume path, with a null product ID.
		InAppManager.Instance.OnConsumeProduct(null);
	}

	private void purchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature)
	{
		InAppManager.Instance.OnAwaitingVerificationData(purchaseData, signature);
	}

	private void queryInventorySucceededEvent(List<Prime31.GooglePurchase> listPurchases, List<Prime31.GoogleSkuInfo> listSkuInfo)
	{
		int i = 0;
		int count = listPurchases.Count;
		while (i < count)
		{
			// Purchases are added before SKU info, and both before the completion call, so
			// listeners of OnCheckInventoryComplete see the full inventory.
			InAppManager.Instance.OnAddPurchasedProduct(listPurchases[i]);
			i++;
		}
		int j = 0;
		int count2 = listSkuInfo.Count;
		while (j < count2)
		{
			Prime31.GoogleSkuInfo googleSkuInfo = listSkuInfo[j];
			// The Google SKU info here supplies no currency symbol or code, so both are stored as
			// empty strings.
			InAppManager.Instance.OnAddStoreProductInfo(googleSkuInfo.productId, googleSkuInfo.price, googleSkuInfo.title, googleSkuInfo.description, string.Empty, string.Empty);
			j++;
		}
		InAppManager.Instance.OnCheckInventoryComplete(true);
	}

	private void queryInventoryFailedEvent(string error)
	{
		InAppManager.Instance.OnCheckInventoryComplete(false);
	}
}
