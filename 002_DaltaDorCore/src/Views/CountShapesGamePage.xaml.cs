/*
 * Runs a shape-counting game page. The constructor builds a CountShapesGameEngine and binds the
 * page to the step view model returned by InitGame. On iOS, app sleep and resume are routed
 * through the page's own disappearing and appearing handlers, which pause and start the engine.
 * Answer buttons send the chosen option of the bound step to the engine. The navigation button
 * advances only after a step is finished, and once the game is completed it disposes the engine
 * and opens the finish page with the score.
 */
using System;
using System.Threading.Tasks;
using DaltaDor.Core.Game;
using DaltaDor.Core.Models;
using DaltaDor.Core.ViewModels;
using DaltaDor.Core.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaltaDor.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CountShapesGamePage : ContentPage, IDisposable
    {
        private CountShapesGameEngine _gameEngine;

        private MainPage MainPage => Application.Current.MainPage as MainPage;

        public CountShapesGamePage()
        {
            InitializeComponent();
            Localize();
            // Runs before the engine is created, so the page layout is settled before the first
            // step is bound.
            RemoveAd();
            
            _gameEngine = new CountShapesGameEngine(10);
            
            var bindingContext = _gameEngine.InitGame();
            BindingContext = bindingContext;

            HandleIosDisappearing();
        }

        private void HandleIosDisappearing()
        {
            // Only iOS gets these hooks, so only there does app sleep pause the engine through
            // OnDisappearing.
            if (Device.RuntimePlatform == Device.iOS)
            {
                var app = (App) Application.Current;
                app.AppSleep += AppOnSleep;
                app.AppResume += AppOnResume;
            }
        }

        private void AppOnSleep(object sender, EventArgs e)
        {
            this.OnDisappearing();
        }

        private void AppOnResume(object sender, EventArgs e)
        {
            this.OnAppearing();
        }

        private async Task ShowFinishPage()
        {
            var currentStep = BindingContext as GuessStepViewModel;
            await MainPage.NavigateToPage(new NavigationPage(new FinishPage(currentStep.Score)));
        }

        private async void ButtonNavigationOnClicked(object sender, EventArgs e)
        {
            var currentStep = BindingContext as GuessStepViewModel;
            var state = currentStep.State;

            // Advancing happens only from the Finished state; a click in any other state falls
            // through to the completion check.
            if (state == StepState.Finished)
            {
                var nextStep = _gameEngine.GoToNextStep();

                // If GoToNextStep returns the same instance, the binding is kept and the engine is
                // not started again.
                if (currentStep != nextStep)
                {
                    BindingContext = nextStep;
                    _gameEngine.Start();
                }
            }

            // Checked on every click, including clicks that did not advance.
            if (_gameEngine.IsGameCompleted())
            {
                _gameEngine.DisposeGame();
                await ShowFinishPage();
            }
        }

        private async void ButtonOnClicked(object sender, EventArgs e)
        {
            var currentStep = BindingContext as GuessStepViewModel;
            var button = sender as Button;
            // Any sender other than the four buttons leaves the index at 0 and picks the first
            // option.
            int buttonIndex = 0;
            
            if (button == Button0) buttonIndex = 0;
            if (button == Button1) buttonIndex = 1;
            if (button == Button2) buttonIndex = 2;
            if (button == Button3) buttonIndex = 3;

            var step = BindingContext as GuessStepViewModel;
            _gameEngine.HandleStep(step.Options[buttonIndex]);
        }

        private void Localize()
        {
            var localizer = DependencyService.Get<ILocalizer>();
            Title = localizer.GetString("CountShapesGamePage.Title");
            LabelScoreDescription.Text = localizer.GetString("CountShapesGamePage.LabelScoreDescription");
        }

        private void RemoveAd()
        {
            var appSettings = DependencyService.Get<AppSettings>();
            if (!appSettings.IsLite)
            {
                // Expects the ad view to be MainGrid's first child in row 0; zeroing that row's
                // height closes the gap it leaves.
                MainGrid.Children.RemoveAt(0);
                MainGrid.RowDefinitions[0].Height = 0;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The null-conditional covers calls after Dispose has cleared the engine.
            _gameEngine?.Pause();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _gameEngine?.Start();
        }

        public void Dispose()
        {
            // A repeated Dispose finds _gameEngine null and throws there, which the empty catch
            // absorbs.
            try
            {
                var app = (App) Application.Current;
                app.AppSleep -= AppOnSleep;
                app.AppResume -= AppOnResume;
                _gameEngine.DisposeGame();
                _gameEngine = null;
            }
            catch {}
        }
    }
}
