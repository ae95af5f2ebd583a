// Stand-in for the phone itself: starts the app as Xamarin.Forms' Android platform would (its
// services, a main thread) and does a renderer's part for the pages it shows: enables them and
// every view in them (also those added later), lays the main page out to the screen and sends
// Appearing/Disappearing as the Detail page changes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using DaltaDor.Core.Services;
using DaltaDor.Core.Services.Billing;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DaltaDor.Host
{
    public static class Phone
    {
        private static readonly object _alertSubscriber = new object();
        private static readonly List<AlertArguments> _alerts = new List<AlertArguments>();
        private static Page _shownPage;

        // Everything the phone shows outside the app's pages (store, ads, errors) is written here.
        public static TextWriter Out { get; set; } = Console.Out;

        public static HostMainThread MainThread { get; } = new HostMainThread();

        // Exceptions the app threw where a phone would have crashed (async void handlers, timers).
        public static List<Exception> Errors { get; } = new List<Exception>();

        public static App App { get; private set; }

        // The alert the app shows and waits on, or null.
        public static AlertArguments PendingAlert
        {
            get { lock (_alerts) return _alerts.Count > 0 ? _alerts[0] : null; }
        }

        public static string DefaultPropertiesPath()
        {
            var path = Environment.GetEnvironmentVariable("DALTADOR_PROPERTIES");
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                                    ".local", "share", "DaltaDor", "properties.json");
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            return path;
        }

        public static App Start(string propertiesPath)
        {
            Device.PlatformServices = new HostPlatformServices();
            Device.Info = new HostDeviceInfo();
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new HostSystemResources());
            DependencyService.RegisterSingleton<IDeserializer>(new PropertiesFile(propertiesPath));
            DependencyService.RegisterSingleton<IAppProvider>(new AppProvider());
            DependencyService.RegisterSingleton<IAdInterstitial>(new AdInterstitial());
            DependencyService.RegisterSingleton<IBillingService>(new BillingService());

            lock (_alerts)
                _alerts.Clear();
            lock (Errors)
                Errors.Clear();
            MessagingCenter.Unsubscribe<Page, AlertArguments>(_alertSubscriber, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(_alertSubscriber, Page.AlertSignalName, (page, alert) =>
            {
                lock (_alerts)
                    _alerts.Add(alert);
            });

            App = MainThread.Run(() =>
            {
                var app = new App();
                // A renderer is made for each element added to the shown app, so it is laid out.
                app.DescendantAdded += (sender, e) => Enable(e.Element);
                app.SendStart();
                Render(app);
                return app;
            });
            WaitForApp();
            return App;
        }

        // Waits (at most the timeout) until the app's handlers have finished or an alert waits
        // for an answer, then shows whatever pages came up.
        public static void WaitForApp(int timeoutMilliseconds = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!MainThread.IsIdle && PendingAlert == null && watch.ElapsedMilliseconds < timeoutMilliseconds)
                Thread.Sleep(5);
            if (App != null)
                MainThread.Run(() => Render(App));
        }

        // Answers the pending alert: its accept button's text says yes, any other line no (or OK).
        public static void Answer(string line)
        {
            AlertArguments alert;
            lock (_alerts)
            {
                if (_alerts.Count == 0)
                    return;
                alert = _alerts[0];
                _alerts.RemoveAt(0);
            }
            MainThread.Run(() => alert.SetResult(alert.Accept != null && line.Trim() == alert.Accept));
            WaitForApp();
        }

        public static void Report(Exception exception)
        {
            lock (Errors)
                Errors.Add(exception);
            Out.WriteLine("App error: " + exception);
        }

        // A renderer's part; call on the main thread.
        private static void Render(App app)
        {
            var page = app.MainPage;
            if (page == null)
                return;
            if (page == _shownPage)
                return;
            // The views added from now on are enabled as they are added (DescendantAdded).
            Enable(page);

            if (_shownPage != null)
            {
                _shownPage.PropertyChanging -= OnMainPageChanging;
                _shownPage.PropertyChanged -= OnMainPageChanged;
            }
            _shownPage = page;
            page.PropertyChanging += OnMainPageChanging;
            page.PropertyChanged += OnMainPageChanged;

            var screen = new Rectangle(Point.Zero, HostDeviceInfo.ScreenSize);
            if (page is IFlyoutPageController flyoutController)
            {
                flyoutController.FlyoutBounds = screen;
                flyoutController.DetailBounds = screen;
            }
            page.Layout(screen);

            page.SendAppearing();
            if (page is FlyoutPage flyoutPage)
            {
                flyoutPage.Flyout?.SendAppearing();
                flyoutPage.Detail?.SendAppearing();
            }
        }

        private static void Enable(Element element)
        {
            if (element is VisualElement visualElement)
                visualElement.IsPlatformEnabled = true;
            foreach (var child in element.LogicalChildren)
                Enable(child);
        }

        private static void OnMainPageChanging(object sender, Xamarin.Forms.PropertyChangingEventArgs e)
        {
            var flyoutPage = sender as FlyoutPage;
            if (e.PropertyName == nameof(FlyoutPage.Detail))
                flyoutPage?.Detail?.SendDisappearing();
            if (e.PropertyName == nameof(FlyoutPage.Flyout))
                flyoutPage?.Flyout?.SendDisappearing();
        }

        private static void OnMainPageChanged(object sender, PropertyChangedEventArgs e)
        {
            var flyoutPage = sender as FlyoutPage;
            var shown = e.PropertyName == nameof(FlyoutPage.Detail) ? flyoutPage?.Detail
                      : e.PropertyName == nameof(FlyoutPage.Flyout) ? flyoutPage?.Flyout
                      : null;
            if (shown == null)
                return;
            shown.SendAppearing();
        }
    }
}
