/*
 * Builds the app's side menu: a list of navigation entries and a language picker. The constructor
 * fills the entries, adding a purchase entry in the lite build, binds a settings view model and
 * preselects the current language. It then localizes the titles and clears the loading flag last.
 * Selecting an entry asks the main page to navigate by that entry's Id, which is the target page's
 * type name. Changing the language saves it and reinitializes the main page.
 */
using System;
using System.Collections.Generic;
using DaltaDor.Core.Models;
using DaltaDor.Core.Services;
using DaltaDor.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaltaDor.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        /// <summary>
        /// Each Id is a page type name, used both as the navigation key and as the suffix of the
        /// localization key.
        /// </summary>
        private readonly List<Models.MenuItem> _menuItems;

        /// <summary>
        /// True only while the constructor runs, so setting Picker.SelectedIndex there does not
        /// save settings or call ReInit.
        /// </summary>
        private bool _isLoading;

        /// <summary>
        /// Null when the application's main page is not a MainPage, in which case menu selection
        /// does nothing.
        /// </summary>
        private MainPage MainPage => Application.Current.MainPage as MainPage;

        public MenuPage()
        {
            _isLoading = true;

            InitializeComponent();

            _menuItems = new List<Models.MenuItem>
            {
                new Models.MenuItem { Id = typeof(StartPage).Name, Title = "Start new",
                    ImageUrl = "app_tab_start.png" },
                new Models.MenuItem { Id = typeof(StatisticsPage).Name, Title = "Statistics",
                    ImageUrl = "app_tab_statistics.png" },
                new Models.MenuItem { Id = typeof(RulesPage).Name, Title = "Rules",
                    ImageUrl = "app_tab_rules.png" },
                new Models.MenuItem { Id = typeof(AboutPage).Name, Title = "About",
                    ImageUrl = "app_tab_about.png" }
            };
            var appSettings = DependencyService.Get<AppSettings>();
            if (appSettings.IsLite)
            {
                _menuItems.Add(new Models.MenuItem { Id = typeof(PurchasePage).Name, Title = "Purchase",
                    ImageUrl = "app_tab_purchase.png" });
            }

            ListViewMenu.ItemsSource = _menuItems;
            ListViewMenu.SelectedItem = null;

            var userSettingsViewModel = new UserSettingsViewModel();
            BindingContext = userSettingsViewModel;
            // IndexOf returns -1 if the current language is not in the supported list, which
            // leaves the picker with no selection.
            int seletedIndex = userSettingsViewModel.SupportedLangsIDs.IndexOf(userSettingsViewModel.Lang.Full);
            Picker.SelectedIndex = seletedIndex;

            Localize();

            _isLoading = false;
        }

        private async void ListViewMenuOnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null || MainPage == null)
                return;

            var id = ((Models.MenuItem)e.SelectedItem).Id;
            // Clearing the selection lets the same entry be chosen again; the event this raises
            // returns early because SelectedItem is null.
            ListViewMenu.SelectedItem = null;

            await MainPage.NavigateToPage(id);
        }

        private void Localize()
        {
            var localizer = DependencyService.Get<ILocalizer>();

            LabelTitle.Text = localizer.GetString(nameof(MenuPage) + "." + nameof(LabelTitle));

            foreach (var item in _menuItems)
            {
                // For the Rules entry the key is "MenuPage.RulesPage"; a null result keeps the
                // English title.
                item.Title = localizer.GetString(nameof(MenuPage) + "." + item.Id) ?? item.Title;
            }

            LabelSettings.Text = localizer.GetString(nameof(MenuPage) + ".Settings");
            LabelLanguage.Text = localizer.GetString(nameof(MenuPage) + ".Language");
        }

        private void PickerOnSelectedIndexChanged(object sender, EventArgs e)
        {
            if (_isLoading)
                return;

            var picker = sender as Picker;
            var userSettingsViewModel = new UserSettingsViewModel();
            // The picker index is used directly as an index into SupportedLangsIDs.
            userSettingsViewModel.Lang = new Language(userSettingsViewModel.SupportedLangsIDs[picker.SelectedIndex]);
            userSettingsViewModel.Save();

            MainPage.ReInit();
        }
    }
}
