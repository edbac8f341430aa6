// Stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security) and the generated
// tangles: the tangles hold no key, so every receipt is refused but one that the stand-in store issued
// for a purchase that a test's own call let through (StandInStore.LetNextPurchaseThrough).
using System;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message) { }
    }

    public interface IPurchaseReceipt { }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public string transactionID { get; internal set; }
        public int purchaseState { get; internal set; }
        public string purchaseToken { get; internal set; }
    }

    public static class GooglePlayTangle
    {
        public static byte[] Data() { return new byte[0]; }
    }

    public static class AppleTangle
    {
        public static byte[] Data() { return new byte[0]; }
    }

    public class CrossPlatformValidator
    {
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            if (!StandInStore.Current.Issued(unityIAPReceipt))
                throw new IAPSecurityException("no key to check the receipt's signature with");
            var receipt = JObject.Parse(unityIAPReceipt);
            if ((string)receipt["Store"] != "GooglePlay") return new IPurchaseReceipt[0];
            var data = JObject.Parse((string)JObject.Parse((string)receipt["Payload"])["json"]);
            return new IPurchaseReceipt[] { new GooglePlayReceipt { transactionID = (string)data["orderId"], purchaseState = (int)data["purchaseState"], purchaseToken = (string)data["purchaseToken"] } };
        }
    }
}
