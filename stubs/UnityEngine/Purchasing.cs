// Stand-in for Unity IAP (UnityEngine.Purchasing and .Extension): a store that answers unpaid, for running the game's scripts outside Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
	public interface IPurchasingModule { }
}

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

	public class StandardPurchasingModule : IPurchasingModule
	{
		static readonly StandardPurchasingModule s_Instance = new StandardPurchasingModule();
		public static StandardPurchasingModule Instance() => s_Instance;
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
		/// <summary>
		/// The modules passed in are ignored, and each call returns a new empty builder; Unity's
		/// builder is set up from the given purchasing module.
		/// </summary>
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();
		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			// The product type is dropped and the id doubles as the store-specific id; Unity's
			// ProductDefinition keeps the type.
			products.Add(new ProductDefinition(id, id));
			return this;
		}
	}

	public class ProductDefinition
	{
		public ProductDefinition(string id, string storeSpecificId) { this.id = id; this.storeSpecificId = storeSpecificId; }
		public string id { get; }
		public string storeSpecificId { get; }
	}

	public class ProductMetadata
	{
		public ProductMetadata(string priceString) { localizedPriceString = priceString; }
		public string localizedPriceString { get; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition, ProductMetadata metadata) { this.definition = definition; this.metadata = metadata; }
		public ProductDefinition definition { get; }
		public ProductMetadata metadata { get; }
		/// <summary>
		/// Always true in this stub; in Unity it reflects whether the store returned the product as
		/// purchasable.
		/// </summary>
		public bool availableToPurchase => true;
	}

	public class ProductCollection
	{
		readonly List<Product> products;
		internal ProductCollection(List<Product> products) { this.products = products; }
		// null for an id the store does not sell.
		public Product WithID(string id) => products.Find(p => p.definition.id == id);
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
		public Product purchasedProduct { get; }
	}

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IStoreExtension { }

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	// Every product costs PRICE. No purchase is paid: each ends in OnPurchaseFailed(PaymentDeclined) a frame later,
	// unless a test called TestApproveNextPurchase(), then that one purchase reaches ProcessPurchase.
	public abstract class UnityPurchasing
	{
		internal const string PRICE = "€1.97";
		static bool s_ApproveNext;
		static Runner s_Runner;

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			List<Product> products = builder.products.ConvertAll(d => new Product(d, new ProductMetadata(PRICE)));
			Store store = new Store(listener, new ProductCollection(products));
			NextFrame(() =>
			{
				if (products.Count == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				else listener.OnInitialized(store, store);
			});
		}

		// For tests only: the next purchase succeeds.
		internal static void TestApproveNextPurchase() { s_ApproveNext = true; }

		// Host hook for Engine.Reset.
		internal static void Reset() { s_ApproveNext = false; }

		// Answers come from a hidden object's coroutine, one frame later, as a store's callbacks would.
		static void NextFrame(Action action)
		{
			if (s_Runner == null)
			{
				GameObject go = new GameObject("UnityPurchasing");
				Object.DontDestroyOnLoad(go);
				s_Runner = go.AddComponent<Runner>();
			}
			s_Runner.StartCoroutine(Later(action));
		}

		static IEnumerator Later(Action action) { yield return null; action(); }

		class Runner : MonoBehaviour { }

		class Store : IStoreController, IExtensionProvider, IAppleExtensions
		{
			readonly IStoreListener listener;
			bool pending;
			public Store(IStoreListener listener, ProductCollection products) { this.listener = listener; this.products = products; }
			public ProductCollection products { get; }

			public void InitiatePurchase(Product product)
			{
				if (product == null || products.WithID(product.definition.id) != product) { listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable); return; }
				if (pending) { listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending); return; }
				pending = true;
				NextFrame(() =>
				{
					pending = false;
					bool approved = s_ApproveNext;
					s_ApproveNext = false;
					// The returned PurchaseProcessingResult is ignored, so Pending changes nothing
					// here; Unity keeps such a purchase pending until it is confirmed.
					if (approved) listener.ProcessPurchase(new PurchaseEventArgs(product));
					else listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				});
			}

			public T GetExtension<T>() where T : IStoreExtension => this is T extension ? extension : default(T);

			// Nothing was ever bought here, so nothing is restored.
			public void RestoreTransactions(Action<bool> callback) { NextFrame(() => callback(false)); }
		}
	}
}
