// Stand-in for the studio's in-app billing module (Unity.EVDENIX.InAppManager / InAppProduct) over the
// store's billing service, which can't be had here. Initialize answers next frame with one product per id
// (title = id, prices 0.99, 1.99, … USD in id order). Every purchase answers UNPAID: OnPurchaseComplete
// (false, error, {productId}). Only a test may make the next purchase go through, by calling
// TestPayNextPurchase(signature, signedData) first; nothing in the game calls it.
using System;
using System.Collections.Generic;
using System.Globalization;
using PluginStandIns;
using UnityEngine;

namespace Unity.EVDENIX
{
	public class InAppProduct
	{
		public string ProductId { get; internal set; }
		public string Title { get; internal set; }
		public string Price { get; internal set; }
		public double RawPrice { get; internal set; }
		public string CurrencyCode { get; internal set; }
	}

	public static class InAppManager
	{
		public const string Unavailable = "Billing service unavailable";

		public static event Action<List<InAppProduct>> OnProductListReceived;
		public static event Action<string> OnProductListFailed;
		public static event Action<Dictionary<string, object>> OnWaitingConfirmation;
		public static event Action<string> OnPurchaseRestoration;
		public static event Action<bool, string, Dictionary<string, object>> OnPurchaseComplete;

		public static List<InAppProduct> ProductList { get; } = new List<InAppProduct>();

		static string[] _payment;	// signature, signedData of the one purchase a test lets through

		public static void Initialize(string[] productIds, string publicKey)
		{
			List<InAppProduct> products = new List<InAppProduct>();
			for (int i = 0; i < productIds.Length; i++)
			{
				double price = i + 0.99;
				products.Add(new InAppProduct { ProductId = productIds[i], Title = productIds[i], RawPrice = price,
					Price = price.ToString("0.00", CultureInfo.InvariantCulture), CurrencyCode = "USD" });
			}
			PluginRunner.NextFrame(() =>
			{
				ProductList.Clear();
				ProductList.AddRange(products);
				OnProductListReceived?.Invoke(new List<InAppProduct>(products));
			});
		}

		public static void purchaseConsumableProduct(string productId)
		{
			string[] payment = _payment;
			_payment = null;
			PluginRunner.NextFrame(() =>
			{
				Dictionary<string, object> result = new Dictionary<string, object> { { "productId", productId } };
				if (payment == null)
				{
					Debug.Log("Purchase of " + productId + " not paid: " + Unavailable);
					OnPurchaseComplete?.Invoke(false, Unavailable, result);
					return;
				}
				result["signature"] = payment[0];
				result["signedData"] = payment[1];
				OnPurchaseComplete?.Invoke(true, null, result);
			});
		}

		public static void finishPendingTransaction(string transaction)
		{
			Debug.Log("Billing: pending transaction finished");
		}

		// Test hook: the next purchase completes, paid, with this receipt.
		public static void TestPayNextPurchase(string signature, string signedData)
		{
			_payment = new[] { signature, signedData };
		}
	}
}
