/*
 * Holds the word the image viewer shows, notifying bindings when it is replaced.
 */
using DaltaDor.Core.Models;

namespace DaltaDor.Core.ViewModels
{
    public class ImageViewerViewModel : NotifiedModel
    {
        private Word _word;

        public Word Word
        {
            get => _word;
            set => SetProperty(ref _word, value);
        }
    }
}
