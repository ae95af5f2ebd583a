/*
 * Shows the rules page, filling every label, span and the OK button with localized text and
 * returning to the start page when the button is clicked. The constructor builds the XAML,
 * localizes it and then, for non-lite settings, drops the first child of MainStack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DaltaDor.Core.ViewModels;
using DaltaDor.Core.Services;
using DaltaDor.Core.Models;
using SkiaSharp;

namespace DaltaDor.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RulesPage : ContentPage
    {
        public RulesPage()
        {
            // Must run first, since it creates the named XAML elements that Localize and RemoveAd
            // set or remove.
            InitializeComponent();
            Localize();
            RemoveAd();
        }

        /// <summary>
        /// Navigation goes through the application's MainPage, resolved at click time by the
        /// property below.
        /// </summary>
        private async void ButtonOnClicked(object sender, EventArgs e)
        {
            await MainPage.NavigateToPage("StartPage");
        }

        private void Localize()
        {
            // Each key is "RulesPage." plus the name of the control it fills.
            var l = DependencyService.Get<ILocalizer>();

            Title = l.GetString("RulesPage.Title");
            LabelMemorizePicture.Text = l.GetString("RulesPage.LabelMemorizePicture");
            LabelMemorizeWord.Text = l.GetString("RulesPage.LabelMemorizeWord");
            LabelMemorizeNumber.Text = l.GetString("RulesPage.LabelMemorizeNumber");
            LabelFindPairs.Text = l.GetString("RulesPage.LabelFindPairs");
            LabelCalculateFormulas.Text = l.GetString("RulesPage.LabelCalculateFormulas");
            LabelSlidePuzzle.Text = l.GetString("RulesPage.LabelSlidePuzzle");
            LabelFindNumbersOrder.Text = l.GetString("RulesPage.LabelFindNumbersOrder");
            LabelFindSameNumbers.Text = l.GetString("RulesPage.LabelFindSameNumbers");

            SpanMemorizePictureDescription.Text = l.GetString("RulesPage.SpanMemorizePictureDescription");
            SpanMemorizeWordDescription.Text = l.GetString("RulesPage.SpanMemorizeWordDescription");
            SpanMemorizeNumberDescription.Text = l.GetString("RulesPage.SpanMemorizeNumberDescription");
            SpanFindPairsDescription.Text = l.GetString("RulesPage.SpanFindPairsDescription");
            SpanCalculateFormulasDescription.Text = l.GetString("RulesPage.SpanCalculateFormulasDescription");
            SpanSlidePuzzleDescription.Text = l.GetString("RulesPage.SpanSlidePuzzleDescription");
            SpanStatisticsDescription.Text = l.GetString("RulesPage.SpanStatisticsDescription");
            SpanFindNumbersOrdersDescription.Text = l.GetString("RulesPage.SpanFindNumbersOrdersDescription");
            SpanFindSameNumbersDescription.Text = l.GetString("RulesPage.SpanFindSameNumbersDescription");

            ButtonOk.Text = l.GetString("RulesPage.ButtonOk");
        }

        private void RemoveAd()
        {
            var appSettings = DependencyService.Get<AppSettings>();
            // Removes whatever sits at index 0 of MainStack, so that element's position in the
            // XAML matters; this runs once, from the constructor.
            if (!appSettings.IsLite)
            {
                MainStack.Children.RemoveAt(0);
            }
        }

        /// <summary>
        /// The "as" cast gives null when the main page is another type, and ButtonOnClicked would
        /// then throw.
        /// </summary>
        private MainPage MainPage => Application.Current.MainPage as MainPage;
    }
}
