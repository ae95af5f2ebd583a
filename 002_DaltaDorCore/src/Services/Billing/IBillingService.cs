using System.Threading.Tasks;

namespace DaltaDor.Core.Services.Billing
{
    /// <summary>
    /// In-app purchases of the platform's store.
    /// </summary>
    public interface IBillingService
    {
        bool IsBusy { get; }

        /// <summary>
        /// The store's message about the last purchase that did not succeed.
        /// </summary>
        string BillingResult { get; }

        Task TryConsumeAll();

        Task<bool> PurchaseAsync(string productId, string appId);
    }
}
