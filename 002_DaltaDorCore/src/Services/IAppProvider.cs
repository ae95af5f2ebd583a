namespace DaltaDor.Core.Services
{
    /// <summary>
    /// Ids and store links of the edition that runs; each platform head provides it.
    /// </summary>
    public interface IAppProvider
    {
        string GetAppId();

        string GetAppUri();

        string GetInterstitialAdUnitId();

        string GetBannerAdUnitId();

        string GetPurchaseProductId();

        string GetProAppId();

        void GoToAppInStore(string appId);
    }
}
