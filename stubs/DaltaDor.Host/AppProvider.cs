// Stand-in for the phone's IAppProvider (the Android head's ids and store links): fixed plain
// ids; opening the store prints the id it would open.
using DaltaDor.Core.Services;

namespace DaltaDor.Host
{
    public class AppProvider : IAppProvider
    {
        public string GetAppId() => "com.daltador.braingames.lite";

        public string GetAppUri() => "https://example.invalid/app";

        public string GetInterstitialAdUnitId() => "stub-interstitial";

        public string GetBannerAdUnitId() => "stub-banner";

        public string GetPurchaseProductId() => "scores300";

        public string GetProAppId() => "com.daltador.braingames";

        public void GoToAppInStore(string appId) => Phone.Out.WriteLine("Store: opens " + appId);
    }
}
