// Stand-in for Unity IAP (UnityEngine.Purchasing): a store on the frame loop that lists the products
// registered, answers every purchase unpaid unless a test lets the next one through, keeps a paid
// purchase pending until the game confirms it, and delivers pending ones again at the next start.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    /// <summary>
    /// Each product id registered on a ConfigurationBuilder becomes one Product object, kept by the
    /// per-run StandInStore across Initialize calls. Initialization and purchase outcomes reach the
    /// listener later, through Engine.Post. A paid purchase gets a JSON receipt and stays pending
    /// until ProcessPurchase returns Complete or the game calls ConfirmPendingPurchase.
    /// </summary>
    public interface IPurchasingModule { }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PaymentDeclined, ExistingPurchasePending, DuplicateTransaction }
    public enum InitializationFailureReason { NoProductsAvailable }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<string> ids = new List<string>();
        /// <summary>
        /// The modules passed in are ignored in this stub, whereas Unity IAP builds its store from
        /// them.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule module, params IPurchasingModule[] more) { return new ConfigurationBuilder(); }
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (!ids.Contains(id)) ids.Add(id);
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        /// <summary>
        /// Always the product id in this stub, whereas Unity IAP can give each store its own id
        /// through the IDs passed to AddProduct.
        /// </summary>
        public string storeSpecificId { get { return id; } }
    }

    /// <summary>The stand-in store knows no prices, so the price text is null and the game shows its own.</summary>
    public class ProductMetadata
    {
        public string localizedTitle { get; internal set; }
        public string localizedPriceString { get; internal set; }
        public decimal localizedPrice { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        /// <summary>
        /// Always true in this stub, whereas in Unity IAP it depends on the store having returned
        /// the product.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
        public bool hasReceipt { get { return receipt != null; } }
    }

    public class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();
        public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
        public Product purchasedProduct { get; private set; }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product, string payload);
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>();
    }

    public interface IAppleExtensions
    {
        void RestoreTransactions(Action<bool> callback);
        string GetTransactionReceiptForProduct(Product product);
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) { StandInStore.Current.Initialize(listener, builder); }
    }

    /// <summary>The store of this run: its products, the purchases awaiting the game's confirmation.</summary>
    public sealed class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        static readonly PerRun<StandInStore> run = new PerRun<StandInStore>();
        internal static StandInStore Current { get { return run.Value; } }

        /// <summary>Only a test calls this: the next purchase is paid instead of declined.</summary>
        public static void LetNextPurchaseThrough() { Current.paidNext = true; }

        readonly Dictionary<string, Product> known = new Dictionary<string, Product>();
        readonly List<Product> pending = new List<Product>();
        readonly HashSet<string> issued = new HashSet<string>();
        IStoreListener listener;
        bool paidNext;
        int transactions;

        public ProductCollection products { get; private set; } = new ProductCollection();

        internal void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            this.listener = listener;
            var collection = new ProductCollection();
            foreach (var id in builder.ids)
            {
                // The metadata holds the id as its title, a fixed currency code of KRW, no price
                // text and a zero price, whereas in Unity IAP the store supplies all of these.
                if (!known.TryGetValue(id, out var product))
                    known[id] = product = new Product
                    {
                        definition = new ProductDefinition { id = id },
                        metadata = new ProductMetadata { localizedTitle = id, isoCurrencyCode = "KRW" },
                    };
                collection.all.Add(product);
            }
            Engine.Post(() =>
            {
                if (collection.all.Count == 0)
                {
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                    return;
                }
                products = collection;
                listener.OnInitialized(this, this);
                foreach (var product in pending.ToList()) Deliver(product);
            });
        }

        public void InitiatePurchase(Product product) { InitiatePurchase(product, null); }

        public void InitiatePurchase(Product product, string payload)
        {
            var id = product.definition.id;
            if (pending.Contains(product))
            {
                Engine.Post(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending));
                return;
            }
            if (!paidNext)
            {
                Debug.Log("[Store] purchase of " + id + " not paid");
                Engine.Post(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
                return;
            }
            paidNext = false;
            var android = Application.platform == RuntimePlatform.Android;
            var tx = (android ? "GPA.stand-in." : "stand-in.") + ++transactions;
            product.transactionID = tx;
            var token = android ? "token." + tx : Convert.ToBase64String(Encoding.UTF8.GetBytes("app receipt " + tx));
            product.receipt = new JObject
            {
                ["Store"] = android ? "GooglePlay" : "AppleAppStore",
                ["TransactionID"] = tx,
                ["Payload"] = android ? GooglePayload(id, tx, token, payload) : token,
            }.ToString(Newtonsoft.Json.Formatting.None);
            pending.Add(product);
            issued.Add(product.receipt);
            issued.Add(token);
            Debug.Log("[Store] purchase of " + id + " paid, " + tx);
            Engine.Post(() => Deliver(product));
        }

        /// <summary>The store's purchase data and signature; the developer payload rides in it as Base64.</summary>
        static string GooglePayload(string id, string tx, string token, string payload)
        {
            var data = new JObject { ["orderId"] = tx, ["productId"] = id, ["purchaseState"] = 0, ["purchaseToken"] = token };
            if (payload != null)
                data["developerPayload"] = new JObject { ["developerPayload"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(payload)) }.ToString(Newtonsoft.Json.Formatting.None);
            return new JObject { ["json"] = data.ToString(Newtonsoft.Json.Formatting.None), ["signature"] = "" }.ToString(Newtonsoft.Json.Formatting.None);
        }

        void Deliver(Product product)
        {
            if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete)
                pending.Remove(product);
        }

        public void ConfirmPendingPurchase(Product product)
        {
            if (pending.Remove(product)) Debug.Log("[Store] purchase finished, " + product.transactionID);
        }

        /// <summary>Whether this store issued the receipt, or the token in it that the game sends its
        /// server, for a purchase that a test let through.</summary>
        internal bool Issued(string receipt) { return receipt != null && issued.Contains(receipt); }

        public T GetExtension<T>() { return this is T extension ? extension : default(T); }

        /// <summary>Only consumables are sold, and the store restores none of them.</summary>
        public void RestoreTransactions(Action<bool> callback) { Engine.Post(() => callback(true)); }

        public string GetTransactionReceiptForProduct(Product product)
        {
            return product.receipt == null ? "" : JObject.Parse(product.receipt)["Payload"].ToString();
        }
    }

    /// <summary>The JSON reader that ships with the store's code: objects, lists, strings, numbers; null for what is not JSON.</summary>
    public static class MiniJson
    {
        public static object JsonDecode(string json)
        {
            if (json == null) return null;
            try
            {
                return Plain(JToken.ReadFrom(new Newtonsoft.Json.JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = Newtonsoft.Json.DateParseHandling.None }));
            }
            catch (Newtonsoft.Json.JsonException) { return null; }
        }

        static object Plain(JToken token)
        {
            if (token is JObject o) return o.Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
            if (token is JArray a) return a.Select(Plain).ToList();
            return ((JValue)token).Value;
        }
    }
}
