/*
 * Sells consumable gold and crystal packs through Unity IAP. Start begins store setup once,
 * registering one consumable per StoreProduct name under a shared id prefix. The OnInitialized
 * callback keeps the controller and extensions in static fields, which the buy and restore calls
 * require. A purchase started by BuyStoreProduct comes back through ProcessPurchase, which strips
 * the prefix and credits the matching amount to game data.
 */
using mobi.garnodor.data;
using UnityEngine;
using UnityEngine.Purchasing;

namespace mobi.garnodor
{
	public class InAppPurchases : MonoBehaviour, IStoreListener
	{
		/// <summary>
		/// Every store id is this prefix plus a StoreProduct name, for example "tapandmerge.Gold3".
		/// </summary>
		private const string StoreProductIdPrefix = "tapandmerge.";

		/// <summary>
		/// Static, so a later instance's Start sees an initialized store and skips setup.
		/// </summary>
		private static IStoreController _storeController;
		private static IExtensionProvider _storeExtensionProvider;

		public static InAppPurchases Instance;

		public enum StoreProduct
		{
			Diamond1,
			Diamond2,
			Diamond3,
			Diamond4,
			Diamond5,
			Diamond6,
			Gold1,
			Gold2,
			Gold3,
			Gold4,
			Gold5,
			Gold6
		}

		#region Callbacks

		public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
		{
			_storeController = controller;
			_storeExtensionProvider = extensions;
		}

		public void OnInitializeFailed(InitializationFailureReason error)
		{
			Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
		}

		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
		{
			// Removes the prefix to recover the enum name; an id shorter than the prefix makes
			// Substring throw.
			string productId = args.purchasedProduct.definition.id.Substring(StoreProductIdPrefix.Length);

			if (productId.Equals(StoreProduct.Diamond1.ToString()))
			{
				GameDataController.Instance.UpdateCrystal(30);
			}
			else if (productId.Equals(StoreProduct.Diamond2.ToString()))
			{
				GameDataController.Instance.UpdateCrystal(180);
			}
			else if (productId.Equals(StoreProduct.Diamond3.ToString()))
			{
				GameDataController.Instance.UpdateCrystal(420);
			}
			else if (productId.Equals(StoreProduct.Diamond4.ToString()))
			{
				GameDataController.Instance.UpdateCrystal(960);
			}
			else if (productId.Equals(StoreProduct.Diamond5.ToString()))
			{
				GameDataController.Instance.UpdateCrystal(2550);
			}
			else if (productId.Equals(StoreProduct.Diamond6.ToString()))
			{
				GameDataController.Instance.UpdateCrystal(5700);
			}
			else if (productId.Equals(StoreProduct.Gold1.ToString()))
			{
				// Gold packs go through AddGoldWithMultiplier rather than a plain add; crystal
				// packs use UpdateCrystal directly.
				GameDataController.Instance.AddGoldWithMultiplier(30);
			}
			else if (productId.Equals(StoreProduct.Gold2.ToString()))
			{
				GameDataController.Instance.AddGoldWithMultiplier(180);
			}
			else if (productId.Equals(StoreProduct.Gold3.ToString()))
			{
				GameDataController.Instance.AddGoldWithMultiplier(420);
			}
			else if (productId.Equals(StoreProduct.Gold4.ToString()))
			{
				GameDataController.Instance.AddGoldWithMultiplier(960);
			}
			else if (productId.Equals(StoreProduct.Gold5.ToString()))
			{
				GameDataController.Instance.AddGoldWithMultiplier(2550);
			}
			else if (productId.Equals(StoreProduct.Gold6.ToString()))
			{
				GameDataController.Instance.AddGoldWithMultiplier(5700);
			}
			else
			{
				Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
			}

			// Complete is returned on every path, including the unrecognized one, so the store
			// treats the transaction as finished.
			return PurchaseProcessingResult.Complete;
		}

		public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
		{
			Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
		}

		#endregion

		#region Monobehaviour

		private void Awake()
		{
			Instance = this;
		}

		private void Start()
		{
			if (_storeController == null)
			{
				InitializePurchasing();
			}
		}

		#endregion

		#region Initialization

		public void InitializePurchasing()
		{
			if (IsInitialized())
			{
				return;
			}

			var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

			// Each enum member is registered, so a new member also needs a branch in
			// ProcessPurchase to be credited.
			string[] productNames = System.Enum.GetNames(typeof(StoreProduct));

			foreach (var productName in productNames)
			{
				builder.AddProduct(StoreProductIdPrefix + productName, ProductType.Consumable);
			}

			// Setup finishes asynchronously: the store later calls OnInitialized or
			// OnInitializeFailed.
			UnityPurchasing.Initialize(this, builder);
		}

		private bool IsInitialized()
		{
			// Both references must be set; a failed setup leaves them null and buying only logs.
			return _storeController != null && _storeExtensionProvider != null;
		}

		#endregion

		#region Buying

		public void BuyStoreProduct(StoreProduct storeProduct)
		{
			// Concatenating the enum uses its name, so Diamond2 becomes "tapandmerge.Diamond2".
			BuyProductId(StoreProductIdPrefix + storeProduct);
		}

		private void BuyProductId(string productId)
		{
			// The store calls ProcessPurchase, which credits the pack, once the purchase is paid.
			if (IsInitialized())
			{
				_storeController.InitiatePurchase(productId);
			}
			else
			{
				Debug.Log("BuyProductId FAIL. Not initialized.");
			}
		}
		#endregion

		#region Restore

		public void RestorePurchases()
		{
			if (!IsInitialized())
			{
				Debug.Log("RestorePurchases FAIL. Not initialized.");
				return;
			}

			// Restoring is attempted only on Apple platforms; elsewhere it only logs.
			if (Application.platform == RuntimePlatform.IPhonePlayer ||
				Application.platform == RuntimePlatform.OSXPlayer)
			{
				Debug.Log("RestorePurchases started ...");

				var apple = _storeExtensionProvider.GetExtension<IAppleExtensions>();

				// The callback only reports whether the request ran; restored transactions come
				// back through ProcessPurchase.
				apple.RestoreTransactions((result) =>
				{
					Debug.Log("RestorePurchases continuing: " + result +
						". If no further messages, no purchases available to restore.");

				});
			}
			else
			{
				Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
			}
		}

		#endregion

	}
}
