/*
 * Start screen that sends taps on game buttons to the matching game page through
 * MainPage.NavigateToPage, and opens the statistics, purchase and share actions. In the lite
 * build, eight games have a score threshold in _buttonsScore. Each time the page appears, the
 * buttons are re-localized, and any button whose threshold the current score has not reached gets
 * the "DisabledButton" style and the threshold appended to its text. A tap on such a locked button
 * opens the purchase page instead of the game. In the full build, the cart image and the first
 * grid row are removed at construction and no lock applies.
 */
using System;
using System.Collections.Generic;
using DaltaDor.Core.Game;
using DaltaDor.Core.Models;
using DaltaDor.Core.Services;
using DaltaDor.Core.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaltaDor.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartPage : ContentPage
    {
        // Количество очков необходимое для разблокировки игры.
        private Dictionary<Button, int> _buttonsScore;

        /// <summary>
        /// The as-cast gives null if the root page is not a MainPage, and every NavigateToPage call
        /// below would then throw.
        /// </summary>
        private MainPage MainPage => Application.Current.MainPage as MainPage;

        public StartPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because the button fields used as dictionary keys
            // are only assigned there.
            InitButtonsScore();
            
            Localize();
            RemoveAd();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so a score earned inside a game clears the lock when the
            // user returns. The new view model then rebinds the displayed score.
            DisableGames();
            BindingContext = new UserSettingsViewModel();
        }

        private void InitButtonsScore()
        {
            _buttonsScore = new Dictionary<Button, int>
            {
                {ButtonMemorizeNumber, 50},
                {ButtonCalculateFormulas, 100},
                {ButtonCountShapes, 200},
                {ButtonMemorizeWord, 300},
                {ButtonFindPairs, 400},
                {ButtonNumberOrder, 500},
                {ButtonMemorizePartShape, 600},
                {ButtonFindRedundant, 700},
            };
        }
        
        private void DisableGames()
        {
            // Для полной версии игры не требуется блокировка.
            if (!DependencyService.Get<AppSettings>().IsLite) return;
            
            // Перевод приложения для обработки текста на заблокированных кнопках.
            Localize();
            
            DisableGameButton(ButtonMemorizeNumber);
            DisableGameButton(ButtonCalculateFormulas);
            DisableGameButton(ButtonCountShapes);
            DisableGameButton(ButtonMemorizeWord);
            DisableGameButton(ButtonFindPairs);
            DisableGameButton(ButtonNumberOrder);
            DisableGameButton(ButtonMemorizePartShape);
            DisableGameButton(ButtonFindRedundant);
        }

        private void DisableGameButton(Button button)
        {
            // Для полной версии игры не требуется блокировка.
            if (!DependencyService.Get<AppSettings>().IsLite) return;
            
            var style = (Style) Application.Current.Resources["DisabledButton"];
            // A fresh view model is read on each call, so the score is current for each button.
            var userSettings = new UserSettingsViewModel();

            // Example: with a score of 120 and ButtonCountShapes at 200, the style becomes
            // DisabledButton and the text becomes its localized text plus " (200)". With a score
            // of 250, the style is null and the text is unchanged.
            button.Style = userSettings.Score >= _buttonsScore[button] ? null : style;
            // The suffix is added to whatever text is present; the Localize call in DisableGames
            // resets the text first, so suffixes do not pile up across appearances.
            button.Text = userSettings.Score >= _buttonsScore[button] ? button.Text : button.Text + $" ({_buttonsScore[button]})";
        }

        /// <summary>
        /// Returns true when the tap has been handled by opening the purchase page, and false to
        /// let the caller start the game. The ContainsKey check lets buttons that are not in the
        /// dictionary through.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> DiabledButtonCliked(Button button)
        {
            // Для полной версии игры не требуется блокировка.
            if (!DependencyService.Get<AppSettings>().IsLite) return false;
            
            var userSettings = new UserSettingsViewModel();

            if (_buttonsScore.ContainsKey(button) && userSettings.Score < _buttonsScore[button])
            {
                await MainPage.NavigateToPage(new NavigationPage(new PurchasePage()));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shared handler for every game button: the sender is matched by reference against the
        /// named buttons. An unmatched sender leaves page null, and nothing is opened.
        /// </summary>
        private async void ButtonGuessOnClicked(object sender, EventArgs e)
        {
            var button = sender as Button;

            // A locked button stops here, after the purchase page has been shown.
            if (await DiabledButtonCliked(button)) return;
            
            ContentPage page = null;
            if (button == ButtonMemorizePicture)    page = new GuessOnlyPictureGamePage(OptionGameType.Picture);
            if (button == ButtonMemorizeWord)       page = new GuessWordGamePage(OptionGameType.Word);
            if (button == ButtonMemorizeNumber)     page = new GuessWordGamePage(OptionGameType.Number);
            if (button == ButtonMemorizePartShape)  page = new GuessOnlyPictureGamePage(OptionGameType.PartShape);
            if (button == ButtonFindPairs)          page = new GuessOnlyPictureGamePage(OptionGameType.Pair);
            if (button == ButtonCalculateFormulas)  page = new CalculatePage();
            if (button == ButtonGuessPuzzle)        page = new GuessPuzzlePage();
            if (button == ButtonFindNumber)         page = new ClickWordGamePage(OptionGameType.FindNumber);
            if (button == ButtonNumberOrder)        page = new ClickWordGamePage(OptionGameType.NumberOrder);
            if (button == ButtonCountShapes)        page = new CountShapesGamePage();
            if (button == ButtonFindRedundant)      page = new ClickPicturesGamePage(OptionGameType.FindRedundant);
            
            if (page != null) await MainPage.NavigateToPage(new NavigationPage(page));
        }

        private async void StatisticsToolBarItemOnClicked(object sender, EventArgs e)
        {
            await MainPage.NavigateToPage(new NavigationPage(new StatisticsPage()));
        }

        private async void CartButtonOnClicked(object sender, EventArgs e)
        {
            await MainPage.NavigateToPage(new NavigationPage(new PurchasePage()));
        }

        private async void ShareToolBarItemOnClicked(object sender, EventArgs e)
        {
            var localizer = DependencyService.Get<ILocalizer>();
            var appName = localizer.GetString("AboutPage.LabelAppName");

            var appProvider = DependencyService.Get<IAppProvider>();

            // Opens the system share sheet from Xamarin.Essentials with the app link and the
            // localized app name as the title.
            await Share.RequestAsync(new ShareTextRequest
            {
                Uri = appProvider.GetAppUri(),
                Title = appName
            });
        }
        
        private void Localize()
        {
            var localizer = DependencyService.Get<ILocalizer>();

            Title = localizer.GetString("StartPage.Title");
            LabelYourScore.Text = localizer.GetString("StartPage.LabelYourScore");
            ButtonMemorizePicture.Text = localizer.GetString("StartPage.ButtonMemorizePicture");
            ButtonMemorizeWord.Text = localizer.GetString("StartPage.ButtonMemorizeWord");
            ButtonMemorizeNumber.Text = localizer.GetString("StartPage.ButtonMemorizeNumber");
            ButtonFindPairs.Text = localizer.GetString("StartPage.ButtonFindPairs");
            ButtonCalculateFormulas.Text = localizer.GetString("StartPage.ButtonCalculateFormulas");
            ButtonGuessPuzzle.Text = localizer.GetString("StartPage.ButtonGuessPuzzle");
            ButtonFindNumber.Text = localizer.GetString("StartPage.ButtonFindNumber");
            ButtonNumberOrder.Text = localizer.GetString("StartPage.ButtonNumberOrder");
            ButtonCountShapes.Text = localizer.GetString("StartPage.ButtonCountShapes");
            ButtonMemorizePartShape.Text = localizer.GetString("StartPage.ButtonMemorizePartShape");
            ButtonFindRedundant.Text = localizer.GetString("StartPage.ButtonFindRedundant");
        }
        
        /// <summary>
        /// Runs once, from the constructor. In the full build it hides the cart image, removes
        /// whatever is first in MainGrid.Children, and collapses row 0 to zero height.
        /// </summary>
        private void RemoveAd()
        {
            if (!DependencyService.Get<AppSettings>().IsLite)
            {
                CartImage.IsVisible = false;
                MainGrid.Children.RemoveAt(0);
                MainGrid.RowDefinitions[0].Height = 0;
            }
        }
    }
}
