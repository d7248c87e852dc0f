// Stand-in for Plugin.InAppBilling (Google Play billing): the store answers unpaid (no purchases) unless a test sets the
// user's purchases with InAppBillingImplementation.SetPurchasesForTest.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType { InAppPurchase }
    public enum PurchaseState { Purchased, Refunded }
    public enum PurchaseError { NotOwned, ServiceDisconnected }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState State { get; set; }
        public bool IsAcknowledged { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error, string message = null) : base(message ?? error.ToString()) { PurchaseError = error; }
        public PurchaseError PurchaseError { get; }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(bool enablePendingPurchases = true);
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task<bool> AcknowledgePurchaseAsync(string purchaseToken);
    }

    public static class CrossInAppBilling
    {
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

        /// <summary>
        /// Connecting always succeeds. The plugin returns false when the Play billing service
        /// cannot be reached.
        /// </summary>
        public Task<bool> ConnectAsync(bool enablePendingPurchases = true) { IsConnected = true; return Task.FromResult(true); }
        public Task DisconnectAsync() { IsConnected = false; return Task.CompletedTask; }

        private void EnsureConnected()
        {
            if (!IsConnected) throw new InAppBillingPurchaseException(PurchaseError.ServiceDisconnected, "Billing client is not connected");
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            EnsureConnected();
            // The purchases come from SetPurchasesForTest, not from any store, and itemType is
            // ignored.
            return Task.FromResult<IEnumerable<InAppBillingPurchase>>(Owned);
        }

        public Task<bool> AcknowledgePurchaseAsync(string purchaseToken)
        {
            EnsureConnected();
            var owned = Owned.FirstOrDefault(p => p.PurchaseToken == purchaseToken);
            if (owned == null) throw new InAppBillingPurchaseException(PurchaseError.NotOwned, "No purchase with that token");
            owned.IsAcknowledged = true;
            return Task.FromResult(true);
        }
    }
}
