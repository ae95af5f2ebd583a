/*
 * Looks up strings in the embedded AppResources set: GetString uses the culture fixed when the
 * instance was built, while Localize takes the culture from the language it is given and returns a
 * new Word.
 */
using System.Globalization;
using System.IO;
using System.Resources;
using DaltaDor.Core.Models;
using DaltaDor.Core.ViewModels;

namespace DaltaDor.Core.Services
{
    /// <summary>
    /// Reads the strings of Resources/AppResources in the language the user chose when it was
    /// created; MainPage.ReInit registers a new one after the language changes.
    /// </summary>
    public class Localizer : ILocalizer
    {
        private static readonly ResourceManager Resources =
            new ResourceManager("DaltaDor.Core.Resources.AppResources", typeof(Localizer).Assembly);

        private readonly CultureInfo _culture;

        public Localizer()
        {
            // Reads the saved language once, so later changes to it do not reach this instance.
            _culture = new CultureInfo(new UserSettingsViewModel().Lang.Full);
        }

        public string GetString(string key)
        {
            return Resources.GetString(key, _culture);
        }

        public Word Localize(Word word, Language language)
        {
            // The key comes from the image's file name: "img/cat.png" gives "Word.cat"; for
            // English the original text is copied without a lookup.
            var name = Path.GetFileNameWithoutExtension(word.ImageUrl);
            return new Word
            {
                WordId = word.WordId,
                CategoryId = word.CategoryId,
                OriginalText = word.OriginalText,
                ImageUrl = word.ImageUrl,
                TranslatedText = language.HasTranslation
                    ? Resources.GetString("Word." + name, new CultureInfo(language.Full))
                    : word.OriginalText
            };
        }
    }
}
