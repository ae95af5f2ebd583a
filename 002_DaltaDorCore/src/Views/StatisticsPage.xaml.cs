/*
 * Shows saved answer statistics and lets the user reset them. The constructor builds the XAML
 * controls, fills their texts from the localizer, and removes the first child of MainStack when
 * the app is not lite. Each appearance binds a new UserSettingsViewModel; clearing saves a zeroed
 * one and binds it in its place.
 */
using DaltaDor.Core.Services;
using System;
using DaltaDor.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaltaDor.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatisticsPage : ContentPage
    {
        /// <summary>
        /// The `as` cast yields null if the current main page is not a MainPage, so navigation
        /// would then throw.
        /// </summary>
        private MainPage MainPage => Application.Current.MainPage as MainPage;

        public StatisticsPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which assigns the named labels and buttons it
            // writes to.
            Localize();
            RemoveAd();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            BindingContext = new UserSettingsViewModel();
        }

        private async void ButtonOnClicked(object sender, EventArgs e)
        {
            await MainPage.NavigateToPage("StartPage");
        }

        private void ButtonClearOnClicked(object sender, EventArgs e)
        {
            // All five counters are set to zero in a new object, and that same object is then
            // bound, so the page shows zeros at once.
            UserSettingsViewModel userSettings = new UserSettingsViewModel()
            {
                AnswersCount = 0,
                CorrectAnswers = 0,
                IncorrectAnswers = 0,
                Score = 0,
                OverallTime = 0
            };

            userSettings.Save();

            BindingContext = userSettings;
        }

        private void Localize()
        {
            ILocalizer localizer = DependencyService.Get<ILocalizer>();
            Title = localizer.GetString("StatisticsPage.Title");
            LabelScore.Text = localizer.GetString("StatisticsPage.LabelScore");
            LabelAccuracy.Text = localizer.GetString("StatisticsPage.LabelAccuracy");
            LabelAllAnswers.Text = localizer.GetString("StatisticsPage.LabelAllAnswers");
            LabelCorrectAnswers.Text = localizer.GetString("StatisticsPage.LabelCorrectAnswers");
            LabelIncorrectAnswers.Text = localizer.GetString("StatisticsPage.LabelIncorrectAnswers");
            LabelTime.Text = localizer.GetString("StatisticsPage.LabelTime");
            ButtonOk.Text = localizer.GetString("StatisticsPage.ButtonOk");
            ButtonClear.Text = localizer.GetString("StatisticsPage.ButtonClear");
        }

        private void RemoveAd()
        {
            if (!DependencyService.Get<Models.AppSettings>().IsLite)
            {
                // Index 0 depends on the XAML order of MainStack; moving another control to the
                // top would remove that control instead.
                MainStack.Children.RemoveAt(0);
            }
        }
    }
}
