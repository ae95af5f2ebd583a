/*
 * Runs one click game of the given type on a page of 25 tappable frames bound to the step's
 * options. The constructor localises the page, removes the banner in the full edition, and binds
 * the page to the step that InitGame returns. Taps go to the engine while the step is in progress;
 * the navigation button starts, pauses or advances the step, and once the engine reports the game
 * complete the page disposes the engine and opens the finish page with the step's score. Leaving
 * the page, and on iOS app sleep, pauses the engine.
 */
using System;
using System.Threading.Tasks;
using DaltaDor.Core.Models;
using DaltaDor.Core.Services;
using DaltaDor.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaltaDor.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClickPicturesGamePage : ContentPage, IDisposable
    {
        /// <summary>
        /// Created in the constructor and set to null by Dispose.
        /// </summary>
        private ClickOptionGameEngine _gameEngine;

        private MainPage MainPage => Application.Current.MainPage as MainPage;

        public ClickPicturesGamePage(OptionGameType type)
        {
            InitializeComponent();
            // Localize and RemoveAd reach named XAML elements, so they must follow
            // InitializeComponent.
            Localize(type);
            RemoveAd();

            _gameEngine = new ClickOptionGameEngine(type, 10);
            BindingContext = _gameEngine.InitGame();
            HandleIosDisappearing();
        }

        private void HandleIosDisappearing()
        {
            // Only on iOS is the page tied to the app's sleep event; Dispose detaches it.
            if (Device.RuntimePlatform == Device.iOS)
                ((App)Application.Current).AppSleep += AppOnSleep;
        }

        private void AppOnSleep(object sender, EventArgs e)
        {
            // iOS may not raise OnDisappearing when the app goes to sleep, so the timer is paused
            // here.
            OnDisappearing();
        }

        private async Task ShowFinishPage()
        {
            var currentStep = BindingContext as GuessStepViewModel;
            await MainPage.NavigateToPage(new NavigationPage(new FinishPage(currentStep.Score)));
        }

        private void OptionOnTapped(object sender, EventArgs e)
        {
            var currentStep = BindingContext as GuessStepViewModel;
            // Taps count only while the step runs.
            if (currentStep.State != StepState.InProgress)
                return;

            var frame = sender as Frame;
            // Frame N is bound to Options[N] in the XAML.
            var optionIndex = 0;
            // A sender matching no frame keeps index 0.
            if (frame == Frame0) optionIndex = 0;
            if (frame == Frame1) optionIndex = 1;
            if (frame == Frame2) optionIndex = 2;
            if (frame == Frame3) optionIndex = 3;
            if (frame == Frame4) optionIndex = 4;
            if (frame == Frame5) optionIndex = 5;
            if (frame == Frame6) optionIndex = 6;
            if (frame == Frame7) optionIndex = 7;
            if (frame == Frame8) optionIndex = 8;
            if (frame == Frame9) optionIndex = 9;
            if (frame == Frame10) optionIndex = 10;
            if (frame == Frame11) optionIndex = 11;
            if (frame == Frame12) optionIndex = 12;
            if (frame == Frame13) optionIndex = 13;
            if (frame == Frame14) optionIndex = 14;
            if (frame == Frame15) optionIndex = 15;
            if (frame == Frame16) optionIndex = 16;
            if (frame == Frame17) optionIndex = 17;
            if (frame == Frame18) optionIndex = 18;
            if (frame == Frame19) optionIndex = 19;
            if (frame == Frame20) optionIndex = 20;
            if (frame == Frame21) optionIndex = 21;
            if (frame == Frame22) optionIndex = 22;
            if (frame == Frame23) optionIndex = 23;
            if (frame == Frame24) optionIndex = 24;

            // The engine receives the bound option object itself.
            _gameEngine.HandleStep(currentStep.Options[optionIndex]);
        }

        private async void ButtonNavigationOnClicked(object sender, EventArgs e)
        {
            var currentStep = BindingContext as GuessStepViewModel;
            switch (currentStep.State)
            {
                // Default equals New, so the first press starts a new step.
                case StepState.Default:
                case StepState.Paused:
                    _gameEngine.Start();
                    break;
                case StepState.InProgress:
                    _gameEngine.Pause();
                    break;
                case StepState.Finished:
                    // The next step becomes the binding context, so every binding on the page
                    // moves to it.
                    BindingContext = _gameEngine.GoToNextStep();
                    break;
            }

            // Checked after each press, whatever state was handled.
            if (_gameEngine.IsGameCompleted())
            {
                _gameEngine.DisposeGame();
                await ShowFinishPage();
            }
        }

        private void Localize(OptionGameType type)
        {
            var localizer = DependencyService.Get<ILocalizer>();
            // Example: type Word looks up "ClickPicturesGamePage.WordTitle".
            Title = localizer.GetString($"ClickPicturesGamePage.{type}Title");
            LabelScoreDescription.Text = localizer.GetString("ClickPicturesGamePage.LabelScoreDescription");
        }

        private void RemoveAd()
        {
            // IsLite false means the full edition, which shows no banner.
            if (!DependencyService.Get<AppSettings>().IsLite)
            {
                // The ad view is the first child in the XAML; its row collapses so the tiles move
                // up.
                Grid.Children.RemoveAt(0);
                Grid.RowDefinitions[0].Height = 0;
            }
        }

        protected override void OnDisappearing()
        {
            // Also runs from AppOnSleep on iOS.
            base.OnDisappearing();
            // The engine is null after Dispose.
            _gameEngine?.Pause();
        }

        public void Dispose()
        {
            // Failures are swallowed; a second call meets the null engine and its exception is
            // caught here.
            try
            {
                ((App)Application.Current).AppSleep -= AppOnSleep;
                // The button handler already disposes the engine when the game completes, so it
                // can be disposed twice.
                _gameEngine.DisposeGame();
                _gameEngine = null;
            }
            catch
            {
                // ignored
            }
        }
    }
}
