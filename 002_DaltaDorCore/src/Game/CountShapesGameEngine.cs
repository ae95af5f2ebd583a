/*
 * Builds and runs a fixed number of counting steps. Each step draws a random set of circles,
 * squares and triangles into a PNG picture, asks for the count of one kind, and offers that count
 * with three nearby wrong counts in random order. InitGame resets the per-game settings object and
 * builds step 0; the page then calls Start, passes each tapped option to HandleStep, and calls
 * GoToNextStep until IsGameCompleted is true. A one-second timer counts the game's seconds for the
 * shown time, and every answer updates both the game score and the saved user settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DaltaDor.Core.Models;
using DaltaDor.Core.Services;
using DaltaDor.Core.ViewModels;
using SkiaSharp;
using Xamarin.Forms;

namespace DaltaDor.Core.Game
{
    /// <summary>
    /// Runs the counting game: each step draws circles, squares and triangles and asks how many
    /// there are of one kind, with the right count hidden among three wrong counts.
    /// </summary>
    public class CountShapesGameEngine
    {
        private enum ShapeKind
        {
            Circle,
            Square,
            Triangle
        }

        /// <summary>
        /// The picture's size in pixels; DrawShapes lays its grid over this area and uses the 4:3
        /// ratio when choosing columns.
        /// </summary>
        private const int PictureWidth = 400;
        private const int PictureHeight = 300;

        /// <summary>
        /// Each shape gets a color picked at random from this list, so a shape's color says nothing
        /// about its kind.
        /// </summary>
        private static readonly SKColor[] ShapeColors =
        {
            new SKColor(0xE5, 0x39, 0x35), // red
            new SKColor(0x1E, 0x88, 0xE5), // blue
            new SKColor(0x43, 0xA0, 0x47), // green
            new SKColor(0xFB, 0x8C, 0x00), // orange
            new SKColor(0x8E, 0x24, 0xAA), // purple
            new SKColor(0x00, 0x89, 0x7B), // teal
            new SKColor(0x6D, 0x4C, 0x41), // brown
            new SKColor(0xD8, 0x1B, 0x60), // pink
        };

        /// <summary>
        /// One generator serves CreateStep, DrawShapes and MixItems, so they all draw from a single
        /// sequence.
        /// </summary>
        private readonly Random _random = new Random();
        /// <summary>
        /// Options shown per step: the right count plus _optionCount - 1 wrong ones.
        /// </summary>
        private int _optionCount = 4;
        /// <summary>
        /// Step indexes run from 0 to _stepsCount - 1.
        /// </summary>
        private int _stepsCount;
        private GuessStepViewModel _currentStep;
        /// <summary>
        /// It is -1 before a game, so GoToStep(0) in InitGame builds a fresh step instead of
        /// returning the stored one.
        /// </summary>
        private int _currentStepIndex;
        /// <summary>
        /// The score of this game only; _userSettings.Score holds the running total that is saved.
        /// </summary>
        private int _score = 0;
        private System.Timers.Timer _timer;
        /// <summary>
        /// Neither InitGame nor GoToStep resets it, so every step shows the game's running time.
        /// </summary>
        private int _seconds = 0;
        private UserSettingsViewModel _userSettings = new UserSettingsViewModel();
        /// <summary>
        /// The saved overall time at game start; ChangeUserScore stores it plus _seconds, so each
        /// save adds only this game's seconds.
        /// </summary>
        private int _startSeconds = 0;

        public CountShapesGameEngine(int stepsCount = 10)
        {
            _stepsCount = stepsCount;

            // The timer starts stopped and runs only between Start and Pause or FinishStep;
            // System.Timers.Timer raises Elapsed on a pool thread, not the UI thread.
            _timer = new System.Timers.Timer(1000);
            _timer.Elapsed += TimerOnElapsed;
        }

        public GuessStepViewModel InitGame()
        {
            _userSettings = new UserSettingsViewModel();
            // Set to -1 first, so GoToStep(0) does not take its same-index shortcut and hand back
            // the previous game's step.
            _currentStepIndex = -1;
            _currentStep = GoToStep(0);
            _startSeconds = _userSettings.OverallTime;
            return _currentStep;
        }

        public bool IsGameCompleted()
        {
            // Reaching the last step is not enough: that step must also be answered, which sets it
            // to Finished.
            return _currentStep != null && _currentStepIndex == _stepsCount - 1 && _currentStep.State == StepState.Finished;
        }

        public void HandleStep(object selectedItem)
        {
            // One answer a step: a tap on an answered step changes nothing.
            if (_currentStep == null || _currentStep.IsAnswered || !(selectedItem is OptionViewModel option))
                return;

            // Answers are matched by count text, and the wrong counts never equal the right one,
            // so only the correct option matches.
            var correctText = _currentStep.CorrectOption.Word.OriginalText;
            if (option.Word.OriginalText == correctText)
            {
                ShowOption(option, WordState.Correct);
                ChangeUserScore(1);
            }
            else
            {
                ShowOption(option, WordState.Incorrect);
                // The right count is shown too, so the player sees the answer.
                ShowOption(_currentStep.Options.FirstOrDefault(o => o.Word.OriginalText == correctText), WordState.Correct);
                ChangeUserScore(-1);
            }

            // FinishStep stops the timer, so the shown time stops at the answer; UpdateProgress
            // then pushes the new score to the step.
            FinishStep();
            UpdateProgress(_currentStep);
        }

        public void Start()
        {
            // The page starts the engine on appearing, also after the game was disposed, and a
            // finished step stays finished so that the next icon still moves on.
            if (_timer == null || _currentStep == null || _currentStep.State == StepState.Finished)
                return;

            // The timer resumes from the kept _seconds, and the icon switches to pause while the
            // step runs.
            _timer.Start();
            _currentStep.State = StepState.InProgress;
            _currentStep.NavigationImageSource = "app_icon_pause";
        }

        public void Pause()
        {
            // Only a finished step is left alone, so a new step can also be set to Paused; the
            // next Start sets it back to InProgress.
            if (_timer == null || _currentStep == null || _currentStep.State == StepState.Finished)
                return;

            _timer.Stop();
            _currentStep.State = StepState.Paused;
            _currentStep.NavigationImageSource = "app_icon_start";
        }

        public void FinishStep()
        {
            // FinishStep needs a current step, since _currentStep is used without a check.
            _timer?.Stop();
            _currentStep.State = StepState.Finished;
            _currentStep.IsAnswered = true;
            _currentStep.NavigationImageSource = "app_icon_next";
        }

        public void DisposeGame()
        {
            // Once the step is cleared, Start, Pause and HandleStep return at once, and any tick
            // still running skips its update.
            _currentStep = null;
            if (_timer == null)
                return;
            // Unhooking the handler comes before disposing, so later ticks no longer reach
            // TimerOnElapsed.
            _timer.Elapsed -= TimerOnElapsed;
            _timer.Stop();
            _timer.Dispose();
            _timer = null;
        }

        public GuessStepViewModel GoToNextStep()
        {
            // Clamped to the last step, so on the last step the same step comes back.
            var index = Math.Min(_stepsCount - 1, _currentStepIndex + 1);
            return GoToStep(index);
        }

        private void TimerOnElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // This runs on a timer thread; the step is read into a local once, so a DisposeGame in
            // between can't null it after the check.
            _seconds++;
            var step = _currentStep;
            if (step != null)
                step.Time = GetTime();
        }

        private string GetTime()
        {
            // Minutes and seconds: 75 seconds gives 01:15; past an hour the minutes wrap, since
            // hours are not shown.
            return TimeSpan.FromSeconds(_seconds).ToString(@"mm\:ss");
        }

        private void ShowOption(OptionViewModel option, WordState state)
        {
            // A null can come from FirstOrDefault in HandleStep.
            if (option == null)
                return;

            option.State = state;
            option.IsVisible = true;
            // Only the two answer states set a color and show the label; other states keep the
            // option's current look.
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
            // Progress counts the steps before this one: index 2 of 10 gives 0.2, and the last
            // step shows 0.9.
            step.Progress = (double)_currentStepIndex / _stepsCount;
            step.Score = _score;
        }

        private GuessStepViewModel GoToStep(int stepIndex)
        {
            // The same index returns the stored step unchanged; this is how GoToNextStep stays on
            // the last step.
            if (stepIndex == _currentStepIndex)
                return _currentStep;

            var step = CreateStep(stepIndex);
            // Shown one-based: index 0 of 10 reads "1/10".
            step.StepDescription = $"{stepIndex + 1}/{_stepsCount}";

            _currentStep = step;
            _currentStepIndex = stepIndex;
            _currentStep.Time = GetTime();

            UpdateProgress(step);
            return step;
        }

        private void ChangeUserScore(int score)
        {
            // A right answer adds 1 and a wrong one subtracts 1, so both scores can drop below
            // zero.
            _score += score;
            _userSettings.Score += score;
            _userSettings.AnswersCount += 1;
            // The saved time is the game-start value plus the seconds so far, so each answer
            // overwrites it rather than adding up.
            _userSettings.OverallTime = _startSeconds + _seconds;
            if (score > 0)
                _userSettings.CorrectAnswers += 1;
            else
                _userSettings.IncorrectAnswers += 1;

            // The settings are saved on every answer, so leaving mid-game keeps the answers given.
            _userSettings.Save();
        }

        private GuessStepViewModel CreateStep(int stepIndex)
        {
            // Later steps draw more shapes: 5 on the first step, 23 on the tenth.
            var shapesCount = 5 + 2 * stepIndex;
            // Next(3) returns 0, 1 or 2, one of the three kinds.
            var askedKind = (ShapeKind)_random.Next(3);

            // The first shape is of the asked kind, so the right count is at least one.
            var kinds = Enumerable.Range(0, shapesCount)
                .Select(i => i == 0 ? askedKind : (ShapeKind)_random.Next(3))
                .ToList();
            // For example, the kinds Circle, Square, Circle, Triangle, Circle with Circle asked
            // give a count of 3.
            var correctCount = kinds.Count(kind => kind == askedKind);
            var pictureBytes = DrawShapes(kinds);

            var options = new List<OptionViewModel> { CreateOption(correctCount) };
            // Wrong counts are near the right one, distinct and never negative.
            var wrongCounts = Enumerable.Range(correctCount - 3, 7)
                .Where(count => count >= 0 && count != correctCount)
                .ToList();
            // For a right count of 2 the range is -1 to 5; dropping -1 and 2 leaves 0, 1, 3, 4 and
            // 5. Since the count is at least 1, at least four candidates remain, so Take always
            // finds three.
            MixItems(wrongCounts);
            options.AddRange(wrongCounts.Take(_optionCount - 1).Select(CreateOption));

            var correctOption = options[0];
            // The picture goes on the correct option, which also becomes CorrectOption; the lambda
            // opens a new stream over the same bytes each time the image loads.
            correctOption.OptionImageSource = ImageSource.FromStream(() => new MemoryStream(pictureBytes));
            // Mixing after the picture is attached puts the right count at a random place.
            MixItems(options);

            return new GuessStepViewModel
            {
                Options = options,
                CorrectOption = correctOption,
                Message = GetQuestion(askedKind),
                NavigationImageSource = "app_icon_start"
            };
        }

        private static OptionViewModel CreateOption(int count)
        {
            // Text and word hold the same number; HandleStep compares the word text.
            return new OptionViewModel
            {
                OptionText = count.ToString(),
                Word = new Word { OriginalText = count.ToString() }
            };
        }

        private static string GetQuestion(ShapeKind kind)
        {
            // Any kind other than circle or square gets the triangle question.
            var localizer = DependencyService.Get<ILocalizer>();
            switch (kind)
            {
                case ShapeKind.Circle:
                    return localizer.GetString("CountShapes.HowManyCircles");
                case ShapeKind.Square:
                    return localizer.GetString("CountShapes.HowManySquares");
                default:
                    return localizer.GetString("CountShapes.HowManyTriangles");
            }
        }

        /// <summary>
        /// Draws each shape in a cell of its own, picked at random from a grid with at least as
        /// many cells as shapes, at a random size and place inside the cell, so shapes never
        /// overlap; returns the picture as PNG.
        /// </summary>
        private byte[] DrawShapes(IList<ShapeKind> kinds)
        {
            // Columns follow the 4:3 ratio so cells stay near square: 5 shapes give sqrt(6.67) ≈
            // 2.58, so 3 columns and 2 rows; 23 shapes give sqrt(30.67) ≈ 5.54, so 6 columns and 4
            // rows of about 67 by 75 pixels.
            var columns = (int)Math.Ceiling(Math.Sqrt(kinds.Count * (double)PictureWidth / PictureHeight));
            var rows = (int)Math.Ceiling(kinds.Count / (double)columns);
            var cellWidth = (float)PictureWidth / columns;
            var cellHeight = (float)PictureHeight / rows;
            // A shape takes at most three quarters of the cell's shorter side; for 67 by 75 cells
            // that is 50, leaving about 11 pixels of free room beside the 3-pixel margins.
            var maxSize = Math.Min(cellWidth, cellHeight) * 0.75f;

            // All cell indexes are mixed and the first kinds.Count are used, so each shape gets a
            // different cell.
            var cells = Enumerable.Range(0, columns * rows).ToList();
            MixItems(cells);

            using (var bitmap = new SKBitmap(PictureWidth, PictureHeight))
            using (var canvas = new SKCanvas(bitmap))
            using (var paint = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Fill })
            {
                canvas.Clear(SKColors.White);
                for (var i = 0; i < kinds.Count; i++)
                {
                    // The size falls between 60% and 100% of maxSize.
                    var size = maxSize * (0.6f + 0.4f * (float)_random.NextDouble());
                    // The free room of the cell around the shape, with a small gap to the
                    // neighbouring cells.
                    var left = cells[i] % columns * cellWidth + 3 + (float)_random.NextDouble() * (cellWidth - size - 6);
                    // cells[i] % columns and cells[i] / columns turn the cell index into column
                    // and row.
                    var top = cells[i] / columns * cellHeight + 3 + (float)_random.NextDouble() * (cellHeight - size - 6);
                    paint.Color = ShapeColors[_random.Next(ShapeColors.Length)];
                    DrawShape(canvas, paint, kinds[i], SKRect.Create(left, top, size, size));
                }

                using (var image = SKImage.FromBitmap(bitmap))
                using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                {
                    // The returned bytes outlive the bitmap and canvas, which are disposed here.
                    return data.ToArray();
                }
            }
        }

        private static void DrawShape(SKCanvas canvas, SKPaint paint, ShapeKind kind, SKRect rect)
        {
            switch (kind)
            {
                case ShapeKind.Circle:
                    canvas.DrawOval(rect, paint);
                    break;
                case ShapeKind.Square:
                    canvas.DrawRect(rect, paint);
                    break;
                default:
                    using (var path = new SKPath())
                    {
                        // The apex sits at the top middle and the base along the bottom edge,
                        // inside the same square box as the other shapes.
                        path.MoveTo(rect.MidX, rect.Top);
                        path.LineTo(rect.Right, rect.Bottom);
                        path.LineTo(rect.Left, rect.Bottom);
                        path.Close();
                        canvas.DrawPath(path, paint);
                    }
                    break;
            }
        }

        private void MixItems<T>(IList<T> items)
        {
            // A Fisher–Yates shuffle in place: each position, from the end, swaps with a random
            // position at or before it.
            for (var i = items.Count - 1; i > 0; i--)
            {
                var randomIndex = _random.Next(i + 1);
                var tmp = items[i];
                items[i] = items[randomIndex];
                items[randomIndex] = tmp;
            }
        }
    }
}
