using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class SignInAndStoreTests
{
    /// <summary>Each sign-in helper hands the caller a token and then reuses it (J3, J4); a cancelled sign-in is AccountTests' J3_J4.</summary>
    [Theory]
    [InlineData("Facebook")]
    [InlineData("Google")]
    [InlineData("Naver")]
    public void SignInGivesATokenAndReusesIt(string method)
    {
        Harness.Fresh();
        Application.platform = RuntimePlatform.Android;
        string token = "none yet";
        System.Func<bool> login = () =>
        {
            token = "none yet";
            if (method == "Facebook") FBUtil.Login(t => token = t);
            else if (method == "Google") GoogleUtil.Login(t => token = t, false);
            else NaverUtil.Login(t => token = t);
            return Host.Until(() => token != "none yet", 10);
        };
        Assert.True(login());
        var first = token;
        Assert.False(string.IsNullOrEmpty(first));
        Assert.True(method == "Facebook" ? FBUtil.IsLogin() : method == "Google" ? GoogleUtil.IsLogin() : NaverUtil.IsLogin());
        Assert.True(login());
        Assert.Equal(first, token);
    }

    class Listener : IStoreListener
    {
        public IStoreController store;
        public string receipt;
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions) { store = controller; }
        public void OnInitializeFailed(InitializationFailureReason error) { }
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) { receipt = e.purchasedProduct.receipt; return PurchaseProcessingResult.Pending; }
        public void OnPurchaseFailed(Product product, PurchaseFailureReason reason) { }
    }

    /// <summary>On Android the event group that the shop puts in the purchase's payload comes back out of the receipt (J21).</summary>
    [Theory]
    [InlineData("{\"eventGroupIndex\":3}", 3)]
    [InlineData("{\"eventGroupIndex\":\"3\"}", 3)]
    [InlineData("{\"eventGroupIndex\":\"spring\"}", 0)]
    public void EventGroupTravelsInTheAndroidPayload(string payload, int group)
    {
        Harness.Fresh();
        Application.platform = RuntimePlatform.Android;
        var listener = new Listener();
        UnityPurchasing.Initialize(listener, ConfigurationBuilder.Instance(StandardPurchasingModule.Instance()).AddProduct("novel.event.spring", ProductType.Consumable));
        Assert.True(Host.Until(() => listener.store != null, 5));
        var product = listener.store.products.WithID("novel.event.spring");

        StandInStore.LetNextPurchaseThrough();
        listener.store.InitiatePurchase(product, payload);
        Assert.True(Host.Until(() => listener.receipt != null, 5));
        GoogleUtil.ParseReceipt(listener.receipt, out var parsed);
        Assert.Equal(group, parsed);
    }
}
