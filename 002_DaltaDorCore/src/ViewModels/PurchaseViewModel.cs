using System.Windows.Input;
using DaltaDor.Core.Services;
using Xamarin.Forms;

namespace DaltaDor.Core.ViewModels
{
    public class PurchaseViewModel : NotifiedModel
    {
        /// <summary>
        /// Opens the Pro edition's page in the store.
        /// </summary>
        public ICommand PurchaseCommand { get; } = new Command(() =>
        {
            var appProvider = DependencyService.Get<IAppProvider>();
            appProvider.GoToAppInStore(appProvider.GetProAppId());
        });
    }
}
