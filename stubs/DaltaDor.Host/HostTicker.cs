// Stand-in for the phone's animation ticker (the display's frame clock): a timer that signals
// about sixty times a second on the host's main thread, so animations run and complete.
using System.Threading;
using Xamarin.Forms.Internals;

namespace DaltaDor.Host
{
    public class HostTicker : Ticker
    {
        private Timer _timer;

        protected override void EnableTimer()
        {
            if (_timer == null)
                _timer = new Timer(_ => Phone.MainThread.TryRun(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
