/*
 * Holds everything a game page shows for one step, and the click pages read State, Options and
 * Score from it to route taps and button presses. Every setter goes through SetProperty, so
 * assigning an equal value raises nothing.
 */
using System.Collections.Generic;

namespace DaltaDor.Core.ViewModels
{
    /// <summary>
    /// One step of a game, the binding context of the game pages.
    /// </summary>
    public class GuessStepViewModel : NotifiedModel
    {
        private List<OptionViewModel> _options;
        private OptionViewModel _correctOption;
        private string _stepDescription;
        private double _progress;
        private int _score;
        private string _time;
        /// <summary>
        /// Taps count only in InProgress; the navigation button starts, pauses or advances
        /// according to this value.
        /// </summary>
        private StepState _state;
        private bool _isAnswered;
        private string _navigationImageSource;
        private string _message;

        /// <summary>
        /// Replacing the list notifies; changes inside it do not, but each option raises its own.
        /// </summary>
        public List<OptionViewModel> Options
        {
            get => _options;
            set => SetProperty(ref _options, value);
        }

        /// <summary>
        /// The answer, or the option that the page shows below the others.
        /// </summary>
        public OptionViewModel CorrectOption
        {
            get => _correctOption;
            set => SetProperty(ref _correctOption, value);
        }

        public string StepDescription
        {
            get => _stepDescription;
            set => SetProperty(ref _stepDescription, value);
        }

        public double Progress
        {
            get => _progress;
            set => SetProperty(ref _progress, value);
        }

        /// <summary>
        /// The click pages pass this to the finish page when the game completes.
        /// </summary>
        public int Score
        {
            get => _score;
            set => SetProperty(ref _score, value);
        }

        /// <summary>
        /// Kept as ready text rather than a number.
        /// </summary>
        public string Time
        {
            get => _time;
            set => SetProperty(ref _time, value);
        }

        public StepState State
        {
            get => _state;
            set => SetProperty(ref _state, value);
        }

        public bool IsAnswered
        {
            get => _isAnswered;
            set => SetProperty(ref _isAnswered, value);
        }

        public string NavigationImageSource
        {
            get => _navigationImageSource;
            set => SetProperty(ref _navigationImageSource, value);
        }

        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }
    }
}
