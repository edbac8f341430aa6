/*
 * Wraps Unity IAP as a singleton store listener. Init registers the ShopTable's Heart, Diamond and
 * Cash rows as consumables under the platform's product id, and OnInitialized keeps the controller
 * that later calls need. BuyProduct either credits locally, reports success off-device, or starts
 * a store purchase that carries an event group index. ProcessPurchase validates the receipt,
 * resolves the event group and hands the purchase to ConfirmPurchaseASync, which asks the server
 * to confirm it and finalizes it with the store. Every outcome reaches callers through
 * OnPurchaseResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.Purchasing.Security;

public class StoreUtil : Singleton<StoreUtil>, IStoreListener
{
    /// <summary>
    /// Kept after the first successful Init, so later calls reuse the same product configuration.
    /// </summary>
    private ConfigurationBuilder builder = null;
    /// <summary>
    /// Set only in OnInitialized; IsInitialized requires both these fields.
    /// </summary>
    private static IStoreController storeController;
    private static IExtensionProvider storeExtensionProvider;
    private IAppleExtensions appleExtensions;

    /// <summary>
    /// Receives the ShopData.Index on success, 0 on any failure, and -1 when the store reports a
    /// duplicate or already-pending purchase.
    /// </summary>
    public Action<int> OnPurchaseResult;

    /// <summary>
    /// Transaction ids whose server confirmation failed every retry; a later successful
    /// confirmation removes them. The list lives only in memory.
    /// </summary>
    private List<string> pendingTransactions;

    public void Init()
    {
        if (builder == null)
        {
            pendingTransactions = new List<string>();
            builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            // When the shop table is missing, Initialize is never reached and the builder is
            // dropped, so a later Init sets up the products again.
            if (Singleton<ShopTable>.Instance.Data == null)
            {
                Debug.LogError("ShopTable not initialized");
                builder = null;
                return;
            }

            // Only Heart, Diamond and Cash rows become store products; other rows cannot be bought
            // through the store.
            var itemList = Singleton<ShopTable>.Instance.Data.Where(item =>
                (item.ItemType == IAP_TABLE_TYPE.Heart) || (item.ItemType == IAP_TABLE_TYPE.Diamond) ||
                (item.ItemType == IAP_TABLE_TYPE.Cash)).ToArray();

            for (int i = 0; i < itemList.Length; i++)
            {
                var item = itemList[i];
                // On other platforms no products are added, so initialization runs with an empty
                // catalog.
                if (Application.platform == RuntimePlatform.Android)
                {
                    builder.AddProduct(item.GoogleProductId, ProductType.Consumable);
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    builder.AddProduct(item.AppleProductId, ProductType.Consumable);
                }
            }
        }

        Debug.Log("StoreUtil.Init");
        // Runs on every call, including repeats. The outcome arrives later in OnInitialized or
        // OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized()
    {
        return storeController != null && storeExtensionProvider != null;
    }

    /// <summary>
    /// Returns null on platforms other than Android and iPhone, or when the id is not in the
    /// catalog.
    /// </summary>
    private Product GetProduct(ShopData data)
    {
        Product product = null;
        if (Application.platform == RuntimePlatform.Android)
        {
            product = storeController.products.WithID(data.GoogleProductId);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            product = storeController.products.WithID(data.AppleProductId);
        }

        return product;
    }

    /// <summary>
    /// An eventGroupIndex of 0 means no event group is given.
    /// </summary>
    public void BuyProduct(ShopData data, int eventGroupIndex = 0)
    {
        if (data == null)
        {
            OnPurchaseResult?.Invoke(0);
            return;
        }

        // With no API server, diamonds and hearts are credited locally and success is reported
        // without the store.
        if (TestVars.useApiServer == false)
        {
            if (data.Diamond > 0)
            {
                Singleton<UserManager>.Instance.AddDiamondLocal(data.Diamond);
            }

            if (data.Heart > 0)
            {
                Singleton<UserManager>.Instance.AddHeartLocal(data.Heart);
            }

            OnPurchaseResult?.Invoke(data.Index);
            return;
        }

        // Editor and desktop builds report success without charging anything.
        if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
        {
            OnPurchaseResult?.Invoke(data.Index);
            return;
        }

        if (IsInitialized())
        {
            var product = GetProduct(data);
            if (product == null)
            {
                Debug.Log("StoreUtil.BuyProduct product null");
                OnPurchaseResult?.Invoke(0);
                return;
            }

            Debug.Log(string.Format("receipt {0} tx  {1}", product.hasReceipt, product.transactionID));

            if (product.availableToPurchase)
            {
                Debug.Log(string.Format("StoreUtil.BuyProduct {0}", product.definition.id));
                if (Application.platform == RuntimePlatform.Android)
                {
                    // The group index travels in the developer payload, for example
                    // {"eventGroupIndex":3}. GoogleUtil.ParseReceipt reads it back in
                    // ProcessPurchase.
                    var payload = new JSONObject
                    {
                        ["eventGroupIndex"] = eventGroupIndex
                    };
                    var payloadString = payload.ToString();
                    storeController.InitiatePurchase(product, payloadString);
                }
                else // iOS
                {
                    // iOS keeps the index under a per-product PlayerPrefs key. ProcessPurchase
                    // reads it, and it is deleted after a successful confirmation; buying the same
                    // product again overwrites it.
                    PlayerPrefs.SetInt(string.Format("eventGroupIndex.{0}", data.AppleProductId), eventGroupIndex);
                    storeController.InitiatePurchase(product);
                }
            }
            else
            {
                Debug.Log(string.Format("StoreUtil.BuyProduct product not available {0}", product.definition.id));
                OnPurchaseResult?.Invoke(0);
            }
        }
        else
        {
            Debug.Log("StoreUtil Not initialized");
            OnPurchaseResult?.Invoke(0);
        }
    }

    /// <summary>
    /// Returns null when the store is not initialized or the product is unknown.
    /// </summary>
    public ProductMetadata GetProductMeta(ShopData data)
    {
        if (!IsInitialized())
        {
            Debug.Log("StoreUtil Not initialized.");
            return null;
        }

        var product = GetProduct(data);
        if (product == null)
        {
            return null;
        }

        return product.metadata;
    }

    public void RestorePurchases()
    {
        if (!IsInitialized())
        {
            Debug.Log("StoreUtil Not initialized.");
            return;
        }

        // Restoring runs only on iPhone and only once the Apple extensions have been obtained.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Debug.Log("RestorePurchases started ...");

            if (appleExtensions != null)
            {
                appleExtensions.RestoreTransactions((result) =>
                {
                    Debug.Log("RestorePurchases continuing: " + result +
                              ". If no further messages, no purchases available to restore.");
                });
            }
        }
        else
        {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " +
                      Application.platform);
        }
    }


    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("StoreUtil OnInitialized");
        storeController = controller;
        storeExtensionProvider = extensions;

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // Apple extensions are fetched only on iPhone; elsewhere the field stays null.
            appleExtensions = extensions.GetExtension<IAppleExtensions>();
        }
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("StoreUtil OnInitializeFailed:" + error);
        // A failed initialization is reported to callers as a failed purchase.
        OnPurchaseResult?.Invoke(0);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        if (args.purchasedProduct == null)
        {
            Debug.Log("StoreUtil.ProcessPurchase null");
            OnPurchaseResult?.Invoke(0);
            return PurchaseProcessingResult.Complete;
        }

        var productId = args.purchasedProduct.definition.id;
        var receipt = args.purchasedProduct.receipt;

        Debug.Log(string.Format("StoreUtil.ProcessPurchase {0} Receipt: {1}", productId, receipt));

        // 0 means no event group has been found yet.
        var groupIndex = 0;
        ShopData product = null;

        var validPurchase = false;

        if (Application.platform == RuntimePlatform.Android)
        {
            GoogleUtil.ParseReceipt(receipt, out groupIndex);
            Debug.Log("groupIndex from payload " + groupIndex);

            product = Singleton<ShopTable>.Instance.Data.FirstOrDefault(item => item.GoogleProductId == productId);
            if (product == null)
            {
                Debug.Log("StoreUtil product null " + productId);
                OnPurchaseResult?.Invoke(0);
                // An unknown product id returns Pending, so the purchase is not finalized with the
                // store.
                return PurchaseProcessingResult.Pending;
            }

            // Validates the receipt signature locally against the tangle data and the given bundle
            // identifier.
            var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), "com.example.maybe");
            try
            {
                var result = validator.Validate(receipt);
                Debug.Log("Receipt valid");

                // Only Google Play receipts are handled. If none are present, validPurchase stays
                // false.
                foreach (IPurchaseReceipt rcpt in result)
                {
                    if (rcpt is GooglePlayReceipt googleReceipt)
                    {
                        Debug.Log("transactionID " + googleReceipt.transactionID);
                        Debug.Log("purchaseState " + googleReceipt.purchaseState);
                        Debug.Log("purchaseToken " + googleReceipt.purchaseToken);

                        if (product.IsEvent)
                        {
                            // The payload index comes first; failing that, the first event group
                            // currently on time is used. If the index is still 0, the exception
                            // below is caught, the purchase counts as invalid and stays pending.
                            if (groupIndex == 0)
                            {
                                var eventGroup = GetEventGroup();
                                if (eventGroup != null)
                                {
                                    groupIndex = eventGroup.Index;
                                    Debug.Log("groupIndex from table " + groupIndex);
                                }
                            }

                            if (groupIndex == 0)
                            {
                                throw new Exception("EventGroup Not Found");
                            }

                            // The call is not awaited, so ProcessPurchase returns before the
                            // server replies.
                            ConfirmPurchaseASync(args.purchasedProduct, product.Index, productId,
                                googleReceipt.purchaseToken, groupIndex);
                        }
                        else
                        {
                            ConfirmPurchaseASync(args.purchasedProduct, product.Index, productId,
                                googleReceipt.purchaseToken, 0);
                        }

                        validPurchase = true;

                        var metadata = storeController.products.WithID(product.GoogleProductId).metadata;
                        Singleton<BranchManager>.Instance.SendPurchaseEvent(
                            googleReceipt.transactionID,
                            metadata.isoCurrencyCode,
                            metadata.localizedPrice.ToString(),
                            product.ItemType
                        );

                        // A second BranchManager event carries the product id, table price, full
                        // receipt and purchase token.
                        Singleton<BranchManager>.Instance.SendPurchaseEvent(
                            product.GoogleProductId,
                            product.Price.ToString(),
                            args.purchasedProduct.receipt,
                            googleReceipt.purchaseToken
                        );
                    }
                }
            }
            catch (IAPSecurityException)
            {
                Debug.Log("IAPSecurityException");
                validPurchase = false;
            }
            catch (Exception exception)
            {
                Debug.LogError(exception.ToString());
                validPurchase = false;
            }
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            product = Singleton<ShopTable>.Instance.Data.FirstOrDefault(item => item.AppleProductId == productId);
            if (product == null)
            {
                Debug.Log("StoreUtil product null " + productId);
                OnPurchaseResult?.Invoke(0);
                return PurchaseProcessingResult.Pending;
            }

            var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), "com.example.maybe");

            try
            {
                var result = validator.Validate(receipt);
                Debug.Log("Receipt valid");


                // Without Apple extensions nothing is confirmed and validPurchase stays false.
                if (appleExtensions != null)
                {
                    var transactionIdentifier =
                        appleExtensions.GetTransactionReceiptForProduct(args.purchasedProduct);

                    if (product.IsEvent)
                    {
                        groupIndex = PlayerPrefs.GetInt(string.Format("eventGroupIndex.{0}", product.AppleProductId), 0);
                        Debug.Log("groupIndex from PlayerPrefs " + groupIndex);
                        if (groupIndex == 0)
                        {
                            var eventGroup = GetEventGroup();
                            if (eventGroup != null)
                            {
                                groupIndex = eventGroup.Index;
                                Debug.Log("groupIndex from table " + groupIndex);
                            }
                        }

                        if (groupIndex == 0)
                        {
                            throw new Exception("EventGroup Not Found");
                        }

                        ConfirmPurchaseASync(args.purchasedProduct, product.Index, productId,
                            transactionIdentifier, groupIndex);
                    }
                    else
                    {
                        ConfirmPurchaseASync(args.purchasedProduct, product.Index, productId,
                            transactionIdentifier, 0);
                    }

                    validPurchase = true;

                    var jsonData = JSON.Parse(receipt);
                    // The BranchManager events are sent only when the receipt JSON contains a
                    // TransactionID.
                    if (jsonData["TransactionID"] != null)
                    {
                        var metadata = storeController.products.WithID(product.AppleProductId).metadata;
                        Singleton<BranchManager>.Instance.SendPurchaseEvent(
                            (string) jsonData["TransactionID"],
                            metadata.isoCurrencyCode,
                            metadata.localizedPrice.ToString(),
                            product.ItemType
                        );
                        Singleton<BranchManager>.Instance.SendPurchaseEvent(
                            product.AppleProductId,
                            product.Price.ToString(),
                            transactionIdentifier,
                            null
                        );
                    }
                }
            }
            catch (IAPSecurityException)
            {
                Debug.Log("IAPSecurityException");
                validPurchase = false;
            }
            catch (Exception exception)
            {
                Debug.LogError(exception.ToString());
                validPurchase = false;
            }
        }

        if (!validPurchase)
        {
            Debug.Log("Receipt Invalid");
            OnPurchaseResult?.Invoke(0);
        }

        // Return a flag indicating whether this product has completely been received, or if the application needs
        // to be reminded of this purchase at next app launch.Use PurchaseProcessingResult.Pending when still
        // saving purchased products to the cloud, and when that save is delayed.
        return PurchaseProcessingResult.Pending;
    }


    /// <summary>
    /// Makes up to three server attempts, one second apart. Success or AlreadyConfirmed finalizes
    /// the purchase with the store, reports the shop index and clears the iOS key. InvalidProduct
    /// or InvalidPurchaseToken also finalizes it, so it is never delivered again, but reports 0.
    /// After three other errors the transaction id is recorded, 0 is reported and the store keeps
    /// the purchase pending.
    /// </summary>
    private async UniTask ConfirmPurchaseASync(Product product, int shopIndex,
        string productId, string purchaseToken, int eventGroupIndex)
    {
        Debug.Log("StoreUtil ConfirmPurchase " + productId);
        var retryCnt = 3;
        for (var i = 0; i < retryCnt; ++i)
        {
            ErrorCode result;

            if (Application.platform == RuntimePlatform.Android)
                result = await Singleton<UserManager>.Instance.ConfirmGooglePurchase(productId, purchaseToken,
                    eventGroupIndex);
            else
                result = await Singleton<UserManager>.Instance.ConfirmApplePurchase(productId, purchaseToken,
                    eventGroupIndex);

            Debug.Log(string.Format("StoreUtil ConfirmPurchase result {0}", result));
            if (ErrorCodeHelper.IsSuccess(result) || result == ErrorCode.AlreadyConfirmed)
            {
                storeController.ConfirmPendingPurchase(product);
                OnPurchaseResult?.Invoke(shopIndex);
                if (string.IsNullOrEmpty(product.transactionID) == false)
                {
                    pendingTransactions.Remove(product.transactionID);
                }

                if (Application.platform == RuntimePlatform.IPhonePlayer && eventGroupIndex > 0)
                {
                    PlayerPrefs.DeleteKey(string.Format("eventGroupIndex.{0}", productId));
                }

                return;
            }

            if (result == ErrorCode.InvalidProduct || result == ErrorCode.InvalidPurchaseToken)
            {
                storeController.ConfirmPendingPurchase(product);
                OnPurchaseResult?.Invoke(0);
                if (string.IsNullOrEmpty(product.transactionID) == false)
                {
                    pendingTransactions.Remove(product.transactionID);
                }

                return;
            }

            // The delay also follows the third failed attempt, so exhausting the retries takes
            // about three seconds plus three server calls.
            await UniTask.Delay(1000);
        }

        if (string.IsNullOrEmpty(product.transactionID) == false && pendingTransactions.IndexOf(product.transactionID) < 0)
        {
            pendingTransactions.Add(product.transactionID);
        }

        OnPurchaseResult?.Invoke(0);
    }


    /// <summary>
    /// Runs Init again, and so UnityPurchasing.Initialize, only when some confirmation failed every
    /// retry.
    /// </summary>
    public void InitIfPending()
    {
        Debug.Log("InitIfPending " + pendingTransactions.Count);
        if (pendingTransactions.Count > 0)
        {
            Init();
        }
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: {0}, PurchaseFailureReason: {1}",
            product.definition.storeSpecificId, failureReason));
        // These two reasons get -1 so callers can tell them apart from an ordinary failure.
        if (failureReason == PurchaseFailureReason.DuplicateTransaction ||
            failureReason == PurchaseFailureReason.ExistingPurchasePending)
        {
            OnPurchaseResult?.Invoke(-1);
        }
        else
        {
            OnPurchaseResult?.Invoke(0);
        }
    }

    /// <summary>
    /// Returns the first row in table order whose IsOnTime is true, or null if there is none.
    /// </summary>
    public EventGroupData GetEventGroup()
    {
        for (var i = 0; i < Singleton<EventGroupTable>.Instance.Data.Length; i++)
        {
            var data = Singleton<EventGroupTable>.Instance.Data[i];
            if (data.IsOnTime)
            {
                return data;
            }
        }

        return null;
    }
}
