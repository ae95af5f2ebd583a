// Stand-in for the phone's store billing (IBillingService): there is no store here, so a
// purchase fails with a message, unless a test sets Paid.
using System.Threading.Tasks;
using DaltaDor.Core.Services.Billing;

namespace DaltaDor.Host
{
    public class BillingService : IBillingService
    {
        // Only a test sets this, to see what the app does after a purchase that went through.
        public static bool Paid { get; set; }

        public bool IsBusy => false;

        public string BillingResult { get; private set; }

        public Task TryConsumeAll() => Task.CompletedTask;

        public Task<bool> PurchaseAsync(string productId, string appId)
        {
            BillingResult = Paid ? null : "The store is not available: the purchase did not go through";
            return Task.FromResult(Paid);
        }
    }
}
