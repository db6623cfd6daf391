using System;
using System.Collections;

using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Payload of onInitializationAttempted; wasSuccessful is true only when OnInitialized raises it,
/// while the timeout and OnInitializeFailed raise it with false and a reason in message.
/// </summary>
public class InitializationResponseEventArgs : EventArgs
{
	public bool wasSuccessful;
	public string message;

	public InitializationResponseEventArgs(bool wasSuccessful, string message)
	{
		this.wasSuccessful = wasSuccessful;
		this.message = message;
	}
}

/// <summary>
/// Payload of onResponseReceived; failureReason defaults to Unknown and is set from the store only
/// by OnPurchaseFailed, where wasSuccessful keeps its default of false.
/// </summary>
public class PurchaseResponseEventArgs : EventArgs
{
	public Product product;
	public bool wasSuccessful;
	public string message;
	public PurchaseFailureReason failureReason = PurchaseFailureReason.Unknown;
}

public class IAPManager : Singleton<IAPManager>, IStoreListener
{
	public static EventHandler<PurchaseResponseEventArgs> onResponseReceived;
	public static EventHandler<InitializationResponseEventArgs> onInitializationAttempted;

	/// <summary>
	/// Static, so the store connection survives scene loads and is shared across instances;
	/// Initialize skips setup once it is set.
	/// </summary>
	private static IStoreController m_StoreController;
	private static IExtensionProvider m_StoreExtensionProvider;

	/// <summary>
	/// The only product registered with the store, as non-consumable, and the only ID that
	/// ProcessPurchase accepts.
	/// </summary>
	private static string kProductID = "version.full"
	;

	public static void BuyProductByID(ProductName name)
	{
		// Unity's bool conversion treats a missing or destroyed instance as false, so the call
		// silently does nothing.
		if (!instance)
		{
			return;
		}
		// The enum name is converted through the string extension and lowercased to form the store
		// ID looked up below.
		var productId = name.ToString().AddSubstringBeforeCapitals(".").ToLower();
		instance.BuyProductByID(productId);
	}

	public static Product GetProductByID(ProductName name)
	{
		if (!instance)
		{
			return null;
		}
		var productId = name.ToString().AddSubstringBeforeCapitals(".").ToLower();
		return instance.GetProductByID(productId);
	}

	public static void RestorePurchases()
	{
		if (!instance)
		{
			return;
		}

		instance._RestorePurchases();
	}

	override protected void Initialize()
	{
		DontDestroyOnLoad(gameObject);
		if (m_StoreController == null)
		{
			InitializePurchasing();
		}
	}

	/// <summary>
	/// Blocks overlapping initialization; cleared by OnInitialized, OnInitializeFailed or the
	/// timeout, so a later call can retry.
	/// </summary>
	bool attemptingInitialization = false;

	private void InitializePurchasing()
	{
		if (attemptingInitialization || isInitialized)
		{
			return;
		}
		attemptingInitialization = true;

		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

		builder.AddProduct(kProductID, ProductType.NonConsumable);

		UnityPurchasing.Initialize(this, builder);
		// Restart the timer so only one timeout runs; it is started by name so OnInitialized and
		// OnInitializeFailed can stop it by name.
		StopCoroutine("InitializationTimeout");
		StartCoroutine("InitializationTimeout");
	}

	/// <summary>
	/// If neither store callback arrives within 10 seconds of scaled time, this reports failure and
	/// clears the flag so a later request can start initialization again.
	/// </summary>
	IEnumerator InitializationTimeout()
	{
		yield return new WaitForSeconds(10f);

		if (onInitializationAttempted != null)
		{
			onInitializationAttempted(this, new InitializationResponseEventArgs(false, "Initialization Timed Out"));
		}
		attemptingInitialization = false;
	}

	private bool isInitialized
	{
		get { return m_StoreController != null && m_StoreExtensionProvider != null; }
	}

	private Product GetProductByID(string productId)
	{
		try
		{
			// Not ready yet: start initialization and return null, so the caller has to try again
			// once onInitializationAttempted reports success.
			if (!isInitialized)
			{
				InitializePurchasing();
				this.Log("BuyProductID FAIL. Not initialized.", LogType.Log);
			}
			else
			{
				var product = m_StoreController.products.WithID(productId);

				if (product != null)
				{
					return product;
				}
				else
				{
					this.Log(string.Format("BuyProductID: FAIL. Not purchasing product '{0}', either is not found or is not available for purchase", productId), LogType.Log);
				}
			}
		}
		catch (Exception e)
		{
			this.Log("BuyProductID: FAIL. Exception during purchase. " + e, LogType.Log);
		}
		// Reached when not initialized, when the ID is unknown, or after a logged exception.
		return null;
	}

	private void BuyProductByID(string productId)
	{
		var product = GetProductByID(productId);
		if (product != null && product.availableToPurchase)
		{
			this.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id), LogType.Log);
			// Returns immediately; the outcome arrives later through ProcessPurchase or
			// OnPurchaseFailed, which both go through Respond.
			m_StoreController.InitiatePurchase(product);
		}
	}

	private void _RestorePurchases()
	{
		if (!isInitialized)
		{
			InitializePurchasing();
			Debug.Log("RestorePurchases FAIL. Not initialized.");
			return;
		}
		// Restore is only attempted on Apple players; restored purchases come back through
		// ProcessPurchase, and the callback only logs the result.
		if (Application.platform == RuntimePlatform.IPhonePlayer ||
			Application.platform == RuntimePlatform.OSXPlayer)
		{
			this.Log("RestorePurchases started ...", LogType.Log);
			var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
			apple.RestoreTransactions((result) =>
			{
				this.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.", LogType.Log);
			});
		}
		else
		{
			this.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform, LogType.Log);
		}
	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		StopCoroutine("InitializationTimeout");
		m_StoreController = controller;
		m_StoreExtensionProvider = extensions;

		if (onInitializationAttempted != null)
		{
			onInitializationAttempted(this, new InitializationResponseEventArgs(true, "Initialization Success"));
		}
		attemptingInitialization = false;
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
		StopCoroutine("InitializationTimeout");

		if (onInitializationAttempted != null)
		{
			onInitializationAttempted(this, new InitializationResponseEventArgs(false, "InitializationFailureReason:" + error));
		}
		attemptingInitialization = false;
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		var response = new PurchaseResponseEventArgs();
		response.product = args.purchasedProduct;

		// Ordinal comparison, so the ID must match kProductID exactly, including case.
		if (String.Equals(args.purchasedProduct.definition.id, kProductID, StringComparison.Ordinal))
		{
			response.message = string.Format("ProcessPurchase: Complete. Product: '{0}'", args.purchasedProduct.definition.id);
			response.wasSuccessful = true;
		}
		else
		{
			response.message = string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id);
			response.wasSuccessful = false;
			response.failureReason = PurchaseFailureReason.Unknown;
		}

		Respond(response);

		// Complete is returned in both branches, so the store treats every delivered purchase as
		// processed, even an unrecognized one.
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		var response = new PurchaseResponseEventArgs();
		response.product = product;
		response.failureReason = failureReason;
		response.message = string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
																		product.definition.storeSpecificId, failureReason);
		Respond(response);
	}

	private void Respond(PurchaseResponseEventArgs response)
	{
		// Messages are logged only in development builds, but the event is raised in every build.
		if (Debug.isDebugBuild)
		{
			Debug.Log(response.message);
		}
		if (onResponseReceived != null)
		{
			onResponseReceived(this, response);
		}

	}
}
