namespace DaltaDor.Core.Services
{
    /// <summary>
    /// A full-screen ad that the platform head loads ahead and shows on request.
    /// </summary>
    public interface IAdInterstitial
    {
        void InitAd(string unitId);

        void ShowAd();
    }
}
