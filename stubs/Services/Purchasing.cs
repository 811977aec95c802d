// Stand-in for Unity IAP (UnityEngine.Purchasing): a store whose products are the catalogue's market items priced in RUB; every purchase answers unpaid unless a test sets testAnswersPaid.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public class ProductDefinition
	{
		public string id;
	}

	public class Product
	{
		public ProductDefinition definition;
		public decimal price;
		public string currency = "RUB";
		public string title;
		public string receipt;

		public Product(string id, decimal price, string title)
		{
			definition = new ProductDefinition { id = id };
			this.price = price;
			this.title = title;
		}
	}

	public static class Store
	{
		/// <summary>Only a test's own code sets this; while false every purchase is declined.</summary>
		public static bool testAnswersPaid;

		static readonly Dictionary<string, Product> products = new Dictionary<string, Product>();
		static readonly HashSet<string> openReceipts = new HashSet<string>();
		static int transactions;

		/// <summary>Lists the products; onInitialized gets them on the next frame.</summary>
		public static void Initialize(List<Product> catalogue, System.Action<List<Product>> onInitialized)
		{
			foreach (var p in catalogue)
				products[p.definition.id] = p;
			Debug.Log("Store: " + catalogue.Count + " products");
			Later.Run(() => onInitialized(catalogue));
		}

		/// <summary>Answers on the next frame: onPaid with a receipt, or onFailed with the failure reason.</summary>
		public static void Purchase(string productId, System.Action<Product> onPaid, System.Action<string> onFailed)
		{
			Product product;
			products.TryGetValue(productId, out product);
			Later.Run(() => {
				if (product == null) {
					Debug.Log("Store: " + productId + " ProductUnavailable");
					onFailed("ProductUnavailable");
				} else if (!testAnswersPaid) {
					Debug.Log("Store: " + productId + " " + product.price + " RUB PaymentDeclined");
					onFailed("PaymentDeclined");
				} else {
					var bought = new Product(productId, product.price, product.title) { receipt = "GPA." + productId + "." + ++transactions };
					openReceipts.Add(bought.receipt);
					Debug.Log("Store: " + productId + " " + product.price + " RUB paid, receipt " + bought.receipt);
					onPaid(bought);
				}
			});
		}

		/// <summary>True once for each receipt this store issued (the purchase is then consumed).</summary>
		public static bool Verify(Product product)
		{
			return product.receipt != null && openReceipts.Remove(product.receipt);
		}
	}
}
