/*
 * Runs a picture-guessing round. The constructor localizes the page, removes the ad row unless the
 * app is in lite mode, and makes the engine's first step view model the binding context. The
 * navigation button moves the current step through start, pause and next. Image taps pass the
 * chosen option to the engine only while the step is in progress. When the engine reports the game
 * complete, it is disposed and a finish page with the step's score opens; on iOS, app sleep pauses
 * the engine through OnDisappearing.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using DaltaDor.Core.Game;
using DaltaDor.Core.ViewModels;
using DaltaDor.Core.Models;
using DaltaDor.Core.Services;

namespace DaltaDor.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GuessOnlyPictureGamePage : ContentPage, IDisposable
    {
        private GuessOptionGameEngine _gameEngine;

        MainPage MainPage => Application.Current.MainPage as MainPage;
        public GuessOnlyPictureGamePage(OptionGameType type)
        {
            InitializeComponent();
            Localize(type);
            RemoveAd();

            _gameEngine = new GuessOptionGameEngine(type, 10);
            var viewModel = _gameEngine.InitGame();
            // The binding context always holds the current step, and every handler reads it back
            // as GuessStepViewModel.
            BindingContext = viewModel;

            HandleIosDisappearing();
        }

        private void HandleIosDisappearing()
        {
            if (Device.RuntimePlatform == "iOS")
                ((App) Application.Current).AppSleep += AppOnSleep;
        }

        private void AppOnSleep(object sender, EventArgs e)
        {
            OnDisappearing();
        }

        private async Task ShowFinishPage()
        {
            var currentStep = BindingContext as GuessStepViewModel;
            await MainPage.NavigateToPage(new NavigationPage(new FinishPage(currentStep.Score)));
        }

        private async void ButtonNavigationOnClicked(object sender, EventArgs e)
        {
            var currentStep = BindingContext as GuessStepViewModel;

            // Default and Paused both go through Start. A Finished step is replaced by the
            // engine's next step, which becomes the new binding context.
            switch (currentStep.State)
            {
                case StepState.Default:
                case StepState.Paused:
                    _gameEngine.Start();
                    break;
                case StepState.InProgress:
                    _gameEngine.Pause();
                    break;
                case StepState.Finished:
                    BindingContext = _gameEngine.GoToNextStep();
                    break;
            }

            // Completion is checked after every button press, whichever branch ran.
            if (_gameEngine.IsGameCompleted())
            {
                _gameEngine.DisposeGame();
                await ShowFinishPage();
            }

            // currentStep still refers to the step read before the switch, so after GoToNextStep
            // this reads that earlier step's state, not the new context's.
            CorrectOptionImage.IsVisible = !(currentStep.State == StepState.Finished);
        }

        private void ImageOnTapped(object sender, EventArgs e)
        {
            var currentStep = BindingContext as GuessStepViewModel;
            if (currentStep.State != StepState.InProgress)
                return;

            var control = sender as Frame;
            // A sender matching none of Frame0 to Frame8 falls back to index 0, the first option.
            var controlIndex = 0;
            if (control == Frame0) controlIndex = 0;
            if (control == Frame1) controlIndex = 1;
            if (control == Frame2) controlIndex = 2;
            if (control == Frame3) controlIndex = 3;
            if (control == Frame4) controlIndex = 4;
            if (control == Frame5) controlIndex = 5;
            if (control == Frame6) controlIndex = 6;
            if (control == Frame7) controlIndex = 7;
            if (control == Frame8) controlIndex = 8;

            var option = currentStep.Options[controlIndex];
            _gameEngine.HandleStep(option);

            // HandleStep may change the step's state, so visibility is recomputed here: the image
            // shows only while the step is not Finished.
            CorrectOptionImage.IsVisible = !(currentStep.State == StepState.Finished);
        }
        
        private void Localize(OptionGameType type)
        {
            var localizer = DependencyService.Get<ILocalizer>();
            Title = localizer.GetString($"GuessPictureGamePage.{type}Title");
            LabelScoreDescription.Text = localizer.GetString("GuessPictureGamePage.LabelScoreDescription");
        }

        private void RemoveAd()
        {
            var settings = DependencyService.Get<AppSettings>();
            // Outside lite mode, the first grid child is removed and row 0 is collapsed to zero
            // height.
            if (!settings.IsLite)
            {
                Grid.Children.RemoveAt(0);
                Grid.RowDefinitions[0].Height = 0;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The null-conditional covers calls after Dispose has set the engine to null.
            _gameEngine?.Pause();
        }

        public void Dispose()
        {
            // Exceptions are swallowed, so a second Dispose, where DisposeGame would hit a null
            // engine, does not throw.
            try
            {
                ((App) Application.Current).AppSleep -= AppOnSleep;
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
