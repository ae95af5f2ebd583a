/*
 * Runs tap-to-find games over a grid of 25 options. In NumberOrder mode the player taps numbers in
 * sequence, in FindNumber mode they tap every copy of one number, and in FindRedundant mode they
 * tap the distinct pictures. Each step is built hidden by GoToStep. Start reveals it and sets the
 * target, and HandleStep scores taps until the step is finished. Pause hides the unfound options
 * again, and a background task resets wrong picks after a second. The sort direction alternates on
 * every step that is built.
 */
using System;
using DaltaDor.Core.ViewModels;
using System.Collections.Generic;
using DaltaDor.Core.Models;
using Xamarin.Forms;
using System.Linq;
using System.Threading.Tasks;
using DaltaDor.Core.Game;
using DaltaDor.Core.Services;
using DaltaDor.Core;

namespace DaltaDor.Core.ViewModels
{
	public class ClickOptionGameEngine
	{
		private readonly OptionGameType _type;
		/// <summary>
		/// This is the grid size. It also sets where NumberOrder stops: index 25 going up, or -1
		/// going down.
		/// </summary>
		private int _optionCount = 25;
		private int _stepsCount;
		private GuessStepViewModel _currentStep;
		private int _currentStepIndex;
		private int _score = 0;
		private System.Timers.Timer _timer;
		private int _seconds = 0;
		private int _startSeconds = 0;
		private UserSettingsViewModel _userSettings = new UserSettingsViewModel();
		/// <summary>
		/// Holds the position in the number sequence that NumberOrder expects next. The number on
		/// screen is this value plus ten times the step index.
		/// </summary>
		private int _correctIndex;
		private bool _ascending;
		/// <summary>
		/// Holds the text every target option shares in the Find modes. In FindRedundant mode it is
		/// never reassigned here.
		/// </summary>
		private string _valueToFind = "0";
		private string _completedText = "Completed! Go next!";
		private string _startedText = "Get ready and start!";

		public ClickOptionGameEngine(OptionGameType type, int stepsCount = 10)
		{
			_type = type;
			_stepsCount = stepsCount;

			_timer = new System.Timers.Timer(1000);
			_timer.Elapsed += TimerOnElapsed;
			Localize();
		}
    
		public GuessStepViewModel InitGame()
		{
			_userSettings = new UserSettingsViewModel();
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
			// Taps count only while a step is running, not before Start, during a pause or after
			// the step has finished.
			if (_currentStep.IsAnswered || _currentStep.State == StepState.New || _currentStep.State == StepState.Paused || _currentStep.State == StepState.Finished)
				return;

			var option = (selectedItem as OptionViewModel);

			// An option already marked right or wrong is ignored, so it cannot be scored twice.
			if (option.State == WordState.Correct || option.State == WordState.Incorrect)
				return;

			if (option.Word.OriginalText != _currentStep.CorrectOption.Word.OriginalText)
			{
				ShowOption(option, WordState.Incorrect);
				ChangeUserScore(-1);

			}

			if (option.Word.OriginalText == _currentStep.CorrectOption.Word.OriginalText)
			{
				ShowOption(option, WordState.Correct);
				// Every correct tap moves the index in the step's direction, in every mode, though
				// only NumberOrder reads it.
				if(_ascending)
					_correctIndex++;
				else
					_correctIndex--;
				
				if (_type == OptionGameType.NumberOrder && _correctIndex < _optionCount && _correctIndex > -1)
				{
					// Sets the next target. For example, on step 1 going down from 24, a correct
					// tap on 34 makes 33 the target.
					_currentStep.CorrectOption =
						new OptionViewModel()
						{
							Word = new Word {OriginalText = (_correctIndex + _currentStepIndex*10).ToString()}
						};
					InitOptionText(_currentStep.CorrectOption);
				}
				// NumberOrder ends after all 25 numbers have been tapped: the index reaches 25
				// going up or -1 going down. Finishing adds a 5-point bonus on top of the per-tap
				// scoring.
				if((_type == OptionGameType.NumberOrder && _correctIndex == _optionCount && _ascending) || (_correctIndex == -1 && !_ascending))
				{
					ChangeUserScore(5);
					FinishStep();
				}

				// A Find step ends once every option showing the target text has been marked
				// correct.
				if ((_type == OptionGameType.FindNumber || _type== OptionGameType.FindRedundant) && _currentStep.Options.Where(item => item.OptionText == _valueToFind).All(item => item.State == WordState.Correct))
				{
					ChangeUserScore(5);
					FinishStep();
				}
			}

			UpdateProgress(_currentStep);
			// Wrong picks are turned back after a delay, so they can be tapped again.
			HideIncorrect();
		}


