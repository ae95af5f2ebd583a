/*
 * Zooms and pans the page's content view. Toolbar buttons and a double tap change the scale in
 * quarter steps between 1 and 3, and dragging moves the content. _x and _y hold the offset
 * committed by the last finished pan, so each running pan adds its total movement to them. A
 * completed pan clamps the offset to half of the scaled overflow. Resizing, or zooming below 1,
 * resets the scale, offset and anchor.
 */
using System;
using DaltaDor.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaltaDor.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageViewerPage
    {
        private readonly ImageViewerViewModel _viewModel;

        private const double minScale = 1;
        private const double maxScale = 3;
        private const double scaleStep = 0.25;

        public ImageViewerPage(ImageViewerViewModel viewModel)
		{
			InitializeComponent ();

		    _viewModel = viewModel;

		    BindingContext = _viewModel;
        }

		private async void Zoom(double scaleStep)
		{
            // At scale 1.25, zooming out gives 1.0, which is kept. One more step gives 0.75, which
            // is below the minimum, so the view is reset instead of scaled.
            double newScale = Content.Scale + scaleStep;

            if (newScale < minScale)
            {
                RestoreScaleValues();

                return;
            }

            if (newScale > maxScale)
                newScale = maxScale;

            // A centred anchor grows the content equally on every side, which matches the
            // symmetric range used when a pan completes.
            Content.AnchorX = Content.AnchorY = 0.5;

		    await Content.ScaleTo(newScale, 250, Easing.CubicInOut);
        }

		private void RestoreScaleValues()
		{
		    Content.ScaleTo(1, 250, Easing.CubicInOut);
		    Content.TranslateTo(0.5, 0.5, 250, Easing.CubicInOut);

		    // _x and _y are reset too, so the next pan does not start from the old offset.
		    Content.TranslationX = _x = 0.5;
		    Content.TranslationY = _y = 0.5;

            Content.AnchorX = 0.5;
		    Content.AnchorY = 0.5;
        }

		protected override void OnSizeAllocated(double width, double height)
		{
			RestoreScaleValues();
            base.OnSizeAllocated(width, height);
        }

        private void ZoomInToolBarItemOnClicked(object sender, EventArgs e) => Zoom(scaleStep);

        private void ZoomOutToolBarItemOnClicked(object sender, EventArgs e) => Zoom(-scaleStep);

        private double _x;

        private double _y;

        private void ContentViewOnPanUpdated(object sender, PanUpdatedEventArgs e)
		{
            switch (e.StatusType)
            {
                case GestureStatus.Running:
                    Content.TranslationX = _x + e.TotalX;
                    Content.TranslationY = _y + e.TotalY;
                    break;
                case GestureStatus.Completed:
                    // The limit is half the extra width on each side. For example, width 200 at
                    // scale 2 gives 100, so TranslationX is clamped to -100..100. At scale 1 the
                    // limit is 0, which pins the content in place.
                    double diff_x = Math.Abs(Content.Scale * Content.Width - Content.Width) / 2;

                    Content.TranslationX = _x = Math.Max(Math.Min(diff_x, Content.TranslationX), -diff_x);

                    double diff_y = Math.Abs(Content.Scale * Content.Height - Content.Height) / 2;

                    Content.TranslationY = _y = Math.Max(Math.Min(diff_y, Content.TranslationY), -diff_y);
                    break;
            }
        }

        /// <summary>
        /// A double tap zooms in by two steps (0.5) at a time.
        /// </summary>
        private void ContentViewOnDoubleTapped(object sender, EventArgs e) => Zoom(scaleStep * 2);
    }
}
