/*
 * Builds the end-of-game screen: the constructor pairs the finished game's score with the stored
 * overall score in a view model, fills the page texts from the localizer, and removes MainStack's
 * first child unless settings report lite. The OK button returns to the start page through the
 * application's main page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DaltaDor.Core.Services;
using DaltaDor.Core.ViewModels;
using DaltaDor.Core.Models;

namespace DaltaDor.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FinishPage : ContentPage
    {
        /// <summary>
        /// Is null when the application's main page is not a MainPage, because of the 'as' cast.
        /// </summary>
        private MainPage MainPage => Application.Current.MainPage as MainPage;

        public FinishPage(int gameScore)
        {
            // Must run first, since Localize and RemoveAd use controls that the XAML creates here.
            InitializeComponent();
            InitViewModel(gameScore);
            Localize();
            RemoveAd();
        }

        void InitViewModel(int gameScore)
        {
            var userSettingsViewModel = new UserSettingsViewModel();

            var viewModel = new FinishViewModel
            {
                GameScore = gameScore,
                OverallScore = userSettingsViewModel.Score
            };

            this.BindingContext = viewModel;
        }

        async void ButtonOnClicked(object sender, EventArgs e)
        {
            await MainPage.NavigateToPage("StartPage");
        }

        void Localize()
        {
            var localizer = DependencyService.Get<ILocalizer>();

            Title = localizer.GetString("FinishPage.Title");

            ButtonOk.Text = localizer.GetString("FinishPage.ButtonOk");
            LabelGameScore.Text = localizer.GetString("FinishPage.LabelGameScore");
            LabelOverallScore.Text = localizer.GetString("FinishPage.LabelOverallScore");
            LabelPlayMore.Text = localizer.GetString("FinishPage.LabelPlayMore");
            LabelResult.Text = localizer.GetString("FinishPage.LabelResult");
        }

        private void RemoveAd()
        {
            var appSettings = DependencyService.Get<AppSettings>();

            if (!appSettings.IsLite)
            {
                // Relies on the target element being first in MainStack; an empty stack makes
                // RemoveAt throw.
                MainStack.Children.RemoveAt(0);
            }
        }
    }
}
