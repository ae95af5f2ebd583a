/*
 * GetInt and SetValue key each property by its own name through CallerMemberName, so renaming a
 * property changes its key and loses the stored value. Setters write the dictionary and notify;
 * Save starts writing it to storage.
 */
using System;
using System.Collections.Generic;
using DaltaDor.Core.Models;
using Xamarin.Forms;

namespace DaltaDor.Core.ViewModels
{
    /// <summary>
    /// The player's score, statistics and language, kept in Application.Current.Properties: every
    /// instance reads and writes the same values, and Save persists them.
    /// </summary>
    public class UserSettingsViewModel : NotifiedModel
    {
        private static IDictionary<string, object> Properties => Application.Current.Properties;

        public int Score
        {
            get => GetInt();
            set => SetValue(value);
        }

        public int AnswersCount
        {
            get => GetInt();
            set => SetValue(value);
        }

        public int CorrectAnswers
        {
            get => GetInt();
            set => SetValue(value);
        }

        public int IncorrectAnswers
        {
            get => GetInt();
            set => SetValue(value);
        }

        /// <summary>
        /// Time played, in seconds.
        /// </summary>
        public int OverallTime
        {
            get => GetInt();
            set
            {
                SetValue(value);
                // The formatted text depends on this value, so its binding is refreshed as well.
                OnPropertyChanged(nameof(OverallTimeFormatted));
            }
        }

        /// <summary>
        /// Example: 3725 seconds shows 01:02:05; hh holds hours within a day, so 90000 seconds
        /// shows 01:00:00.
        /// </summary>
        public string OverallTimeFormatted => TimeSpan.FromSeconds(OverallTime).ToString(@"hh\:mm\:ss");

        /// <summary>
        /// Correct answers in percent of all answers; 0 before any answer.
        /// </summary>
        public int Accuracy => AnswersCount == 0 ? 0 : CorrectAnswers * 100 / AnswersCount;

        public bool IsRated
        {
            get => Properties.TryGetValue(nameof(IsRated), out var value) && Convert.ToBoolean(value);
            set => SetValue(value);
        }

        public Language Lang
        {
            // Falls back to English when nothing is stored; each read builds a new Language.
            get => new Language(Properties.TryGetValue(nameof(Lang), out var value) ? (string)value : Language.English);
            set => SetValue(value.Full);
        }

        /// <summary>
        /// The picker's names, in the order of SupportedLangsIDs.
        /// </summary>
        public List<string> SupportedLangs { get; } = new List<string> { "English", "Русский" };

        /// <summary>
        /// Bootstrapper.InitLanguage picks the first id whose part before the dash matches the
        /// device language.
        /// </summary>
        public List<string> SupportedLangsIDs { get; } = new List<string> { Language.English, "ru-RU" };

        public void Save()
        {
            // Starts saving and returns without waiting for it to finish.
            Application.Current.SavePropertiesAsync();
        }

        private static int GetInt([System.Runtime.CompilerServices.CallerMemberName] string key = null)
        {
            // A missing key reads as 0; a stored value is converted rather than cast.
            return Properties.TryGetValue(key, out var value) ? Convert.ToInt32(value) : 0;
        }

        private void SetValue(object value, [System.Runtime.CompilerServices.CallerMemberName] string key = null)
        {
            Properties[key] = value;
            OnPropertyChanged(key);
            // Accuracy depends on these two counts, so its binding is refreshed when either
            // changes.
            if (key == nameof(AnswersCount) || key == nameof(CorrectAnswers))
                OnPropertyChanged(nameof(Accuracy));
        }
    }
}
