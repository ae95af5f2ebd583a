/*
 * Builds the about page: after the XAML controls exist, their texts come from the localizer, and
 * unless settings mark the app as lite, the grid's first child is removed.
 */
using DaltaDor.Core.Models;
using DaltaDor.Core.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaltaDor.Core.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class AboutPage
	{
		public AboutPage ()
		{
			// This must run first, because the later steps use the controls it creates.
			InitializeComponent ();
			Localize ();
			RemoveAd ();
		}

		void Localize ()
		{
			var localizer = DependencyService.Get<ILocalizer> ();
			Title = localizer.GetString ("AboutPage.Title");
			LabelAppName.Text = localizer.GetString ("AboutPage.LabelAppName");
			SpanAppDescription.Text = localizer.GetString ("AboutPage.SpanAppDescription");
			ButtonAddComment.Text = localizer.GetString ("AboutPage.ButtonAddComment");
			SpanAppComment.Text = localizer.GetString ("AboutPage.SpanAppComment");
		}

		void RemoveAd ()
		{
			var appSettings = DependencyService.Get<AppSettings> ();
			if (!appSettings.IsLite) {
				// Removing the child alone would leave row 0 sized, so its height is also set to
				// zero.
				Grid.Children.RemoveAt (0);
				Grid.RowDefinitions [0].Height = 0;
			}
		}
	}
}
