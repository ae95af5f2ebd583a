/*
 * Runs the memorize games of a chosen type. Each step builds nine options from numbers, shape
 * pictures or stored words and shows them to memorize; the first Start hides them. In the
 * single-target types the step names one hidden option at a time until all are found; in the pair
 * type the player taps two options, which are found when their texts match. Every tap updates the
 * game score and the saved user settings, and wrong options hide again after a second. A
 * one-second timer keeps the game's running time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DaltaDor.Core.Models;
using DaltaDor.Core.Services;
using DaltaDor.Core.Services.Repositories;
using DaltaDor.Core.ViewModels;
using Xamarin.Forms;

namespace DaltaDor.Core.Game
{
    /// <summary>
    /// Runs the memorize games: a step shows nine pictures, words, numbers or shapes to memorize,
    /// then hides them and asks where each one was (or, for pairs, where the two of a pair are).
    /// </summary>
    public class GuessOptionGameEngine
    {
        /// <summary>
        /// The type decides where options come from, how they are labelled and which tap rules
        /// apply.
        /// </summary>
        private readonly OptionGameType _type;
        private readonly IRepository<Word> _wordRepository;
        /// <summary>
        /// The pair layout in CreateStep takes nine options as four pairs plus one single.
        /// </summary>
        private int _optionCount = 9;
        private int _stepsCount;
        private GuessStepViewModel _currentStep;
        private int _currentStepIndex;
        private int _score = 0;
        private System.Timers.Timer _timer;
        private int _seconds = 0;
        private int _startSeconds = 0;
        private UserSettingsViewModel _userSettings = new UserSettingsViewModel();
        /// <summary>
        /// The option to find now in the single-target types; SetNextTarget chooses it.
        /// </summary>
        private OptionViewModel _target;
        /// <summary>
        /// The first tapped option of a pair, waiting for its second; each new step clears it.
        /// </summary>
        private OptionViewModel _pairOption;
        /// <summary>
        /// These defaults are replaced by localized texts in the constructor.
        /// </summary>
        private string _completedText = "Completed! Go next!";
        private string _startedText = "Get ready and start!";

        public GuessOptionGameEngine(OptionGameType type, int stepsCount = 10)
        {
            _type = type;
            _stepsCount = stepsCount;
            // The repository is resolved once and read on every step of the word types.
            _wordRepository = DependencyService.Get<IRepository<Word>>();

            _timer = new System.Timers.Timer(1000);
            _timer.Elapsed += TimerOnElapsed;
            Localize();
        }

        public GuessStepViewModel InitGame()
        {
            _userSettings = new UserSettingsViewModel();
            // Set to -1 so GoToStep(0) builds a fresh step instead of returning the previous
            // game's step.
            _currentStepIndex = -1;
            _currentStep = GoToStep(0);
            _startSeconds = _userSettings.OverallTime;
            return _currentStep;
        }

        public bool IsGameCompleted()
        {
            return _currentStep != null && _currentStepIndex == _stepsCount - 1 && _currentStep.State == StepState.Finished;
        }

        public void HandleStep(object selectedItem)
        {
            // Taps count only while the step runs, so taps while memorizing (New) or while paused
            // are ignored.
            if (_currentStep == null || _currentStep.State != StepState.InProgress || !(selectedItem is OptionViewModel option))
                return;

            // An option already found, shown wrong or chosen as the first of a pair takes no tap.
            if (option.State != WordState.Default)
                return;

            if (_type == OptionGameType.Pair)
                HandlePair(option);
            else if (option == _target)
            {
                ShowOption(option, WordState.Correct);
                ChangeUserScore(1);
                // After a hit, the next target is chosen among the options still unfound.
                SetNextTarget();
            }
            else
            {
                ShowOption(option, WordState.Incorrect);
                ChangeUserScore(-1);
            }

            // Finishing stops the timer, marks the step answered and shows the completed text.
            if (IsStepCompleted())
                FinishStep();

            UpdateProgress(_currentStep);
            // This runs on every tap; a second later, whatever is marked Incorrect at that moment
            // is hidden.
            HideIncorrect();
        }

        public void Start()
        {
            if (_timer == null || _currentStep == null || _currentStep.State == StepState.Finished)
                return;

            // The first start of a step ends the time to memorize: the options hide and the first
            // one to find is shown.
            if (_currentStep.State == StepState.New)
            {
                // Hiding resets each option to Default, so every one can be tapped.
                foreach (var option in _currentStep.Options)
                    HideOption(option);
                SetNextTarget();
            }

            _timer.Start();
            _currentStep.State = StepState.InProgress;
            _currentStep.NavigationImageSource = "app_icon_pause";
        }

        public void Pause()
        {
            // Only a running step pauses; a New step stays New, so the next Start still hides the
            // options.
            if (_timer == null || _currentStep == null || _currentStep.State != StepState.InProgress)
                return;

            _timer.Stop();
            _currentStep.State = StepState.Paused;
            _currentStep.NavigationImageSource = "app_icon_start";
        }

        public void FinishStep()
        {
            // _timer is used without a check, so FinishStep needs a game that has not been
            // disposed.
            _timer.Stop();
            // The completed text replaces the target prompt.
            _currentStep.CorrectOption = new OptionViewModel
            {
                OptionText = _completedText
            };
            _currentStep.IsAnswered = true;
            _currentStep.State = StepState.Finished;
            _currentStep.NavigationImageSource = "app_icon_next";
        }

        public void DisposeGame()
        {
            _currentStep = null;
            if (_timer == null)
                return;
            _timer.Elapsed -= TimerOnElapsed;
            _timer.Stop();
            _timer.Dispose();
            _timer = null;
        }

        public GuessStepViewModel GoToNextStep()
        {
            var index = Math.Min(_stepsCount - 1, _currentStepIndex + 1);
            return GoToStep(index);
        }

        private void HandlePair(OptionViewModel option)
        {
            // The first tap only marks the option orange and waits; it scores nothing.
            if (_pairOption == null)
            {
                _pairOption = option;
                ShowOption(option, WordState.Pair);
                return;
            }

            // The two copies that CreateStep makes of one item share OriginalText, so they match.
            var state = option.Word.OriginalText == _pairOption.Word.OriginalText ? WordState.Correct : WordState.Incorrect;
            ShowOption(_pairOption, state);
            ShowOption(option, state);
            // A pair scores once for both taps together, 1 if matched and -1 if not.
            ChangeUserScore(state == WordState.Correct ? 1 : -1);
            _pairOption = null;
        }

        private bool IsStepCompleted()
        {
            // Pairs: done when no two options left unfound make a pair (one picture has none).
            var notFound = _currentStep.Options.Where(option => option.State != WordState.Correct);
            // For pairs: with two unfound copies of A and the single E left, A's group has two, so
            // the step goes on; once A is found, only E remains and the step ends.
            return _type == OptionGameType.Pair
                ? notFound.GroupBy(option => option.Word.OriginalText).All(group => group.Count() < 2)
                : !notFound.Any();
        }

        private void SetNextTarget()
        {
            if (_type == OptionGameType.Pair)
            {
                // Pairs have no single target; an empty option clears the prompt.
                _currentStep.CorrectOption = new OptionViewModel();
                return;
            }

            var notFound = _currentStep.Options.Where(option => option.State != WordState.Correct).ToList();
            // With nothing left to find, the prompt keeps its last value and HandleStep finishes
            // the step.
            if (notFound.Count == 0)
                return;
            _target = notFound[new Random().Next(notFound.Count)];

            // Shapes are asked by their picture alone; the others by their text, without picture.
            _currentStep.CorrectOption = _type == OptionGameType.PartShape
                ? new OptionViewModel { Word = new Word { ImageUrl = _target.Word.ImageUrl } }
                : new OptionViewModel { OptionText = _target.OptionText, Word = new Word { OriginalText = _target.Word.OriginalText } };
        }

        private void TimerOnElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _seconds++;
            var step = _currentStep;
            if (step != null)
                step.Time = GetTime();
        }

        private string GetTime()
        {
            return TimeSpan.FromSeconds(_seconds).ToString(@"mm\:ss");
        }

        private void HideIncorrect()
        {
            // A timer, not a sleeping task: it holds no pool thread for the second (taps in quick
            // succession starved the pool and delayed the hiding by many seconds) and calls back
            // on the main thread, where the bound options may change.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                // The step is read when the callback runs: after a step change it acts on the new
                // step, and after DisposeGame it does nothing.
                var step = _currentStep;
                if (step != null)
                {
                    foreach (var option in step.Options.Where(option => option.State == WordState.Incorrect))
                        HideOption(option);
                }
                // Returning false runs the callback once.
                return false;
            });
        }

        private void ShowOption(OptionViewModel option, WordState state)
        {
            option.State = state;
            option.IsVisible = true;
            // The label shows in every state, Default included; this is how CreateStep shows the
            // options to memorize.
            option.ShowLabel = true;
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
                default:
                    // Default and any other state restore the color given at step creation.
                    option.BackColor = option.OriginalBackColor;
                    break;
            }
        }

        private void HideOption(OptionViewModel option)
        {
            // Going back to Default makes the option tappable again in HandleStep.
            option.State = WordState.Default;
            option.BackColor = option.OriginalBackColor;
            option.IsVisible = false;
            option.ShowLabel = false;
        }

        private void UpdateProgress(GuessStepViewModel step)
        {
            // Index 0 of 10 shows 0, and the last step shows 0.9.
            step.Progress = (double)_currentStepIndex / _stepsCount;
            step.Score = _score;
        }

        private GuessStepViewModel GoToStep(int stepIndex)
        {
            if (stepIndex == _currentStepIndex)
                return _currentStep;
            // The index is set before CreateStep, since the numbers grow longer with it.
            _currentStepIndex = stepIndex;

            var step = CreateStep();
            step.StepDescription = $"{stepIndex + 1}/{_stepsCount}";

            _currentStep = step;
            _currentStep.Time = GetTime();
            // A half-chosen pair does not carry into the new step.
            _pairOption = null;

            UpdateProgress(step);
            return step;
        }

        private void ChangeUserScore(int score)
        {
            // A right tap adds 1 and a wrong one subtracts 1; the settings are saved on each tap,
            // with the time set to the game-start value plus the seconds so far.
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

        private GuessStepViewModel CreateStep()
        {
            // Each option gets one of these colors at random, stored as OriginalBackColor so
            // showing in Default and hiding can restore it.
            var colors = new string[] {"DarkOrange", "DarkSlateBlue", "DarkOrchid", "DimGray", "SteelBlue", };
            var rnd = new Random();
            // All candidates are mixed first, so each step takes a different random selection.
            var allOptions = InitAllOptions().ToList();
            MixItems(allOptions);

            var options = new List<OptionViewModel>();
            // For pairs, i from 0 to 7 maps to 0,0,1,1,2,2,3,3 and i = 8 to index 8, so every type
            // needs at least nine candidates.
            for (var i = 0; i < _optionCount; i++)
            {
                // Pairs: the first four options twice, then one more.
                var option = allOptions[_type == OptionGameType.Pair && i < 8 ? i / 2 : i].Clone();
                // Shape options get no text; they are shown by picture.
                if (_type != OptionGameType.PartShape)
                    InitOptionText(option);
                option.OriginalBackColor = colors[rnd.Next(0, colors.Length)];
                // A new step shows every option, to memorize.
                ShowOption(option, WordState.Default);
                options.Add(option);
            }
            // Mixing spreads the two copies of each pair over the grid.
            MixItems(options);

            return new GuessStepViewModel
            {
                Options = options,
                NavigationImageSource = "app_icon_start",
                CorrectOption = new OptionViewModel
                {
                    OptionText = _startedText
                }
            };
        }

        private void InitOptionText(OptionViewModel option)
        {
            // Words show the original and the translation on two lines when the language has one;
            // numbers show the number only.
            if (_type != OptionGameType.Number && _userSettings.Lang.HasTranslation)
                option.OptionText = option.Word.OriginalText + Environment.NewLine + option.Word.TranslatedText;
            else
                option.OptionText = option.Word.OriginalText;
        }

        private IEnumerable<OptionViewModel> InitAllOptions()
        {
            switch (_type)
            {
                case OptionGameType.Number:
                    // Two digits in the first steps, one more every third step.
                    var digits = 2 + _currentStepIndex / 3;
                    var random = new Random();
                    var numbers = new HashSet<int>();
                    // The set keeps the nine numbers distinct; a repeated draw is dropped and the
                    // loop draws again.
                    while (numbers.Count < _optionCount)
                        numbers.Add(random.Next((int)Math.Pow(10, digits - 1), (int)Math.Pow(10, digits)));
                    return numbers.Select(number => new OptionViewModel { Word = new Word { OriginalText = number.ToString() } });
                case OptionGameType.PartShape:
                    // Forty shape pictures, shape1.png to shape40.png, each with a distinct text
                    // that serves for matching.
                    return Enumerable.Range(1, 40).Select(i => new OptionViewModel
                    {
                        Word = new Word { OriginalText = $"shape{i}", ImageUrl = $"shape{i}.png" }
                    });
                default:
                    // The other types read every stored word and localize it to the user's
                    // language.
                    var localizer = DependencyService.Get<ILocalizer>();
                    return _wordRepository.GetAllItems().Select(word => new OptionViewModel
                    {
                        Word = localizer.Localize(word, _userSettings.Lang)
                    });
            }
        }

        private void MixItems<T>(IList<T> options)
        {
            // The seed comes from a new GUID's hash, so Random instances created in quick
            // succession don't share a time-based seed.
            var random = new Random(Guid.NewGuid().GetHashCode());
            for (var i = options.Count - 1; i > 0; --i)
            {
                var randomIndex = random.Next(0, i + 1);
                var tmp = options[i];
                options[i] = options[randomIndex];
                options[randomIndex] = tmp;
            }
        }

        private void Localize()
        {
            var localizer = DependencyService.Get<ILocalizer>();
            // Both texts are looked up once, at construction.
            _completedText = localizer.GetString("CompletedText");
            _startedText = localizer.GetString("ReadyText");
        }
    }
}
