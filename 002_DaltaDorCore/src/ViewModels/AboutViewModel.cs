using System.Windows.Input;
using DaltaDor.Core.Services;
using Xamarin.Forms;

namespace DaltaDor.Core.ViewModels
{
    public class AboutViewModel : NotifiedModel
    {
        /// <summary>
        /// Opens this app's page in the store, where the user can leave a comment.
        /// </summary>
        public ICommand AddCommentCommand { get; } = new Command(() =>
        {
            var appProvider = DependencyService.Get<IAppProvider>();
            appProvider.GoToAppInStore(appProvider.GetAppId());
        });
    }
}
