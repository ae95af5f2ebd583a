/*
 * Holds one answer option that the game pages bind and the engines mark; every property notifies
 * through SetProperty. Both colours start as "Transparent", the option starts visible with no
 * label, and State starts at WordState.Default. Clone builds a new option with the same values.
 */
using DaltaDor.Core.Models;
using Xamarin.Forms;

namespace DaltaDor.Core.ViewModels
{
    /// <summary>
    /// One answer of a step: a word, number, picture or formula total, with the colour and state
    /// the engines give it.
    /// </summary>
    public class OptionViewModel : NotifiedModel
    {
        private Word _word;
        private Category _category;
        private string _optionText;
        private string _backColor = "Transparent";
        /// <summary>
        /// Stored apart from BackColor so the plain colour is still known after BackColor was
        /// changed.
        /// </summary>
        private string _originalBackColor = "Transparent";
        private WordState _state;
        private bool _isVisible = true;
        private bool _showLabel;
        private ImageSource _optionImageSource;

        public Word Word
        {
            get => _word;
            set => SetProperty(ref _word, value);
        }

        public Category Category
        {
            get => _category;
            set => SetProperty(ref _category, value);
        }

        public string OptionText
        {
            get => _optionText;
            set => SetProperty(ref _optionText, value);
        }

        /// <summary>
        /// A colour name, such as "SeaGreen".
        /// </summary>
        public string BackColor
        {
            get => _backColor;
            set => SetProperty(ref _backColor, value);
        }

        /// <summary>
        /// The colour the option shows when it is neither right nor wrong.
        /// </summary>
        public string OriginalBackColor
        {
            get => _originalBackColor;
            set => SetProperty(ref _originalBackColor, value);
        }

        public WordState State
        {
            get => _state;
            set => SetProperty(ref _state, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public bool ShowLabel
        {
            get => _showLabel;
            set => SetProperty(ref _showLabel, value);
        }

        public ImageSource OptionImageSource
        {
            get => _optionImageSource;
            set => SetProperty(ref _optionImageSource, value);
        }

        /// <summary>
        /// A shallow copy: Word, Category and the image source are the same objects in both
        /// options, so editing a word shows in each.
        /// </summary>
        public OptionViewModel Clone()
        {
            // The initializer runs each setter; events fire only where a value differs from the
            // defaults, and the new object has no handlers yet anyway.
            return new OptionViewModel
            {
                Word = Word,
                Category = Category,
                OptionText = OptionText,
                BackColor = BackColor,
                OriginalBackColor = OriginalBackColor,
                State = State,
                IsVisible = IsVisible,
                ShowLabel = ShowLabel,
                OptionImageSource = OptionImageSource
            };
        }
    }
}
