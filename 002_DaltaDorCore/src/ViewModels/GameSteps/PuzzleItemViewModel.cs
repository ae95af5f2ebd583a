using Xamarin.Forms;

namespace DaltaDor.Core.ViewModels.GameSteps
{
    /// <summary>
    /// A tile of the puzzle; the empty place has no image.
    /// </summary>
    public class PuzzleItemViewModel : NotifiedModel
    {
        private ImageSource _imageSource;

        public PuzzleItemViewModel(int index, ImageSource imageSource, Size size)
        {
            Index = index;
            _imageSource = imageSource;
            Size = size;
        }

        /// <summary>
        /// The place of the tile in the solved picture, row by row.
        /// </summary>
        public int Index { get; }

        public ImageSource ImageSource
        {
            get => _imageSource;
            set => SetProperty(ref _imageSource, value);
        }

        public Size Size { get; }
    }
}
