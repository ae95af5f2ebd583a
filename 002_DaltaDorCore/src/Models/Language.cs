namespace DaltaDor.Core.Models
{
    public class Language
    {
        public const string English = "en-US";

        public Language(string full)
        {
            Full = full;
        }

        /// <summary>
        /// The culture name, such as "en-US" or "ru-RU".
        /// </summary>
        public string Full { get; }

        /// <summary>
        /// Words are shown with a translation in every language but English.
        /// </summary>
        public bool HasTranslation => Full != English;
    }
}
