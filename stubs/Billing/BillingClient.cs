// Stand-in for the platform's in-app billing service. Purchases answer unpaid (nothing is bought) unless a test's own call
// says otherwise; restoring restores nothing. The product catalogue (id to price) is empty until the host fills it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Billing
{
	public sealed class Product
	{
		public string Id { get; internal set; }
		public string Price { get; internal set; }
	}

	public static class BillingClient
	{
		private static bool s_AnswerPaid;

		static BillingClient() { UnityHost.Resetting += () => { s_AnswerPaid = false; Catalogue.Clear(); Purchases.Clear(); Connected = false; }; }

		public static readonly Dictionary<string, string> Catalogue = new Dictionary<string, string>();
		public static readonly List<string> Purchases = new List<string>();
		public static bool Connected { get; private set; }

		// Connects and answers with the catalogue's products among those asked for.
		public static void Connect(IEnumerable<string> productIds, Action<List<Product>> onProducts)
		{
			Connected = true;
			onProducts(productIds.Where(Catalogue.ContainsKey).Select(id => new Product { Id = id, Price = Catalogue[id] }).ToList());
		}

		// Only a test's own call sets purchases to succeed.
		public static void AnswerPurchases(bool paid) { s_AnswerPaid = paid; }

		public static void Purchase(string productId, Action<bool> onResult)
		{
			if (s_AnswerPaid) Purchases.Add(productId);
			onResult(s_AnswerPaid);
		}

		public static void RestorePurchases(Action<List<string>> onRestored) { onRestored(new List<string>()); }
	}
}
