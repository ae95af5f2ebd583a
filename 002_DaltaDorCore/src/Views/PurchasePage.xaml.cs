/*
 * Sets up a purchase page: the constructor fills in localized texts and, except in lite builds,
 * removes the top row of Grid. A button then buys a product through the billing service and adds
 * 300 to the saved score. All services come from DependencyService.
 */
using System;
using System.ComponentModel;
using DaltaDor.Core.Services;
using DaltaDor.Core.Services.Billing;
using DaltaDor.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppSettings = DaltaDor.Core.Models.AppSettings;

namespace DaltaDor.Core.Views
{
    [DesignTimeVisible(false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchasePage
    {
        /// <summary>
        /// Alert texts, filled by Localize in the constructor and used by the purchase handler for
        /// its messages.
        /// </summary>
        private string _scoreText;
        private string _okText;

        public PurchasePage()
        {
            InitializeComponent();
            Localize();
            RemoveAd();
        }

        private void Localize()
        {
            var localizer = DependencyService.Get<ILocalizer>();
            Title = localizer.GetString("PurchasePage.Title");
            LabelAppName.Text = localizer.GetString("PurchasePage.LabelAppName");
            SpanAppDescription.Text = localizer.GetString("PurchasePage.SpanAppDescription");
            SpanAppPurchasePro.Text = localizer.GetString("PurchasePage.SpanAppPurchasePro");
            ButtonPurchase.Text = localizer.GetString("PurchasePage.ButtonPurchase");
            ButtonPurchase300.Text = localizer.GetString("PurchasePage.ButtonPurchase300");

            _scoreText = localizer.GetString("FinishPage.LabelOverallScore");
            _okText = localizer.GetString("FinishPage.ButtonOk");
        }

        private async void ButtonPurchase300OnClicked(object sender, EventArgs e)
        {
            var appProvider = DependencyService.Get<IAppProvider>();
            var billingService = DependencyService.Get<IBillingService>();

            try
            {
                // A click while the billing service is busy does nothing, so a second tap cannot
                // start a second purchase.
                if (billingService.IsBusy)
                    return;

                await billingService.TryConsumeAll();

                var result = await billingService.PurchaseAsync(appProvider.GetPurchaseProductId(), appProvider.GetAppId());
                if (result)
                {
                    var userSettings = new UserSettingsViewModel();
                    // A negative stored score counts as empty: -5 becomes 300, while 120 becomes
                    // 420.
                    userSettings.Score = userSettings.Score < 0 ? 300 : userSettings.Score + 300;
                    userSettings.Save();
                    await DisplayAlert(Title, _scoreText + userSettings.Score.ToString(), _okText);
                }
                else if (!string.IsNullOrEmpty(billingService.BillingResult))
                {
                    await DisplayAlert(Title, billingService.BillingResult, _okText);
                }
            }
            catch (Exception exception)
            {
                // Any exception is shown as an alert, because this async void handler has no
                // caller to pass it to.
                await DisplayAlert(Title, exception.Message, _okText);
            }
        }

        private void RemoveAd()
        {
            var appSettings = DependencyService.Get<AppSettings>();
            if (appSettings.IsLite) return;

            // This assumes the first child of Grid sits in row 0, which is then set to zero
            // height.
            Grid.Children.RemoveAt(0);
            Grid.RowDefinitions[0].Height = 0;
        }
    }
}
