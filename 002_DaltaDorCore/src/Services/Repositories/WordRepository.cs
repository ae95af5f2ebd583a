/*
 * Parses the embedded words CSV once into a static list shared by every instance, and hands each
 * caller a new copy of that list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DaltaDor.Core.Models;

namespace DaltaDor.Core.Services.Repositories
{
    /// <summary>
    /// The words of Resources/Words.csv, embedded in Core: WordId;CategoryId;OriginalText;ImageUrl.
    /// </summary>
    public class WordRepository : IRepository<Word>
    {
        private static List<Word> _words;

        public IList<Word> GetAllItems()
        {
            if (_words == null)
                _words = ReadWords();
            // The list is new but the Word objects in it are shared, so editing one changes it for
            // later callers.
            return _words.ToList();
        }

        private static List<Word> ReadWords()
        {
            var assembly = typeof(WordRepository).Assembly;
            using (var reader = new StreamReader(assembly.GetManifestResourceStream("Words.csv")))
            {
                // Skips the header row; Trim also strips the carriage return of CRLF line ends,
                // and blank lines are dropped before parsing.
                return reader.ReadToEnd()
                    .Split('\n')
                    .Skip(1)
                    .Where(line => line.Trim().Length > 0)
                    .Select(line => line.Trim().Split(';'))
                    .Select(fields => new Word
                    {
                        WordId = int.Parse(fields[0]),
                        CategoryId = int.Parse(fields[1]),
                        OriginalText = fields[2],
                        ImageUrl = fields[3]
                    })
                    .ToList();
            }
        }
    }
}
