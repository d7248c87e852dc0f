// Stand-in for Plugin.InAppBilling (Google Play billing): the store answers unpaid (no purchases; a purchase attempt is
// cancelled) unless a test sets the user's purchases with InAppBillingImplementation.SetPurchasesForTest.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Host;

namespace Plugin.InAppBilling
{
    public enum ItemType { InAppPurchase, Subscription }
    public enum PurchaseState { Purchased, Canceled, Refunded, Purchasing, Failed, Restored, Deferred, FreeTrial, PaymentPending, Pending, Unknown }
    public enum ConsumptionState { NoYetConsumed, Consumed }
    public enum PurchaseError { BillingUnavailable, DeveloperError, ItemUnavailable, GeneralError, UserCancelled, AppStoreUnavailable, PaymentNotAllowed, PaymentInvalid, InvalidProduct, ProductRequestFailed, RestoreFailed, ServiceUnavailable, AlreadyOwned, NotOwned, FeatureNotSupported, ServiceDisconnected, ServiceTimeout }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public DateTime TransactionDateUtc { get; set; }
        public string ProductId { get; set; }
        public bool AutoRenewing { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState State { get; set; }
        public ConsumptionState ConsumptionState { get; set; }
        public bool IsAcknowledged { get; set; }
        public string Payload { get; set; }
        public override string ToString() => $"{ProductId} {State}{(IsAcknowledged ? " acknowledged" : "")}";
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error, string message = null) : base(message ?? error.ToString()) { PurchaseError = error; }
        public PurchaseError PurchaseError { get; }
    }

    public interface IInAppBilling : IDisposable
    {
        bool IsConnected { get; }
        Task<bool> ConnectAsync(bool enablePendingPurchases = true);
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null);
        Task<bool> AcknowledgePurchaseAsync(string purchaseToken);
    }

    public static class CrossInAppBilling
    {
        public static bool IsSupported => true;
        public static IInAppBilling Current { get; } = new InAppBillingImplementation();
    }

    public class InAppBillingImplementation : IInAppBilling
    {
        private static List<InAppBillingPurchase> purchases = new List<InAppBillingPurchase>();

        /// <summary>For tests only: the purchases the store reports for the user (none by default: unpaid).</summary>
        public static void SetPurchasesForTest(params InAppBillingPurchase[] purchases)
        {
            lock (typeof(InAppBillingImplementation)) InAppBillingImplementation.purchases = (purchases ?? new InAppBillingPurchase[0]).ToList();
        }

        private static List<InAppBillingPurchase> Owned { get { lock (typeof(InAppBillingImplementation)) return purchases.ToList(); } }

        public bool IsConnected { get; private set; }

        public Task<bool> ConnectAsync(bool enablePendingPurchases = true) { IsConnected = true; return Task.FromResult(true); }
        public Task DisconnectAsync() { IsConnected = false; return Task.CompletedTask; }

        private void EnsureConnected()
        {
            if (!IsConnected) throw new InAppBillingPurchaseException(PurchaseError.ServiceDisconnected, "Billing client is not connected");
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            EnsureConnected();
            return Task.FromResult<IEnumerable<InAppBillingPurchase>>(Owned);
        }

        /// <summary>Returns the user's purchase of that product when a test set one; otherwise the purchase is cancelled, as when the user backs out.</summary>
        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null)
        {
            EnsureConnected();
            var owned = Owned.FirstOrDefault(p => p.ProductId == productId);
            Phone.Log("I", "InAppBilling", "purchase " + productId + ": " + (owned != null ? owned.State.ToString() : "cancelled"));
            if (owned == null) throw new InAppBillingPurchaseException(PurchaseError.UserCancelled, "Purchase of " + productId + " was cancelled");
            return Task.FromResult(owned);
        }

        public Task<bool> AcknowledgePurchaseAsync(string purchaseToken)
        {
            EnsureConnected();
            var owned = Owned.FirstOrDefault(p => p.PurchaseToken == purchaseToken);
            if (owned == null) throw new InAppBillingPurchaseException(PurchaseError.NotOwned, "No purchase with that token");
            owned.IsAcknowledged = true;
            return Task.FromResult(true);
        }

        public void Dispose() => IsConnected = false;
    }
}
