/*
 * Runs a mental-arithmetic quiz. Each step builds four numbers joined by three operators, and
 * CalculateViewModel turns them into a Total. That Total is the correct option, and three wrong
 * options differ from it by small non-zero offsets. InitGame builds step 0, HandleStep takes a
 * single answer that ends the step, and GoToNextStep moves forward only. The timer's seconds and
 * the answer totals go into the saved user settings.
 */
using System;
using DaltaDor.Core.ViewModels;
using System.Collections.Generic;
using DaltaDor.Core.Models;
using Xamarin.Forms;
using System.Linq;
using DaltaDor.Core.Services;
using DaltaDor.Core;

namespace DaltaDor.Core.ViewModels
{
	public class CalculateFormulaGameEngine
	{
		/// <summary>
		/// This is the number of wrong options, so each step shows this many plus the correct one.
		/// </summary>
		private int _optionCount = 3;
		private int _numbersCount = 4;
		private int _stepsCount;
 		private GuessStepViewModel _currentStep;
		private int _currentStepIndex;
		private int _score = 0;
		private System.Timers.Timer _timer;
		private int _seconds = 0;
		private UserSettingsViewModel _userSettings = new UserSettingsViewModel();
		private int _startSeconds = 0;

		public CalculateFormulaGameEngine(int stepsCount = 20)
		{
			_stepsCount = stepsCount;

			_timer = new System.Timers.Timer(1000);
			_timer.Elapsed += TimerOnElapsed;
		}

		public GuessStepViewModel InitGame()
		{
			// Builds a new settings object. Later saves therefore add this session's seconds to
			// whatever OverallTime it holds at the start.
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
			// FinishStep sets IsAnswered, so each step accepts exactly one answer. The selected
			// item must be an OptionViewModel.
			if (_currentStep.IsAnswered)
				return;

			var option = (selectedItem as OptionViewModel);
      
			if (option.Word.OriginalText != _currentStep.CorrectOption.Word.OriginalText)
			{
				ShowOption(option, WordState.Incorrect);
				ChangeUserScore(-1);

			}
			if(option.Word.OriginalText == _currentStep.CorrectOption.Word.OriginalText)
            {
				ShowOption(option, WordState.Correct);
				// A right answer scores +1 and a wrong one -1. Both are also saved to the user's
				// totals.
				ChangeUserScore(1);
			}
			FinishStep();

			UpdateProgress(_currentStep);

		}


		public void Start()
		{
			// Starts counting without changing the navigation image, unlike the other engines.
			_timer.Start();
			_currentStep.State = StepState.InProgress;
		}

		public void Pause()
		{
			if (_timer == null || _currentStep == null)
				return;

			_timer.Stop();
			_currentStep.State = StepState.Paused;
		}

		public void FinishStep()
		{
			_timer.Stop();
			_currentStep.State = StepState.Finished;
			_currentStep.IsAnswered = true;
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

			}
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

			// CreateStep runs before the index is updated, so it sees the previous step's index.
			// That is -1 when building step 0.
			var step = CreateStep();
			var stepDescription = $"{stepIndex + 1}/{_stepsCount}";
			step.StepDescription = stepDescription;

			_currentStep = step;
			_currentStepIndex = stepIndex;
			_currentStep.Time = GetTime();

			UpdateProgress(step);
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
			// The operands are drawn from 0..10. Once the previous index passes 10, the pool
			// grows. For example, moving from index 11 gives Range(0, 16), which is 0..15.
			var listRange = Enumerable.Range(0, 11).ToList();
			if (_currentStepIndex > 10)
				listRange = Enumerable.Range(0, _currentStepIndex + 5).ToList();
      MixItems(listRange);
      
      var listNumbers = new List<int>();
      
			for (var i = 0; i < _numbersCount; i++)
			{
				listNumbers.Add(listRange[i]);
			}
      
      // This is the operator pool. After the shuffle, only its first three characters are used.
      var listSigns = "+-+-*/+-+-*/+-+-*+-+-*/+-+-*/".ToCharArray();
      MixItems(listSigns);
      
      var listSignsConvert = new List<string>();
      
      for (var i = 0; i < _numbersCount-1; i++)
      {
          listSignsConvert.Add(listSigns[i].ToString());
          // For a division, the right operand is made non-zero and the left operand becomes their
          // product. For example, with 3 and 0, the 0 becomes 2 and the 3 becomes 6, giving 6 / 2.
          if (listSigns[i] == '/')
          {
              if (listNumbers[i + 1] == 0)
                  listNumbers[i + 1] = 2;
              // If the next operator is also a division, it becomes an addition, so two divisions
              // never sit side by side.
              if (i+1 < _numbersCount-1 && listSigns[i + 1] == '/')
                  listSigns[i + 1] = '+';
              listNumbers[i] = listNumbers[i] * listNumbers[i + 1];
          }
      }
      
      var options = new List<OptionViewModel>();

			var correctVariant = new CalculateViewModel(listNumbers, listSignsConvert);

			correctVariant.Word = new Word
			{
				OriginalText = correctVariant.Total.ToString()
			};

			correctVariant.OptionText = correctVariant.Total.ToString();
			options.Add(correctVariant);
			// The offsets are -10..9 with 0 removed, which is 19 distinct values. Taking the first
			// three after the shuffle gives three wrong options that differ from the Total and
			// from each other.
			var variantRange = Enumerable.Range(-10, 20).Except(new List<int> {0 }).ToList();
			MixItems(variantRange);

			for (var i = 0; i < _optionCount; i++)
			{
				var value = (correctVariant.Total + variantRange[i]).ToString();
				options.Add(new OptionViewModel() { OptionText = value, Word = new Word 
				{ 
					OriginalText = value 
				}
				});

			}

			var stepDescription = $"{_currentStepIndex}/{_stepsCount}";

			var selectedStep = new GuessStepViewModel
			{
				Options = options,
				CorrectOption = correctVariant,
				StepDescription = stepDescription
			};

			// This shuffles the same list that was assigned to Options, so the correct option's
			// position changes.
			MixItems(options);

			return selectedStep;
		}
    
 		private void MixItems<T>(IList<T> options, int maxValue = 20)
		{
			// Walks up to 20 positions whatever maxValue is passed. The swap partner may be any
			// index in the list.
			var size = Math.Min(options.Count, 20);
			for (var i = 0; i < size; ++i)
			{
				var random = new Random(Guid.NewGuid().GetHashCode());
				var randomIndex = random.Next(0, options.Count);
				var tmp = options[i];
				options[i] = options[randomIndex];
				options[randomIndex] = tmp;
			}
		}
	}
}
