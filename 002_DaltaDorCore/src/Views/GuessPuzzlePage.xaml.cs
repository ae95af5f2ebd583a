/*
 * Runs a puzzle-then-guess game as a Xamarin.Forms page by handing input to a PuzzleGameEngine and
 * binding the page to whichever step view model the engine returns. The constructor localizes
 * text, drops the ad row unless the app is lite, sizes the board from the main page width and then
 * starts the engine. One navigation button cycles the current step through start, pause and
 * advance. When the engine reports completion, it is disposed and the finish page shows the score.
 * Tile taps and the four answer buttons feed HandleStep, but answers are refused with an alert
 * until the puzzle is complete.
 */
using System;
using System.CodeDom.Compiler;
using System.Threading.Tasks;
using DaltaDor.Core.Game;
using DaltaDor.Core.Models;
using DaltaDor.Core.Services;
using DaltaDor.Core.ViewModels;
using DaltaDor.Core.ViewModels.GameSteps;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace DaltaDor.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GuessPuzzlePage : ContentPage, IDisposable
    {
        private PuzzleGameEngine _gameEngine;

        private MainPage MainPage => Application.Current.MainPage as MainPage;

        private string _alertPuzzleNotCompleted = "Puzzle is not completed";

        private string _alertCompletePuzzle = "Please complete puzzle before guess the word";

        private string _alertButtonOkText = "OK";

        public GuessPuzzlePage()
        {
            InitializeComponent();

            Localize();

            RemoveAd();

            // Sizes are taken from the main page width once, here, and the page never recomputes
            // them.
            _gameEngine = new PuzzleGameEngine(GetPuzzleSize(), GetItemSize(), 5);
            var viewModel = _gameEngine.InitGame();

            BindingContext = viewModel;

            HandleIosDisappearing();
        }

        private void HandleIosDisappearing()
        {
            // Only iOS subscribes; the unsubscribe in Dispose runs on every platform, and removing
            // a handler that was never added has no effect.
            if (Device.RuntimePlatform == Device.iOS)
            {
                ((App) Application.Current).AppSleep += AppOnSleep;
            }
        }

        private void AppOnSleep(object sender, EventArgs e)
        {
            // Reuses the disappearing override so that app sleep pauses the engine exactly as
            // leaving the page does.
            OnDisappearing();
        }

        private Size GetPuzzleSize()
        {
            var itemSize = GetItemSize();
            // The board is 4 square items wide and 3 high plus 6 units; for a main width of 420
            // the item is 100, giving a 406 by 306 board.
            var width = itemSize.Width * 4 + 6;
            var height = itemSize.Height * 3 + 6;
            return new Size(width, height);
        }

        private Size GetItemSize()
        {
            // The cast truncates and the division is integral, so a width of 415 gives 395 / 4 =
            // 98.
            var currentWidth = (int)(Application.Current.MainPage.Width - 20);
            var size = currentWidth / 4;
            return new Size(size, size);
        }

        private async Task ShowFinishPage()
        {
            var currentStep = BindingContext as PuzzleStepViewModel;
            await MainPage.NavigateToPage(new NavigationPage(new FinishPage(currentStep.Score)));
        }

        private async void ButtonNavigationOnClicked(object sender, EventArgs e)
        {
            var currentStep = BindingContext as GuessStepViewModel;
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
                    // Clearing first detaches every binding, so the cells reset before the next
                    // step's view model is bound.
                    BindingContext = null; // to reset all celss.
                    BindingContext = _gameEngine.GoToNextStep();
                    break;
            }

            // Checked after every state change, so the finish page follows the step that ends the
            // game.
            if (_gameEngine.IsGameCompleted())
            {
                _gameEngine.DisposeGame();
                await ShowFinishPage();
            }
        }

        private async void ButtonOnClicked(object sender, EventArgs e)
        {
            var currentStep = this.BindingContext as PuzzleStepViewModel;
            if (!currentStep.IsPuzzleCompleted)
            {
                await this.DisplayAlert(_alertPuzzleNotCompleted, _alertCompletePuzzle, _alertButtonOkText);
                return;
            }

            var button = sender as Button;
            // Index 0 is the fallback if the sender matches none of the four buttons; the index
            // selects the answer from Options.
            int buttonIndex = 0;
            if (button == Button0)
                buttonIndex = 0;
            if (button == Button1)
                buttonIndex = 1;
            if (button == Button2)
                buttonIndex = 2;
            if (button == Button3)
                buttonIndex = 3;

            var step = BindingContext as PuzzleStepViewModel;

            _gameEngine.HandleStep(step.Options[buttonIndex]);
        }

        private void ImageOnTapped(object sender, EventArgs e)
        {
            var stack = (sender as Image);
            var item = stack.BindingContext as PuzzleItemViewModel;
            _gameEngine.HandleStep(item);
        }

        private void Localize()
        {
            var localizer = DependencyService.Get<ILocalizer>();

            Title = localizer.GetString("GuessPuzzlePage.Title");
            _alertPuzzleNotCompleted = localizer.GetString("GuessPuzzlePage._alertPuzzleNotCompleted");
            _alertCompletePuzzle = localizer.GetString("GuessPuzzlePage._alertCompletePuzzle");
            _alertButtonOkText = localizer.GetString("GuessPuzzlePage._alertButtonOkText");
            LabelScoreDescription.Text = localizer.GetString("GuessPuzzlePage.LabelScoreDescription");
        }

        private void RemoveAd()
        {
            // Lite settings keep the ad; otherwise the grid's first child is removed and row 0
            // collapses, on the assumption that the ad sits there.
            if (DependencyService.Get<AppSettings>().IsLite)
                return;
            MainGrid.Children.RemoveAt(0);
            MainGrid.RowDefinitions[0].Height = 0;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Null-conditional because Dispose clears the engine and the page can still disappear
            // afterwards.
            _gameEngine?.Pause();
        }

        public void Dispose()
        {
            // A repeated Dispose hits a null engine, and the catch swallows that exception.
            try
            {
                ((App)Application.Current).AppSleep -= AppOnSleep;
                this._gameEngine.DisposeGame();
                this._gameEngine = null;
            }
            catch
            {
                // ignored
            }
        }
    }
}
