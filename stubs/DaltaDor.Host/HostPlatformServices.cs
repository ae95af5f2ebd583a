// Stand-in for the phone's platform services (Device.PlatformServices): the platform is
// "Android", main-thread calls run at once on the host's main thread, timers and the animation
// ticker really tick, and sizes are plain numbers since nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DaltaDor.Host
{
    public class HostPlatformServices : IPlatformServices
    {
        // Running timers; a System.Threading.Timer nobody references may be collected and stop.
        private static readonly HashSet<Timer> _timers = new HashSet<Timer>();

        /// <summary>
        /// Always false here, even off the main thread, unlike Xamarin.Forms on Android, which
        /// reports true there.
        /// </summary>
        public bool IsInvokeRequired => false;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        /// <summary>
        /// Runs the action at once and reports its exceptions, where Android posts it to the main
        /// looper to run later.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => Phone.MainThread.TryRun(action);

        public Ticker CreateTicker() => new HostTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return Convert.ToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
            size == NamedSize.Micro ? 10 : size == NamedSize.Small || size == NamedSize.Caption ? 12
            : size == NamedSize.Medium ? 17 : size == NamedSize.Large ? 22 : size == NamedSize.Title ? 24
            : size == NamedSize.Header ? 19 : size == NamedSize.Body || size == NamedSize.Subtitle ? 16 : 14;

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// Every view measures 40 by 20 whatever its content or constraints, unlike Android, which
        /// measures the native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(40, 20));

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            // One-shot timer that rearms itself while the callback returns true, on the main thread.
            Timer timer = null;
            timer = new Timer(_ =>
            {
                var again = false;
                Phone.MainThread.TryRun(() => again = callback());
                lock (_timers)
                {
                    if (again)
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else if (_timers.Remove(timer))
                        timer.Dispose();
                }
            });
            lock (_timers)
                _timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void OpenUriAction(Uri uri) => throw new NotSupportedException("No browser on the host: " + uri);

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            throw new NotSupportedException("No network on the host: " + uri);

        public IIsolatedStorageFile GetUserStoreForApplication() =>
            throw new NotSupportedException("No isolated storage on the host");

        public void QuitApplication() => throw new NotSupportedException("The host can't quit the app");
    }
}
