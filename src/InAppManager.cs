/*
 * Holds Android in-app purchase state and drives Prime31 GoogleIAB. Init starts billing with a
 * product list, the sibling InAppListener feeds results back, and outcomes go out through three
 * static delegates. Store prices are cached per product ID. Owned purchases are kept as
 * PurchasedProductInfo records whose receipt wraps the purchase data and signature as JSON.
 * ActivatedProductID ties a PurchaseItem call to its result and is cleared after an error or a
 * consume. Records can also be saved to and loaded from LocalData, keyed by a tick-based purchase
 * key that is listed under the PurchaseKeys record.
 */
using System.Collections.Generic;

public class InAppManager : UnityEngine.MonoBehaviour
{
	/// <summary>
	/// ToJson and the string constructor share the keys productID, receipt and purchaseKey, so the
	/// two must change together.
	/// </summary>
	public class PurchasedProductInfo
	{
		public string productID;

		public string receipt;

		/// <summary>
		/// UTC ticks taken at creation; the same value also serves as the LocalData key for the
		/// saved record.
		/// </summary>
		public long purchaseKey;

		public PurchasedProductInfo(string id, string data, string signature, long key)
		{
			this.productID = id;
			this.purchaseKey = key;
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("PurchaseData", data);
			dictionary.Add("Signature", signature);
			// The receipt is itself a JSON string, which ends up nested inside the record JSON
			// that ToJson produces.
			this.receipt = Prime31.JsonExtensions.toJson(dictionary);
		}

		public PurchasedProductInfo(string data)
		{
			Dictionary<string, object> dictionary = Prime31.JsonExtensions.dictionaryFromJson(data);
			object obj;
			if (dictionary.TryGetValue("productID", out obj))
			{
				this.productID = (string)obj;
			}
			if (dictionary.TryGetValue("receipt", out obj))
			{
				this.receipt = (string)obj;
			}
			if (dictionary.TryGetValue("purchaseKey", out obj))
			{
				// The JSON parser must hand this value back boxed as a long, or the unboxing cast
				// throws.
				this.purchaseKey = (long)obj;
			}
		}