		public void Start()
		{
			_timer.Start();
		

			
			// Sets the target shown to the player. For example, on step 2 going up, NumberOrder
			// asks for 20 first.
			if (_type == OptionGameType.FindNumber || _type == OptionGameType.FindRedundant)
			{
				_currentStep.CorrectOption = new OptionViewModel()
				{
					Word = new Word {OriginalText = _valueToFind}
				};
			}
			else
			{
				var newIndex = _correctIndex + _currentStepIndex * 10;
				_currentStep.CorrectOption = new OptionViewModel()
				{
					Word = new Word { OriginalText = newIndex.ToString()}
				};
		
			}


			// In FindRedundant mode the target option keeps no text.
			if (_type != OptionGameType.FindRedundant)
				InitOptionText(_currentStep.CorrectOption);

			// Reveals every option not yet found. Options reset by HideOptions come back with
			// their original colour.
			ShowOptions();
			_currentStep.State = StepState.InProgress;
			_currentStep.NavigationImageSource = "app_icon_pause";
		}

		public void Pause()
		{
			if (_timer == null || _currentStep == null)
				return;

			_timer.Stop();
			// Hides the unfound options so the grid cannot be studied while the clock is stopped.
			// Wrong marks are cleared as well.
			HideOptions();
			_currentStep.State = StepState.Paused;
			_currentStep.NavigationImageSource = "app_icon_start";
		}

