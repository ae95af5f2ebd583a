using DaltaDor.Core.Models;

namespace DaltaDor.Core.Services
{
    public interface ILocalizer
    {
        /// <summary>
        /// The text of the key in the user's language; null when no language has the key.
        /// </summary>
        string GetString(string key);

        /// <summary>
        /// A copy of the word with its translation into the language.
        /// </summary>
        Word Localize(Word word, Language language);
    }
}
