/*
 * A Xamarin.Forms view with no drawing or behaviour of its own, holding only a bindable ad unit
 * identifier string that defaults to empty.
 */
using Xamarin.Forms;

namespace DaltaDor.Core.Views
{
    public class AdMobView : View
    {
        /// <summary>
        /// One-way binding: changes in the bound source reach this view, but values set here are
        /// not pushed back to the source.
        /// </summary>
        public static readonly BindableProperty AdUnitIdProperty = BindableProperty.Create(
            propertyName: "AdUnitId",
            returnType: typeof(string),
            declaringType: typeof(AdMobView),
            defaultValue: string.Empty,
            defaultBindingMode: BindingMode.OneWay);

        public string AdUnitId
        {
            // Reads and writes go through the bindable property store, so bindings and change
            // notifications see them.
            get { return (string)GetValue(AdUnitIdProperty); }
            set { SetValue(AdUnitIdProperty, value); }
        }

        public AdMobView()
        {
        }
    }
}
