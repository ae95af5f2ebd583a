// Stand-in for the phone's full-screen ad (IAdInterstitial): showing it prints a line.
using DaltaDor.Core.Services;

namespace DaltaDor.Host
{
    public class AdInterstitial : IAdInterstitial
    {
        private string _unitId;

        public void InitAd(string unitId)
        {
            _unitId = unitId;
        }

        public void ShowAd() => Phone.Out.WriteLine("Ad: interstitial " + _unitId + " shows");
    }
}
