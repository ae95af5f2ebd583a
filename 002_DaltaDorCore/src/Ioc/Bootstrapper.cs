using System.Globalization;
using System.Linq;
using DaltaDor.Core.Models;
using DaltaDor.Core.Services;
using DaltaDor.Core.Services.Repositories;
using DaltaDor.Core.ViewModels;
using Xamarin.Forms;

namespace DaltaDor.Core.Ioc
{
    /// <summary>
    /// Registers the Core's own services; the platform head registers IAppProvider, IAdInterstitial
    /// and IBillingService.
    /// </summary>
    public class Bootstrapper
    {
        public Bootstrapper RegisterTypes()
        {
            DependencyService.Register<ILocalizer, Localizer>();
            DependencyService.Register<AppSettings>();
            DependencyService.Register<IRepository<Word>, WordRepository>();
            DependencyService.Register<IRepository<Category>, CategoryRepository>();
            return this;
        }

        /// <summary>
        /// On the first run saves the device's language when it is supported, else English.
        /// </summary>
        public Bootstrapper InitLanguage()
        {
            if (Application.Current.Properties.ContainsKey(nameof(UserSettingsViewModel.Lang)))
                return this;

            var userSettings = new UserSettingsViewModel();
            var deviceLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            var lang = userSettings.SupportedLangsIDs.FirstOrDefault(id => id.StartsWith(deviceLanguage + "-"));
            userSettings.Lang = new Language(lang ?? Language.English);
            userSettings.Save();
            return this;
        }
    }
}
