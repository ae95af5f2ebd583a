/*
 * WordRepository leaves TranslatedText unset; Localizer.Localize fills it on a new copy.
 */
namespace DaltaDor.Core.Models
{
    public class Word
    {
        public int WordId { get; set; }

        public int CategoryId { get; set; }

        public string OriginalText { get; set; }

        public string TranslatedText { get; set; }

        public string ImageUrl { get; set; }
    }
}
