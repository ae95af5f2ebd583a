/*
 * Runs a picture-word quiz in which each step is a tile puzzle built from one word's image plus
 * several answer options. InitGame builds step 0, and HandleStep then routes each tap: a tap on an
 * option scores the answer and ends the step, and a tap on a puzzle tile moves the puzzle on.
 * GoToNextStep and GoToPrevStep then build fresh steps. A one-second timer keeps a running seconds
 * count that is shared by every step and shown on the current step. Each answer also updates and
 * saves the user's totals in UserSettingsViewModel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DaltaDor.Core;
using DaltaDor.Core.Game;
using DaltaDor.Core.Models;
using DaltaDor.Core.Services;
using DaltaDor.Core.Services.Repositories;
using DaltaDor.Core.ViewModels;
using DaltaDor.Core.ViewModels.GameSteps;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;
using Size = Xamarin.Forms.Size;
namespace DaltaDor.Core.Game
{
    public class PuzzleGameEngine
    {
        private readonly IRepository<Word> _wordRepository;
        private readonly IRepository<Category> _categoryRepository;
        /// <summary>
        /// The number of options shown per step. CreateStep indexes this many entries, so the word
        /// repository must yield at least this many words or it throws.
        /// </summary>
        private int _optionCount = 4;
        private int _stepsCount;
        private PuzzleStepViewModel _currentStep;
        /// <summary>
        /// A value of -1 means no step is current, so the first GoToStep(0) is not treated as a
        /// return to the same step.
        /// </summary>
        private int _currentStepIndex = -1;
        private int _score = 0;
        private Size _puzzleSize;
        private Size _itemSize;
        private System.Timers.Timer _timer;
        /// <summary>
        /// Counts timer ticks since the engine was created. It is not reset between steps or by
        /// InitGame, so each step's Time shows the total elapsed time.
        /// </summary>
        private int _seconds = 0;
        private UserSettingsViewModel _userSettings = new UserSettingsViewModel();
        /// <summary>
        /// Holds the OverallTime stored before this game began. Saved totals are this value plus
        /// _seconds.
        /// </summary>
        private int _startSeconds = 0;

        public PuzzleGameEngine(Size puzzleSize, Size itemSize, int stepsCount = 5)
        {
            _stepsCount = stepsCount;
            _puzzleSize = puzzleSize;
            _itemSize = itemSize;
            _wordRepository = DependencyService.Get<IRepository<Word>>();
            _categoryRepository = DependencyService.Get<IRepository<Category>>();;
            _timer = new System.Timers.Timer(1000);
            _timer.Elapsed += TimerOnElapsed;
        }

        public PuzzleStepViewModel InitGame()
        {
            // Resetting the index to -1 makes GoToStep(0) build a new step even when step 0 is
            // already current.
            _currentStepIndex = -1;
            _currentStep = GoToStep(0);
            _startSeconds = _userSettings.OverallTime;
            return _currentStep;
        }

        public bool IsGameCompleted()
        {
            return _currentStepIndex == _stepsCount - 1 && _currentStep.State == StepState.Finished;
        }

        public void HandleStep(object selectedItem)
        {
            if (_currentStep.IsAnswered)
                return;

            // The first tap on a step that is new or paused starts the clock.
            if (_currentStep.State == StepState.New || _currentStep.State == StepState.Paused)
                Start();

            if (selectedItem is OptionViewModel option)
            {
                // IsAnswered is set before scoring, so any later tap on this step returns at the
                // top of the method. FinishStep then stops the timer.
                _currentStep.IsAnswered = true;
                HandleOption(option);
                FinishStep();
            }

            // Tile taps never end the step, but each one saves the elapsed time. An item of any
            // other type only starts the clock.
            if (selectedItem is PuzzleItemViewModel puzzleItem)
            {
                HandlePuzzle(puzzleItem);
                SaveTime();
            }
        }

        public PuzzleStepViewModel GoToNextStep()
        {
            // The index is clamped. On the last step it equals the current index, so GoToStep
            // returns the same step object.
            var index = Math.Min(_stepsCount - 1, _currentStepIndex + 1);
            return GoToStep(index);
        }

        public PuzzleStepViewModel GoToPrevStep()
        {
            var index = Math.Max(0, _currentStepIndex - 1);
            return GoToStep(index);
        }

        public void Start()
        {
            _timer.Start();
            _currentStep.State = StepState.InProgress;
            _currentStep.NavigationImageSource = "app_icon_pause";
        }

        public void Pause()
        {
            if (_timer == null || _currentStep == null)
                return;

            _timer.Stop();
            _currentStep.State = StepState.Paused;
            _currentStep.NavigationImageSource = "app_icon_start";
        }

        public void FinishStep()
        {
            _timer.Stop();
            _currentStep.State = StepState.Finished;
            _currentStep.NavigationImageSource = "app_icon_next";
        }

        public void DisposeGame()
        {
            // After disposal, Start and FinishStep would use the null timer. The engine must be
            // built again before it can be reused.
            _currentStep = null;
            if (_timer == null)
                return;
            _timer.Elapsed -= TimerOnElapsed;
            _timer.Stop();
            _timer.Dispose();
            _timer = null;
        }

        private void HandlePuzzle(PuzzleItemViewModel selectedPuzzleItem)
        {
            _currentStep.Puzzle.HandleClick(selectedPuzzleItem);
            _currentStep.IsPuzzleCompleted = _currentStep.Puzzle.IsCompleted();
        }

        private void HandleOption(OptionViewModel selectedOption)
        {
            // Answers are matched by OriginalText, not by reference. This works because the
            // options are clones.
            if (selectedOption.Word.OriginalText == _currentStep.CorrectOption.Word.OriginalText)
            {
                ShowOption(selectedOption, WordState.Correct);
                // Each answer changes the score by 7 either way. For example, two right answers
                // and one wrong answer give 7 + 7 - 7 = 7.
                ChangeUserScore(7);
            }
            else
            {
                ShowOption(selectedOption, WordState.Incorrect);
                ChangeUserScore(-7);
            }
            UpdateProgress(_currentStep);
        }

        private void TimerOnElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Runs on a timer thread; the step's Time property is set from that thread. The step
            // is read once, since DisposeGame may clear it while a tick runs.
            _seconds++;
            var step = _currentStep;
            if (step != null)
                step.Time = GetTime();
        }

        private string GetTime()
        {
            return TimeSpan.FromSeconds(_seconds).ToString(@"mm\:ss");
        }

        private void ShowOption(OptionViewModel option, WordState state)
        {
            if (option == null)
                return;

            option.State = state;
            switch (state)
            {
                case WordState.Correct:
                    option.BackColor = "SeaGreen";
                    break;
                case WordState.Incorrect:
                    option.BackColor = "IndianRed";
                    break;
                case WordState.Pair:
                    option.BackColor = "Orange";
                    break;
            }
        }

        /// <summary>
        /// Updates the engine's own score and the persisted totals, then saves them after every
        /// answer. For example, with 120 stored seconds and 45 seconds played, OverallTime becomes
        /// 165.
        /// </summary>
        private void ChangeUserScore(int score)
        {
            _score += score;
            _userSettings.Score += score;
            _userSettings.AnswersCount += 1;
            _userSettings.OverallTime = _startSeconds + _seconds;
            if (score > 0)
                _userSettings.CorrectAnswers += 1;
            else
                _userSettings.IncorrectAnswers += 1;

            _userSettings.Save();
        }

        private void SaveTime()
        {
            _userSettings.OverallTime = _startSeconds + _seconds;
            _userSettings.Save();
        }

        private void UpdateProgress(PuzzleStepViewModel step)
        {
            // Uses the current step's index, so the first step shows 0 progress and the last
            // shows (n-1)/n, never 1.
            step.Progress = (double)_currentStepIndex / _stepsCount;
            step.Score = _score;
        }

        private PuzzleStepViewModel GoToStep(int stepIndex)
        {
            if (stepIndex == _currentStepIndex)
                return _currentStep;

            // CreateStep runs before the index changes, so the description it sets uses the old
            // index. The next lines replace it with the 1-based "index+1/steps" text.
            var step = CreateStep();
            _currentStepIndex = stepIndex;
            var stepDescription = $"{stepIndex + 1}/{_stepsCount}";
            step.StepDescription = stepDescription;
            UpdateProgress(step);

            // The outgoing puzzle's items are cleared before the new puzzle's items are created.
            // On the first call there is no current step, so the null-conditional skips the clear.
            _currentStep?.Puzzle.ClearItems();
            step.Puzzle.InitItems();

            _currentStep = step;
            _currentStep.Time = GetTime();
            
            // Forces a full garbage collection on every step change.
            GC.Collect();

            return step;
        }

        private PuzzleStepViewModel CreateStep()
        {
            var options = new List<OptionViewModel>();

            // Enumerating here runs the localizer and category lookup for every word taken in
            // GetAllWordDetails.
            var allOptions = InitAllOptions().ToList();

            MixItems(allOptions);

            for (var i = 0; i < _optionCount; i++)
            {
                var option = allOptions[i].Clone();
                InitOptionText(option);
                options.Add(option);
            }

            // The correct answer is whichever option landed first after the first shuffle. The
            // second shuffle moves it so that it does not always appear first.
            var correctVariant = options[0];
            MixItems(options);

            var stepDescription = $"{_currentStepIndex}/{_stepsCount}";
            // The puzzle cuts the correct word's image into a 4-by-3 grid of tiles sized by the
            // constructor arguments.
            var puzzle = new Puzzle(correctVariant.Word.ImageUrl, new System.Drawing.Size(4, 3), _puzzleSize, _itemSize);

            var selectedStep = new PuzzleStepViewModel
            {
                Options = options,
                CorrectOption = correctVariant,
                Puzzle = puzzle,
                StepDescription = stepDescription,
                NavigationImageSource = "app_icon_start"
            };

            return selectedStep;
        }

        private void InitOptionText(OptionViewModel option)
        {
            if (_userSettings.Lang.HasTranslation)
                option.OptionText = option.Word.OriginalText + Environment.NewLine + option.Word.TranslatedText;
            else
                option.OptionText = option.Word.OriginalText;
        }

        private IEnumerable<OptionViewModel> InitAllOptions()
        {
            var allWords = GetAllWordDetails();
            var allCategories = _categoryRepository.GetAllItems();
            // ToDictionary throws if two categories share a CategoryId. The lookup below throws if
            // a word's category is missing.
            var allCategoriesById = allCategories.ToDictionary(c => c.CategoryId);

            var localizer = DependencyService.Get<ILocalizer>();

            return allWords.Select(wd => new OptionViewModel
            {
                Word = localizer.Localize(wd, _userSettings.Lang),
                Category = allCategoriesById[wd.CategoryId]
            });
        }

        /// <summary>
        /// Shuffles the word list twice over at most its first 100 positions, then keeps at most
        /// 100 words as the pool for one step.
        /// </summary>
        private IList<Word> GetAllWordDetails()
        {
            var allWords = _wordRepository.GetAllItems();
            MixItems(allWords, 100);
            MixItems(allWords, 100);
            var trainItems = allWords.Take(100).ToList();
            return trainItems;
        }

        /// <summary>
        /// Walks the first min(Count, maxValue) positions and swaps each one with a random
        /// position. Each swap uses a new Random seeded from a new Guid hash. An empty list is left
        /// unchanged.
        /// </summary>
        private void MixItems<T>(IList<T> options, int maxValue = 20)
        {
            var size = Math.Min(options.Count, maxValue);
            for (var i = 0; i < size; ++i)
            {
                var random = new Random(Guid.NewGuid().GetHashCode());
                var randomIndex = random.Next(0, options.Count - 1);
                var tmp = options[i];
                options[i] = options[randomIndex];
                options[randomIndex] = tmp;
            }
        }
    }
}
