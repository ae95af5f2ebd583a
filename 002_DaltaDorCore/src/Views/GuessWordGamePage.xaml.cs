/*
 * Runs a guessing round in which the player taps one of nine option frames, driven by a
 * GuessOptionGameEngine built from the game type and 10. BindingContext holds the current
 * GuessStepViewModel, and the tap and button handlers read its State to decide whether to pass an
 * option to the engine, start it, pause it or advance to the next step. Once the engine reports
 * completion, the game is disposed and a FinishPage with the step's score is shown. On iOS the
 * engine also pauses when the app sleeps, and Dispose detaches that handler and tears the engine
 * down.
 */
using System;
using System.Threading.Tasks;
using DaltaDor.Core.Game;
using DaltaDor.Core.Models;
using DaltaDor.Core.Services;
using DaltaDor.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaltaDor.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GuessWordGamePage : ContentPage, IDisposable
    {
        private GuessOptionGameEngine _gameEngine;

        private MainPage MainPage => Application.Current.MainPage as MainPage;

        public GuessWordGamePage(OptionGameType type)
        {
            InitializeComponent();
            Localize(type);
            RemoveAd();

            // The step returned by InitGame becomes the binding context, so the page shows it
            // before the game is started.
            _gameEngine = new GuessOptionGameEngine(type, 10);
            var initStep = _gameEngine.InitGame();
            BindingContext = initStep;
            HandleIosDisappearing();
        }

        private void HandleIosDisappearing()
        {
            // The App's AppSleep event is subscribed only on iOS; a sleeping app then goes through
            // OnDisappearing, which pauses the engine.
            if (Device.RuntimePlatform == Device.iOS)
            {
                ((App)Application.Current).AppSleep += AppOnSleep;
            }
        }

        private void AppOnSleep(object sender, EventArgs e)
        {
            this.OnDisappearing();
        }

        private async Task ShowFinishPage()
        {
            var currentStep = BindingContext as GuessStepViewModel;
            await MainPage.NavigateToPage(new NavigationPage(new FinishPage(currentStep.Score)));
        }

        private void OptionOnTapped(object sender, EventArgs e)
        {
            var currentStep = BindingContext as GuessStepViewModel;

            // Taps are ignored unless the step is in progress, so nothing can be chosen before
            // starting, while paused or after the step has finished.
            if (currentStep.State != StepState.InProgress)
            {
                return;
            }

            var frame = sender as Frame;
            // The tapped frame is mapped to its position, and that position indexes
            // currentStep.Options. A sender matching none of Frame0 to Frame8 keeps 0 and selects
            // the first option.
            var optionIndex = 0;
            if (frame == Frame0)
            {
                optionIndex = 0;
            }

            if (frame == Frame1)
            {
                optionIndex = 1;
            }

            if (frame == Frame2)
            {
                optionIndex = 2;
            }

            if (frame == Frame3)
            {
                optionIndex = 3;
            }

            if (frame == Frame4)
            {
                optionIndex = 4;
            }

            if (frame == Frame5)
            {
                optionIndex = 5;
            }

            if (frame == Frame6)
            {
                optionIndex = 6;
            }

            if (frame == Frame7)
            {
                optionIndex = 7;
            }

            if (frame == Frame8)
            {
                optionIndex = 8;
            }

            _gameEngine.HandleStep(currentStep.Options[optionIndex]);
        }

        private async void ButtonNavigationOnClicked(object sender, EventArgs e)
        {
            var currentStep = BindingContext as GuessStepViewModel;
            // One button covers every state: Default or Paused starts the engine, InProgress
            // pauses it, and Finished replaces BindingContext with the engine's next step.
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

            // This is checked after every click, so completion is noticed right after advancing,
            // and the game is disposed before the finish page opens.
            if (_gameEngine.IsGameCompleted())
            {
                _gameEngine.DisposeGame();
                await ShowFinishPage();
            }
        }

        private void Localize(OptionGameType type)
        {
            var localizer = DependencyService.Get<ILocalizer>();
            if (type == OptionGameType.Word)
            {
                Title = localizer.GetString("GuessWordGamePage.WordTitle");
            }
            else if (type == OptionGameType.Number)
            {
                Title = localizer.GetString("GuessWordGamePage.NumberTitle");
            }

            LabelScoreDescription.Text = localizer.GetString("GuessWordGamePage.LabelScoreDescription");
        }

        private void RemoveAd()
        {
            var appSettings = DependencyService.Get<AppSettings>();
            // In a non-lite build the ad is removed as the Grid's first child and row 0 is
            // collapsed to zero height, which assumes the ad sits at both index 0 and row 0.
            if (!appSettings.IsLite)
            {
                Grid.Children.RemoveAt(0);
                Grid.RowDefinitions[0].Height = 0;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The null-conditional call matters because Dispose sets _gameEngine to null and the
            // page can still disappear afterwards.
            _gameEngine?.Pause();
        }

        public void Dispose()
        {
            // Any exception raised during teardown is swallowed, including the one thrown on a
            // second call once _gameEngine is already null.
            try
            {
                ((App)Application.Current).AppSleep -= AppOnSleep;
                _gameEngine.DisposeGame();
                _gameEngine = null;
            }
            catch { }
        }
    }
}
