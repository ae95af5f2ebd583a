/*
 * Runs one round of a formula-guessing game on a page. The constructor localizes the text, hides
 * the ad row for non-lite builds, creates the engine, binds the first step and starts it. The four
 * answer buttons pass the chosen option to the engine. The navigation button moves on from a
 * finished step, and once the engine reports completion it disposes the game and opens the finish
 * page with the score. Page and iOS app lifecycle events pause and restart the engine.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DaltaDor.Core.Services;
using DaltaDor.Core.ViewModels;
using System.Threading.Tasks;

namespace DaltaDor.Core.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalculatePage : ContentPage, IDisposable
    {
        /// <summary>
        /// Used by every handler below; Dispose sets it to null, which is why the lifecycle
        /// overrides use null-conditional calls.
        /// </summary>
        private CalculateFormulaGameEngine _gameEngine;
        /// <summary>
        /// This is null when the app's main page is not a MainPage, and ShowFinishPage relies on
        /// it.
        /// </summary>
        private MainPage MainPage => Application.Current.MainPage as MainPage;

        public CalculatePage()
        {
			InitializeComponent();
            Localize();
            RemoveAd();
            _gameEngine = new CalculateFormulaGameEngine(20);
            // InitGame comes before Start, and the step it returns becomes the binding context
            // that the UI reads.
            var currentStep = _gameEngine.InitGame();
            _gameEngine.Start();
            BindingContext = currentStep;
            HandleIosDisappearing();
        }
        
        private void HandleIosDisappearing()
		{
			// On iOS, app sleep and resume are sent to the page lifecycle overrides so the engine
			// pauses and restarts; Dispose removes these handlers.
			if (Device.RuntimePlatform == Device.iOS)
			{
                ((App)Application.Current).AppSleep += AppOnSleep;
                ((App)Application.Current).AppResume += AppOnResume;

            }
        }
        
        private void AppOnSleep(object sender, EventArgs e)
		{
            OnDisappearing();
        }
        
        private void AppOnResume(object sender, EventArgs e)
		{
            OnAppearing();
        }

        #region Private

        private async Task ShowFinishPage()
		{
            var currentStep = BindingContext as GuessStepViewModel;
            await MainPage.NavigateToPage(new NavigationPage(new FinishPage(currentStep.Score)));
        }

        async void ButtonNavigationOnClicked(object sender, EventArgs e)
        {
            var currentStep = BindingContext as GuessStepViewModel;
            switch (currentStep.State)
            {
                case StepState.Finished:
                    var nextStep = _gameEngine.GoToNextStep();
                    // This is a reference comparison: if the engine hands back the same step
                    // object, the binding is kept and Start is not called again.
                    if (currentStep != nextStep)
                    {
                        BindingContext = nextStep;
                        _gameEngine.Start();
                    }
                    break;
            }

            // The check runs after every navigation click, whatever the step state is.
            if (_gameEngine.IsGameCompleted())
            {
                _gameEngine.DisposeGame();
                await ShowFinishPage();
            }
        }

        private void ButtonOnClicked(object sender, EventArgs e)
        {
            var currentButton = sender as Button;
            // A sender that matches none of the four buttons keeps index 0, so it picks the first
            // option.
            var buttonIndex = 0;
            if (currentButton == Button0)
                buttonIndex = 0;
            if (currentButton == Button1)
                buttonIndex = 1;
            if (currentButton == Button2)
                buttonIndex = 2;
            if (currentButton == Button3)
                buttonIndex = 3;

            var viewModel = BindingContext as GuessStepViewModel;

            // Options needs at least four entries, because index 3 can be reached.
            _gameEngine.HandleStep(viewModel.Options[buttonIndex]);
        }

        private void Localize()
        {
            var localizer = DependencyService.Get<ILocalizer>();
            Title = localizer.GetString("CalculatePage.Title");
            LabelScoreDescription.Text = localizer.GetString("CalculatePage.LabelScoreDescription");
        }
        
        private void RemoveAd()
		{
            if (!DependencyService.Get<Models.AppSettings>().IsLite)
            {
                MainGrid.Children.RemoveAt(0); // remove AD space from the page
                // The row height is set to zero so the emptied ad row takes no space.
                MainGrid.RowDefinitions[0].Height = 0;
            }
        }

        #endregion

        #region Public

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _gameEngine?.Pause();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _gameEngine?.Start();
        }

        public void Dispose()
        {
            // Exceptions are swallowed, so a second Dispose call, which would throw on the engine
            // that is now null, does nothing.
            try
            {
                ((App)Application.Current).AppSleep -= AppOnSleep;
                ((App)Application.Current).AppResume -= AppOnResume;

                _gameEngine.DisposeGame();
                _gameEngine = null;
            }
            catch
			{
                // ignored
            }
        }
        #endregion
    }
}
