/*
 * Bridges the game and InAppManager. Start waits for PathManager, registers this instance and its
 * handlers, and requests the product ids listed in Session.Data. Failed lists and resuming from
 * pause retry after 10 seconds, throttled through a shared timestamp. A purchase shows a lock
 * overlay, sends the receipt to the server on success, and publishes the stored purchase event
 * once the server confirms.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Unity.EVDENIX;
using EVDENIX.Unity;

public class InAppStoreUpdateEvent
{
}

public class InAppStoreSystem : MonoBehaviour
{
	public string m_androidPublicKey;
	public GameObject m_prefabLock;

	private GameObject _lock;
	private InAppBuyEvent _purchase;
	private List<string> _productIDList = new List<string>();
	private List<InAppProduct> _productList = new List<InAppProduct>();
	
	private static InAppStoreSystem _instance;

	/// <summary>
	/// Set when an update starts, so refresh calls within 10 timestamp units of it are skipped.
	/// </summary>
	private static int _lastRefresh = 0;

	private static InAppStoreSystem Instance
	{
		get
		{
			return _instance;
		}
	}

	private IEnumerator Start()
	{
		// Until PathManager is ready, Instance stays null and RefreshProductList does nothing.
		do
		{
			yield return new WaitForEndOfFrame();
		}
		while (!PathManager.IsInitialized);

		_instance = this;

		InAppManager.OnProductListReceived += HandleOnProductListReceived;		
		InAppManager.OnProductListFailed += HandleOnProductListFailed;		
		
		InAppManager.OnWaitingConfirmation += HandleOnWaitingConfirmation;				
		
		InAppManager.OnPurchaseRestoration += HandleOnPurchaseRestoration;		
		InAppManager.OnPurchaseComplete += HandleOnPurchaseComplete;

		RefreshProductList();

		yield break;
	}
	
	/// <summary>
	/// Detaches every handler added in Start so callbacks stop reaching this object, and cancels
	/// pending delayed refreshes.
	/// </summary>
	private void OnDestroy()
	{
		InAppManager.OnProductListReceived -= HandleOnProductListReceived;		
		InAppManager.OnProductListFailed -= HandleOnProductListFailed;		
		
		InAppManager.OnWaitingConfirmation -= HandleOnWaitingConfirmation;				
		
		InAppManager.OnPurchaseRestoration -= HandleOnPurchaseRestoration;		
		InAppManager.OnPurchaseComplete -= HandleOnPurchaseComplete;
		StopAllCoroutines();
	}

	private void OnApplicationPause(bool paused)
	{
		if (PathManager.IsInitialized && !paused)
		{
			StartCoroutine(DelayedRefreshProductList());
		}
	}

	public static void RefreshProductList()
	{
		if (Instance != null && Utils.Timestamp(false) - _lastRefresh > 10)
			Instance.UpdateProductList();
	}

	/// <summary>
	/// Without an instance the purchase still starts, but no lock overlay is shown.
	/// </summary>
	public static void BuyProduct(string productID)
	{
		if (_instance != null)
		{
			_instance.Loading(true);
		}

		InAppManager.purchaseConsumableProduct(productID);
	}

	private void UpdateProductList()
	{
		_lastRefresh = Utils.Timestamp(false);

		List<string> l = new List<string>();
		for (int i=0; i<Session.Data.m_productData.Count; ++i)
		{
			InAppProductData d = Session.Data.m_productData[i];					
			
			l.Add(d.m_androidId);
		}
		
		SetInAppStore(l);
	}

	private void SetInAppStore(List<string> p_productIDList)
	{
		_productIDList.Clear();
		
		// An empty id list clears the stored ids and skips both the initialization and the
		// notification.
		if (p_productIDList.Count > 0)
		{
			_productIDList.AddRange(p_productIDList);
			InAppManager.Initialize(_productIDList.ToArray(), m_androidPublicKey);
			// Listeners such as the store carousel rebuild their cells on this event.
			NotificationSystem.Publish(new InAppStoreUpdateEvent());
		}
	}
	
	private void HandleOnProductListFailed(string p_errorMessage)
	{
		StartCoroutine(DelayedRefreshProductList());
	}

	private IEnumerator DelayedRefreshProductList()
	{
		yield return new WaitForSeconds(10.0f);
		RefreshProductList();
	}

	private void HandleOnProductListReceived(List<InAppProduct> p_productList)
	{
		_productList.Clear();
		_productList.AddRange(p_productList);
		
		_productList.Sort(delegate(InAppProduct x, InAppProduct y)
		{
			return x.ProductId.CompareTo(y.ProductId);
		});
		
		NotificationSystem.Publish(new InAppStoreUpdateEvent());
	}
	
	private void HandleOnPurchaseComplete(bool p_success, string p_error, Dictionary<string, object> p_dic)
	{
		Loading(false);
		if (p_success)
		{
			// p_dic must hold signature, signedData and productId, since a missing key throws.
			Dictionary<string, object> jsonref = new Dictionary<string, object>();
			Dictionary<string, object> billingData = new Dictionary<string, object>();
			
			jsonref.Add("platform", "android");
			billingData.Add("signature", p_dic["signature"].ToString());
			billingData.Add("signed_data", p_dic["signedData"].ToString());
			
			InAppProductData data = null;
			data = Session.Data.m_productData.Find (delegate(InAppProductData p) 
			                                        {
				return p.m_androidId.Equals(p_dic["productId"].ToString());
			} );
			
			if (data != null)
			{			
				jsonref.Add("shop_item_name_key", data.m_name);
				_purchase = new InAppBuyEvent() { m_name = data.m_name, m_itemAmount = data.m_amount.Value(CurrencyType.Premium) };
			}
			
			jsonref.Add("customer_data", billingData);
			// Both requests go out in one batch; only shop_buy has a callback, BuyHandler.
			RequestManager.BatchEvent("shop_buy", jsonref, BuyHandler);
			RequestManager.BatchEvent("user_money_get", null, null);
			RequestManager.BatchSend();
		}
		else
		{
			// Refresh the product list when purchase is incomplete in order to get the latest status of the product
			RefreshProductList();
		}
	}
	
	private void HandleOnPurchaseRestoration(string obj)
	{		
		
	}
	
	private void Loading(bool p_enable)
	{
		if (p_enable)
		{
			// Creates at most one overlay at a time; without a prefab, no overlay is shown.
			if (_lock == null && m_prefabLock != null)
			{
			_lock = GameObject.Instantiate(m_prefabLock) as GameObject;
			}
		}
		else
		{
			if (_lock != null)
			{
				Destroy(_lock);
			}
		}
	}
	
	private void HandleOnWaitingConfirmation(Dictionary<string, object> p_transaction)
	{			
		
	}
	
	/// <summary>
	/// Handles the server's answer to shop_buy. It finishes the pending store transaction either
	/// way and clears the stored purchase event, so that event is published at most once.
	/// </summary>
	public void BuyHandler(IDictionary p_values, bool p_success)
	{		
		Loading(false);
		InAppManager.finishPendingTransaction(null);

		// The pack arrives once the server has validated it.
		if (p_success && _purchase != null)
		{
			NotificationSystem.Publish(_purchase);
		}
		_purchase = null;

		PopupSystem.CloseAllPopups();
	}
}
