/*
 * The test checks how receipts of Android purchases are parsed when the purchase goes through the
 * Unity IAP API. Listener keeps the controller given on initialisation and the receipt of the
 * processed purchase. It returns Pending, so the purchase is never completed. A purchase is made
 * with a payload whose eventGroupIndex is a word, and ParseReceipt is expected to give 0 for it.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class SignInAndStoreTests
{
    class Listener : IStoreListener
    {
        public IStoreController store;
        public string receipt;
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions) { store = controller; }
        public void OnInitializeFailed(InitializationFailureReason error) { }
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) { receipt = e.purchasedProduct.receipt; return PurchaseProcessingResult.Pending; }
        public void OnPurchaseFailed(Product product, PurchaseFailureReason reason) { }
    }

    /// <summary>On Android an event group in the purchase's payload that is no number comes out of the receipt as none.</summary>
    [Fact]
    public void AnEventGroupThatIsNoNumberComesOutOfTheAndroidPayloadAsNone()
    {
        Harness.Fresh();
        Application.platform = RuntimePlatform.Android;
        var listener = new Listener();
        UnityPurchasing.Initialize(listener, ConfigurationBuilder.Instance(StandardPurchasingModule.Instance()).AddProduct("novel.event.spring", ProductType.Consumable));
        // Both waits use a limit of 5, first for the store to initialise and then for the purchase
        // to be processed.
        Assert.True(Host.Until(() => listener.store != null, 5));
        var product = listener.store.products.WithID("novel.event.spring");

        StandInStore.LetNextPurchaseThrough();
        listener.store.InitiatePurchase(product, "{\"eventGroupIndex\":\"spring\"}");
        Assert.True(Host.Until(() => listener.receipt != null, 5));
        GoogleUtil.ParseReceipt(listener.receipt, out var parsed);
        Assert.Equal(0, parsed);
    }
}
