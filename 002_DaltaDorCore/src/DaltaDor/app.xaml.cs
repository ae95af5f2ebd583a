/*
 * Starts the Xamarin.Forms app by registering types and language, preloading an interstitial ad
 * with the provider's unit id, then showing the main page. Sleep and resume are relayed through
 * two handler fields.
 */
using System;
using DaltaDor.Core.Ioc;
using DaltaDor.Core.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaltaDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// These are plain public fields rather than events, so any code holding App can reassign
        /// or raise them.
        /// </summary>
        public EventHandler AppSleep;
        public EventHandler AppResume;

        public App()
        {
            this.InitializeComponent();

            new Bootstrapper().RegisterTypes()
                .InitLanguage();

            // PreLoad InterstitialAd
            var str = DependencyService.Get<IAppProvider>().GetInterstitialAdUnitId();
            DependencyService.Get<IAdInterstitial>().InitAd(str);
            MainPage = new Core.Views.MainPage();
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Nothing happens when no handler is attached.
            AppSleep?.Invoke(this, new EventArgs());
        }

        protected override void OnResume()
        {
            AppResume?.Invoke(this, new EventArgs());
        }
    }
}