		public string ToJson()
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("productID", this.productID);
			dictionary.Add("receipt", this.receipt);
			dictionary.Add("purchaseKey", this.purchaseKey);
			return Prime31.JsonExtensions.toJson(dictionary);
		}
	}

	/// <summary>
	/// Only InAppManager can reach this type, and only formattedPrice is read back, through
	/// GetStoreProductFormatedPrice.
	/// </summary>
	private class StoreProductInfo
	{
		public string formattedPrice;

		public string title;

		public string description;

		public string currencySymbol;

		public string currencyCode;

		public StoreProductInfo(string _formattedPrice, string _title, string _description, string _currencySymbol, string _currencyCode)
		{
			this.formattedPrice = _formattedPrice;
			this.title = _title;
			this.description = _description;
			this.currencySymbol = _currencySymbol;
			this.currencyCode = _currencyCode;
		}
	}

	public delegate void CheckInventoryCompleteEvent(bool result);

	public delegate void PurchaseCompleteEvent(bool result, InAppManager.PurchasedProductInfo data, string error, bool is_canceled);

	public delegate void ConsumeCompleteEvent(string id);

	private string[] m_arrayProduct;

	private string appkey = "YOUR_GOOGLE_PLAY_LICENSE_KEY";

	private static InAppManager ms_instance;

	/// <summary>
	/// Keyed by store product ID. Entries are updated in place and are removed only by Clear.
	/// </summary>
	private Dictionary<string, InAppManager.StoreProductInfo> m_dictStoreProductInfo = new Dictionary<string, InAppManager.StoreProductInfo>();

	public bool IsAvailable
	{
		get;
		set;
	}

	public string ActivatedProductID
	{
		get;
		set;
	}

	public bool IsBuySoundDisable
	{
		get;
		set;
	}

	/// <summary>
	/// When filled from inventory this list holds at most one entry per product ID, because
	/// OnAddPurchasedProduct skips duplicates.
	/// </summary>
	private List<InAppManager.PurchasedProductInfo> m_listPurchasedProducts = new List<InAppManager.PurchasedProductInfo>();

	public static InAppManager.CheckInventoryCompleteEvent OnCheckInventoryCompleteEvent;

	public static InAppManager.PurchaseCompleteEvent OnPurchaseCompleteEvent;

	public static InAppManager.ConsumeCompleteEvent OnConsumeCompleteEvent;

	public static InAppManager Instance
	{
		get
		{
			// Reuses an InAppManager already in the scene. Otherwise it builds a persistent
			// GameObject carrying both this manager and its InAppListener, so a created instance
			// always comes with its event wiring.
			if (null == InAppManager.ms_instance)
			{
				InAppManager.ms_instance = (UnityEngine.Object.FindObjectOfType(typeof(InAppManager)) as InAppManager);
				if (null == InAppManager.ms_instance)
				{
					UnityEngine.GameObject gameObject = new UnityEngine.GameObject("InAppManager");
					UnityEngine.Object.DontDestroyOnLoad(gameObject);
					gameObject.AddComponent<InAppListener>();
					InAppManager.ms_instance = gameObject.AddComponent<InAppManager>();
				}
			}
			return InAppManager.ms_instance;
		}
	}

	/// <summary>
	/// Returns null until Instance has run once, and never creates an object.
	/// </summary>
	public static InAppManager Instance_noneCreate
	{
		get
		{
			return InAppManager.ms_instance;
		}
	}

	/// <summary>
	/// Resets to the state before Init. The next QueryInventory then needs an explicit product
	/// list, because the stored one is gone.
	/// </summary>
	public void Clear()
	{
		this.m_arrayProduct = null;
		this.IsAvailable = false;
		this.ActivatedProductID = null;
		this.m_listPurchasedProducts.Clear();
		this.m_dictStoreProductInfo.Clear();
	}

	public List<InAppManager.PurchasedProductInfo> GetPurchasedList()
	{
		return this.m_listPurchasedProducts;
	}

	public void Init(string[] arryProduct)
	{
		Prime31.GoogleIAB.init(this.appkey);
		// Kept only until the first QueryInventory, which uses it when given null.
		this.m_arrayProduct = arryProduct;
	}

	public void QueryInventory(string[] arrayProduct)
	{
		if (arrayProduct == null)
		{
			arrayProduct = this.m_arrayProduct;
		}
		Prime31.GoogleIAB.queryInventory(arrayProduct);
		// Cleared after one use, so a later QueryInventory(null) queries with null.
		this.m_arrayProduct = null;
	}

	public BraveRix.eStoreType GetStoreType()
	{
		return BraveRix.eStoreType.eStoreType_Android;
	}

	public void PurchaseItem(string product_id, string payload, string spot)
	{
		// Remembered so OnPurchase builds the record under this ID rather than the ID the store
		// reports.
		this.ActivatedProductID = product_id;
		Prime31.GoogleIAB.purchaseProduct(product_id, payload);
	}

	public void ConsumeItem(string product_id, long key)
	{
		// The saved record is removed before the consume request is sent, so it is gone even if
		// the consume later fails.
		this.ClearRecordData(key);
		Prime31.GoogleIAB.consumeProduct(product_id);
	}

	public string GetStoreProductFormatedPrice(string storeProductId)
	{
		if (this.m_dictStoreProductInfo.ContainsKey(storeProductId))
		{
			return this.m_dictStoreProductInfo[storeProductId].formattedPrice;
		}
		// Unknown IDs, including every ID before inventory arrives, give an empty string.
		return string.Empty;
	}

	public void OnAddStoreProductInfo(string storeProductId, string formattedPrice, string title, string description, string currencySymbol, string currencyCode)
	{
		InAppManager.StoreProductInfo storeProductInfo = null;
		// Updating the existing object in place keeps a single entry per product ID across
		// repeated inventory queries.
		if (this.m_dictStoreProductInfo.TryGetValue(storeProductId, out storeProductInfo))
		{
			storeProductInfo.formattedPrice = formattedPrice;
			storeProductInfo.title = title;
			storeProductInfo.description = description;
			storeProductInfo.currencySymbol = currencySymbol;
			storeProductInfo.currencyCode = currencyCode;
		}
		else
		{
			this.m_dictStoreProductInfo.Add(storeProductId, new InAppManager.StoreProductInfo(formattedPrice, title, description, currencySymbol, currencyCode));
		}
	}

	public void OnAddPurchasedProduct(Prime31.GooglePurchase data)
	{
		// The first purchase seen for a product ID wins; later ones with the same ID are ignored.
		if (this.m_listPurchasedProducts.Exists((InAppManager.PurchasedProductInfo r) => r.productID == data.productId))
		{
			return;
		}
		// The key is the current UTC tick count; nothing from the store is used for it.
		InAppManager.PurchasedProductInfo item = new InAppManager.PurchasedProductInfo(data.productId, data.originalJson, data.signature, System.DateTime.UtcNow.Ticks);
		this.m_listPurchasedProducts.Add(item);
	}

	private void LoadPurchaseProducts()
	{
		this.m_listPurchasedProducts.Clear();
		// PurchaseKeys holds comma-terminated keys, and each key names its own stored record JSON.
		string text = Singleton<LocalData>.Instance.Load(LocalData.DataType.PurchaseKeys.ToString(), string.Empty);
		if (!string.IsNullOrEmpty(text))
		{
			// For example, "123,456," splits into 123, 456 and an empty entry. Only keys whose
			// stored JSON is non-empty become records.
			string[] array = text.Split(new char[]
			{
				','
			});
			int i = 0;
			int num = array.Length;
			while (i < num)
			{
				string text2 = Singleton<LocalData>.Instance.Load(array[i], string.Empty);
				if (!string.IsNullOrEmpty(text2))
				{
					InAppManager.PurchasedProductInfo item = new InAppManager.PurchasedProductInfo(text2);
					this.m_listPurchasedProducts.Add(item);
				}
				i++;
			}
		}
	}

	public void OnCheckInventoryComplete(bool result)
	{
		if (InAppManager.OnCheckInventoryCompleteEvent != null)
		{
			InAppManager.OnCheckInventoryCompleteEvent(result);
		}
	}

	public void OnAwaitingVerificationData(string purchaseData, string signature)
	{
	}

	public void OnPurchase(string id, string receipt, string signature)
	{
		if (InAppManager.OnPurchaseCompleteEvent != null)
		{
			// A record is built only when a listener exists, using ActivatedProductID and the
			// current tick as its key. ActivatedProductID stays set until OnConsumeProduct or
			// OnPurchaseError clears it.
			InAppManager.PurchasedProductInfo purchasedProductInfo = new InAppManager.PurchasedProductInfo(this.ActivatedProductID, receipt, signature, System.DateTime.UtcNow.Ticks);
			InAppManager.OnPurchaseCompleteEvent(true, purchasedProductInfo, string.Empty, false);
		}
	}

	public void OnPurchaseError(string error, bool is_canceled)
	{
		if (InAppManager.OnPurchaseCompleteEvent != null)
		{
			InAppManager.OnPurchaseCompleteEvent(false, null, error, is_canceled);
		}
		// Cleared after notifying, so listeners can still read which product failed.
		this.ActivatedProductID = null;
	}

	public void OnConsumeProduct(string storeProductId = null)
	{
		if (InAppManager.OnConsumeCompleteEvent != null)
		{
			InAppManager.OnConsumeCompleteEvent(storeProductId);
		}
		// Cleared after notifying, which ends the link between the last PurchaseItem call and its
		// result.
		this.ActivatedProductID = null;
	}

	private void SaveRecordData(InAppManager.PurchasedProductInfo data)
	{
		// The key joins the PurchaseKeys list once, and the record JSON is stored under the key's
		// decimal text, which LoadPurchaseProducts reads back.
		Singleton<LocalData>.Instance.SaveRecord(LocalData.DataType.PurchaseKeys.ToString(), data.purchaseKey);
		Singleton<LocalData>.Instance.Save(data.purchaseKey.ToString(), data.ToJson());
	}

	private void ClearRecordData(long key)
	{
		Singleton<LocalData>.Instance.RemoveRecord(LocalData.DataType.PurchaseKeys.ToString(), key);
		Singleton<LocalData>.Instance.RemoveKey(key.ToString());
	}
}
