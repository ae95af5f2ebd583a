/*
 * SetProperty stores a value and raises PropertyChanged, named after the calling property, only
 * when the value differs, and returns whether it changed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DaltaDor.Core.Services;
using Xamarin.Forms;

namespace DaltaDor.Core.ViewModels
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged and gives the banner's ad unit, which every
    /// page binds.
    /// </summary>
    public class NotifiedModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fetched from IAppProvider on each read, so that service must be registered before a page
        /// binds this.
        /// </summary>
        public string AdUnitId => DependencyService.Get<IAppProvider>().GetBannerAdUnitId();

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Uses default equality, so an equal string or the same reference counts as no change.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