		public void FinishStep()
		{
			_timer.Stop();
			// The prompt area shows the completed message in place of a target.
			_currentStep.CorrectOption = new OptionViewModel()
			{
				OptionText = _completedText
			};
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

		public GuessStepViewModel GoToPrevStep()
		{
			var index = Math.Max(0, _currentStepIndex - 1);
			return GoToStep(index);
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
			try
			{
				// Waits one second on a pool thread, then resets every option still marked wrong
				// to its original colour. It does nothing if the game has been disposed in the
				// meantime.
				Task.Run(
					() =>
					{
						System.Threading.Thread.Sleep(1000);
            
						if (_currentStep == null)
							return;

						foreach (var option in _currentStep.Options)
						{
							if (option.State == WordState.Incorrect)
							{
								ShowOption(option, WordState.Default);
							}
						}
					});
			}
			catch
			{

			}
		}

		private void ShowOption(OptionViewModel option, WordState state)
		{
			if (option == null)
				return;

			option.State = state;
			option.IsVisible = true;
			switch (state)
			{
				case WordState.Correct:
					option.BackColor = "SeaGreen";
					option.ShowLabel = true;
					break;
				case WordState.Incorrect:
					option.BackColor = "IndianRed";
					option.ShowLabel = true;
					break;
				case WordState.Default:
					option.BackColor = option.OriginalBackColor;
					option.ShowLabel = true;
					break;
			}
		}

		private void HideOptions()
		{
			foreach (var option in _currentStep.Options)
			{
				if (option.State == WordState.Correct)
					continue;
				HideOption(option);
			}
		}

		private void ShowOptions()
		{
			foreach (var option in _currentStep.Options)
			{
				if (option.State == WordState.Correct)
					continue;
				ShowOption(option, option.State);
			}
		}

		private void HideOption(OptionViewModel option)
		{
			option.State = WordState.Default;
			option.BackColor = "Transparent";
			option.IsVisible = false;
			option.ShowLabel = false;
		}

		private void UpdateProgress(GuessStepViewModel step)
		{
			step.Progress = (double)_currentStepIndex / _stepsCount;
			step.Score = _score;
		}

		private GuessStepViewModel GoToStep(int stepIndex)
		{
			if (stepIndex == _currentStepIndex)
				return _currentStep;
			// The index is set before CreateStep, so the numbers and images belong to the new
			// step. The new step starts hidden in the New state, so taps are ignored until Start.
			_currentStepIndex = stepIndex;

			var step = CreateStep();

			var stepDescription = $"{stepIndex + 1}/{_stepsCount}";
			step.StepDescription = stepDescription;

			_currentStep = step;
			_currentStep.Time = GetTime();

			UpdateProgress(step);
			HideOptions();
			return step;
		}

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

		private GuessStepViewModel CreateStep()
		{
			var colors = new string[] {"DarkOrange", "DarkSlateBlue", "DarkOrchid", "DimGray", "SteelBlue", };
			var rnd = new Random();
			var options = new List<OptionViewModel>();
			if (_type == OptionGameType.FindRedundant)
			{
				// FindRedundant uses picture options, and the other modes use consecutive numbers.
				options = InitAllPicturesOptions().ToList();
			}
			else
			{
				options = InitAllNumberOptions().ToList();
			}
			MixItems(options, 40);

			var optionsToShow = new List<OptionViewModel>();

			if(_type != OptionGameType.FindRedundant)
				_valueToFind = options[0].Word.OriginalText;

			for (var i = 0; i < _optionCount; i++)
			{
				// Positions 0..6 (25 / 4 = 6) all clone the target. This gives seven copies of it
				// and eighteen other numbers from positions 7..24.
				if (_type == OptionGameType.FindNumber && i <= _optionCount / 4)
				{
					var option = options[0].Clone();
					InitOptionText(option);
					optionsToShow.Add(option);
				}
				else
				{
					var option = options[i].Clone();
					InitOptionText(option);
					optionsToShow.Add(option);
				}
				if(_type != OptionGameType.FindRedundant)
					optionsToShow.Last().OriginalBackColor = colors[rnd.Next(0, colors.Length)];

			}

			MixItems(optionsToShow, 40);

			var stepDescription = $"{_currentStepIndex}/{_stepsCount}";

			var selectedStep = new GuessStepViewModel
			{
				Options = optionsToShow,
				StepDescription = stepDescription
			};
			selectedStep.NavigationImageSource = "app_icon_start";
			selectedStep.CorrectOption = new OptionViewModel()
			{
				OptionText = _startedText
			};

			// The direction flips on every built step, including steps reached with GoToPrevStep.
			// The first step counts up from 0, and the next one counts down from 24.
			_ascending = !_ascending;

			_correctIndex = _ascending ? 0 : _optionCount - 1;

			return selectedStep;
		}

		private void MixItems<T>(IList<T> options, int maxValue = 40)
		{
			var size = Math.Min(options.Count, maxValue);
			for (var i = 0; i < size; ++i)
			{
				var random = new Random(Guid.NewGuid().GetHashCode());
				var randomIndex = random.Next(0, options.Count);
				var tmp = options[i];
				options[i] = options[randomIndex];
				options[randomIndex] = tmp;
			}
		}

		private void InitOptionText(OptionViewModel option)
		{
			option.OptionText = option.Word.OriginalText;
		}

		private IEnumerable<OptionViewModel> InitAllNumberOptions()
		{
			// Builds 25 consecutive numbers starting at ten times the step index. For example,
			// step 2 gives 20..44, so neighbouring steps overlap.
			var allWords = Enumerable.Range(_currentStepIndex * 10, _optionCount)
				.Select(i => new Word {OriginalText = i.ToString()}).ToList();
		

			var localizer = DependencyService.Get<ILocalizer>();

			return allWords.Select(wd => new OptionViewModel
			{
				Word = wd,
				ShowLabel = true
			});
		}

		private IEnumerable<OptionViewModel> InitAllPicturesOptions()
		{
			// Creates five pictures with their own images and the shared target text, plus 29
			// filler tiles that share one image and carry their ids 6..34. Only 25 of these 34 are
			// shown, so how many of the five appear depends on the shuffle.
			var allWords = new List<Word>();
			for (var i = 1; i < 6; i++)
			{
				allWords.Add(
					new Word()
					{
						WordId = i,
						ImageUrl = $"redundant{_currentStepIndex}{i}.png",
						OriginalText = _valueToFind
					});
			}
			for (var i = 6; i < 35; i++)
			{
				allWords.Add(
					new Word()
					{
						WordId = i,
						ImageUrl = $"redundant{_currentStepIndex}0.png",
						OriginalText = $"{i}"
					});
			}

			MixItems(allWords, 35);
			MixItems(allWords, 35);

			return allWords.Select(wd => new OptionViewModel
			{
				Word = wd
			});
		}

		private void Localize()
		{
			// Replaces the default English prompt texts with localized strings once, at
			// construction.
			var localizer = DependencyService.Get<ILocalizer>();
			_completedText = localizer.GetString("CompletedText");
			_startedText = localizer.GetString("ReadyText");
		}
	}
}
