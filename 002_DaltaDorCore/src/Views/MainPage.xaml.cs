/*
 * Hosts the app's flyout shell, which keeps one cached navigation page per menu entry and swaps
 * them into the detail area. Each navigation first may ask for a store review and advances a
 * shared counter that triggers an interstitial ad, then replaces the detail page, disposes the
 * previous root page and closes the flyout. The counter is shared by both steps, so the review
 * prompt and the ad fall at fixed points of the same cycle. Prompt strings are reloaded from the
 * localizer whenever the pages are rebuilt.
 */
#region
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using DaltaDor.Core.Models;
using DaltaDor.Core.Services;
using DaltaDor.Core.ViewModels;
#endregion

namespace DaltaDor.Core.Views {
    [DesignTimeVisible(false)]
    [SuppressMessage("ReSharper", "AsyncConverter.ConfigureAwaitProblem")]
    [SuppressMessage("ReSharper", "AsyncConverter.AsyncWait")]
    public partial class MainPage {

        private string _addReviewCaption = "Brain Games";
        private string _addReviewText = "If you like the application please add positive reviews";
        private string _addReviewButtonOkText = "Add";
        private string _addReviewButtonLaterText = "Later";

        /// <summary>
        /// Navigation counter shared by the ad and review logic; starting at 2 means the first ad
        /// shows on the third counted navigation.
        /// </summary>
        private int _interstitialAdSkipped = 2;
        private int _interstitialAdSkippedThreshold = 4;

        /// <summary>
        /// Keys are page type names, so the constructor's typeof(StartPage).Name and
        /// nameof(StartPage) address the same entry.
        /// </summary>
        private readonly Dictionary<string, NavigationPage> _menuPages = new Dictionary<string, NavigationPage>();

        public MainPage() {
            InitializeComponent();
            InitMenuPages();

            // устанавливаем, что меню будет спрятано при запуске
            FlyoutLayoutBehavior = FlyoutLayoutBehavior.Popover;

            // Задаём первую страницу для центральной части
            Detail = _menuPages[typeof(StartPage).Name];
        }

        /// <summary>
        /// Localize runs first so the prompt fields hold current-language text; clearing allows a
        /// rebuild from ReInit without duplicate-key errors.
        /// </summary>
        private void InitMenuPages() {
            Localize();
            _menuPages.Clear();
            _menuPages.Add(nameof(StartPage), new NavigationPage(new StartPage()));
            _menuPages.Add(nameof(PurchasePage), new NavigationPage(new PurchasePage()));
            _menuPages.Add(nameof(AboutPage), new NavigationPage(new AboutPage()));
            _menuPages.Add(nameof(StatisticsPage), new NavigationPage(new StatisticsPage()));
            _menuPages.Add(nameof(RulesPage), new NavigationPage(new RulesPage()));
        }

        /// <summary>
        /// Re-registering the localizer before rebuilding lets the new pages, the menu and the
        /// prompt text pick up a changed language.
        /// </summary>
        public void ReInit() {
            DependencyService.Register<ILocalizer, Localizer>();
            InitMenuPages();
            Flyout = new MenuPage();
            Detail = _menuPages[typeof(StartPage).Name];
        }

        public async Task NavigateToPage(string page) {
            // Unknown names are ignored silently rather than throwing.
            if (!_menuPages.ContainsKey(page))
                return;
            NavigationPage newPage = _menuPages[page];
            await NavigateToPage(newPage);
        }

        public async Task NavigateToPage(NavigationPage newPage) {
            // Any exception from the review prompt or ad is swallowed so the page switch below
            // still happens.
            try {
                await ShowAddReview(newPage.RootPage);
                ShowInterstitialAd(newPage.RootPage);
            } catch {
                // ignored
            }
            if (newPage != null) {
                var oldPage = Detail as NavigationPage;

                Detail = newPage;
                if (oldPage != null) {
                    // The old root is disposed only after the new page is shown, so it is no
                    // longer displayed.
                    if (oldPage.RootPage is IDisposable disposable)
                        disposable.Dispose();
                }
                GC.Collect();
                // The short Android pause comes before closing the flyout.
                if (Device.RuntimePlatform == Device.Android)
                    await Task.Delay(100);
                IsPresented = false;
            }
        }

        private async Task<bool> ShowAddReview(Page page) {
            var userSettings = new UserSettingsViewModel();
            // Only prompts when the counter is exactly 1, i.e. once per five counted navigations,
            // before ShowInterstitialAd advances it.
            if (userSettings.IsRated || _interstitialAdSkipped != 1 || IsSkipAdPage(page)) return false;

            if (await DisplayAlert(
                                   _addReviewCaption,
                                   _addReviewText,
                                   _addReviewButtonOkText,
                                   _addReviewButtonLaterText
                                  )) {
                OpenAppInStore();
                userSettings.IsRated = true;
                userSettings.Save();
                return true;
            }

            return false;
        }

        private void ShowInterstitialAd(Page rootPage) {
            if (IsSkipAdPage(rootPage)) return;

            // From 2: navigations go 2→3, 3→4, then 4 resets to 0 and shows the ad (lite builds
            // only), then 0→1, then the review check sees 1 and 1→2, repeating.
            if (_interstitialAdSkipped != _interstitialAdSkippedThreshold)
                _interstitialAdSkipped++;
            else {
                _interstitialAdSkipped = 0;
                if (DependencyService.Get<AppSettings>().IsLite)
                    DependencyService.Get<IAdInterstitial>().ShowAd();
            }
        }

        private void OpenAppInStore() {
            var appProvider = DependencyService.Get<IAppProvider>();
            appProvider.GoToAppInStore(appProvider.GetAppId());
        }

        private bool IsSkipAdPage(Page rootPage) {
            // Only the listed game pages and FinishPage count toward ads and reviews; every other
            // root page, including PurchasePage, is skipped.
            if (typeof(GuessOnlyPictureGamePage) != rootPage.GetType() &&
                typeof(GuessWordGamePage) != rootPage.GetType() &&
                typeof(CalculatePage) != rootPage.GetType() &&
                typeof(ClickWordGamePage) != rootPage.GetType() &&
                typeof(GuessPuzzlePage) != rootPage.GetType() &&
                typeof(CountShapesGamePage) != rootPage.GetType() &&
                typeof(FinishPage) != rootPage.GetType() ) return true;
            if (typeof(PurchasePage) == rootPage.GetType()) return true;
            return false;
        }

        /// <summary>
        /// Overwrites the English defaults above with localized strings.
        /// </summary>
        private void Localize() {
            ILocalizer localizer = DependencyService.Get<ILocalizer>();
            _addReviewButtonLaterText = localizer.GetString("MainPage._addReviewButtonLaterText");
            _addReviewButtonOkText = localizer.GetString("MainPage._addReviewButtonOkText");
            _addReviewCaption = localizer.GetString("MainPage._addReviewCaption");
            _addReviewText = localizer.GetString("MainPage._addReviewText");
        }
    }
}
