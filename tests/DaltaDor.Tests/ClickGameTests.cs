/*
 * Plays the tile-tapping games, reading the tiles from the screen text and tapping them by frame
 * name through a shared helper that runs ten steps and then expects the finish page. Each test
 * checks how a step is finished and what it adds to the score; the last test checks that taps
 * count only while a step runs and only for the next number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DaltaDor.Core.ViewModels;
using DaltaDor.Core.Views;
using DaltaDor.Host;
using Xamarin.Forms;
using Xunit;

namespace DaltaDor.Tests
{
    public class ClickGameTests
    {
        [Fact]
        public void FindTheSameNumbersFinishesEachStepWhenAllCopiesAreFound()
        {
            using (var session = new AppSession("{\"Lang\":\"en-US\",\"Score\":1000}"))
            {
                // The starting score of 1000 is well above any threshold, so every game here
                // opens.
                session.Tap("Find the same numbers");
                PlayTenSteps(session, step =>
                {
                    var sought = session.Step.CorrectOption.OptionText;
                    var copies = Tiles(session).Where(tile => tile.Value == sought).Select(tile => tile.Key).ToList();
                    // A step needs more than one tap, since every copy of the number must be
                    // found.
                    Assert.True(copies.Count > 1);
                    if (step == 0)
                    {
                        // Only on step 0 a wrong tile is tapped first: it turns red, costs one
                        // point, and goes back to its old colour within three seconds.
                        var wrong = Tiles(session).First(tile => tile.Value != sought).Key;
                        var frame = session.Named<Frame>("Frame" + wrong);
                        var colour = frame.BackgroundColor;
                        session.Tap("Frame" + wrong);
                        Assert.Equal(Color.IndianRed, frame.BackgroundColor);
                        Assert.Contains("Game score: -1", session.Show());
                        AppSession.WaitUntil(() => frame.BackgroundColor == colour, 3000);
                    }
                    return copies;
                }, step =>
                {
                    // The engine itself ignores a tap on an unmarked tile once the step is done.
                    var unmarked = session.Step.Options.First(option => option.State == WordState.Default);
                    Phone.MainThread.Run(() => session.Named<ClickOptionGameEngine>("_gameEngine").HandleStep(unmarked));
                });

                // Ten finished steps give 50 in the other tile games; the one wrong tap makes it
                // 49, while CorrectAnswers counts 10, one per step and not per tile.
                Assert.Equal(49, ((FinishViewModel)session.Page.BindingContext).GameScore);
                Assert.Equal("1049", session.Saved("Score"));
                Assert.Equal("10", session.Saved("CorrectAnswers"));
                Assert.Equal("1", session.Saved("IncorrectAnswers"));
            }
        }

        [Fact]
        public void FindNumbersInOrderGoesUpThenDown()
        {
            using (var session = new AppSession("{\"Lang\":\"en-US\",\"Score\":1000}"))
            {
                session.Tap("Find numbers in order");
                PlayTenSteps(session, step => Enumerable.Range(0, 25).Select(i =>
                {
                    // Even steps count up, odd ones down: step 0 asks 0 to 24, step 1 asks 34 down
                    // to 10 (10 + 24 - 0 first).
                    var number = 10 * step + (step % 2 == 0 ? i : 24 - i);
                    Assert.Equal(number.ToString(), session.Step.CorrectOption.OptionText);
                    return Tiles(session).Single(tile => tile.Value == number.ToString()).Key;
                }));

                Assert.Equal(50, ((FinishViewModel)session.Page.BindingContext).GameScore);
                Assert.Equal("1050", session.Saved("Score"));
            }
        }

        [Fact]
        public void FindRedundantFinishesEachStepWhenTheOddPicturesAreFound()
        {
            using (var session = new AppSession("{\"Lang\":\"en-US\",\"Score\":1000}"))
            {
                session.Tap("Find redundant");
                PlayTenSteps(session, step =>
                {
                    // The tiles to find are those whose picture differs from the step's
                    // "<redundant{step}0.png>" image.
                    var odd = Tiles(session).Where(tile => tile.Value != $"<redundant{step}0.png>").Select(tile => tile.Key).ToList();
                    Assert.NotEmpty(odd);
                    return odd;
                });

                Assert.Equal(50, ((FinishViewModel)session.Page.BindingContext).GameScore);
                Assert.Equal("1050", session.Saved("Score"));
            }
        }

        [Fact]
        public void OnlyTheNextNumberOfARunningStepCounts()
        {
            using (var session = new AppSession("{\"Lang\":\"en-US\",\"Score\":1000}"))
            {
                session.Tap("Find numbers in order");
                var screen = session.Show();
                // Before the start icon is tapped a tile tap leaves the screen unchanged.
                session.Tap("Frame0");
                Assert.Equal(screen, session.Show());

                session.Tap("app_icon_start");
                var zero = Tiles(session).Single(tile => tile.Value == "0").Key;
                session.Tap("Frame" + zero);
                Assert.Equal("1", session.Step.CorrectOption.OptionText);
                // A second tap on a found number leaves it green and does not move the expected
                // number.
                session.Tap("Frame" + zero);
                Assert.Equal(Color.SeaGreen, session.Named<Frame>("Frame" + zero).BackgroundColor);

                // While paused the next number does not count and no answer is saved.
                session.Tap("app_icon_pause", "Frame" + Tiles(session).Single(tile => tile.Value == "1").Key);
                Assert.Equal("1", session.Step.CorrectOption.OptionText);
                Assert.Null(session.Saved("AnswersCount"));

                session.Tap("app_icon_start");
                var two = Tiles(session).Single(tile => tile.Value == "2").Key;
                // A tap on 2 while 1 is expected turns red, keeps 1 expected and costs one point.
                session.Tap("Frame" + two);
                Assert.Equal(Color.IndianRed, session.Named<Frame>("Frame" + two).BackgroundColor);
                Assert.Equal("1", session.Step.CorrectOption.OptionText);
                Assert.Equal("999", session.Saved("Score"));
            }
        }

        // Plays ten steps: start, tap the tiles the step needs, one by one, and once done run
        // whenDone and go next.
        private static void PlayTenSteps(AppSession session, Func<int, IEnumerable<int>> tilesToTap, Action<int> whenDone = null)
        {
            for (var step = 0; step < 10; step++)
            {
                // The step counter is checked before start, so a step that ended early would fail
                // here.
                Assert.Contains($"{step + 1}/10", session.Show());
                session.Tap("app_icon_start");
                foreach (var tile in tilesToTap(step))
                {
                    // Asserted before each tap so that only the last needed tile can finish the
                    // step.
                    Assert.NotEqual(StepState.Finished, session.Step.State);
                    session.Tap("Frame" + tile);
                    Assert.Equal(Color.SeaGreen, session.Named<Frame>("Frame" + tile).BackgroundColor);
                }
                Assert.Contains("Completed! Go next!", session.Show());
                Assert.Contains("<app_icon_next>", session.Show());
                // Runs after the step is done but before next, so the step's finished state can
                // still be tested.
                whenDone?.Invoke(step);
                session.Tap("app_icon_next");
            }
            Assert.IsType<FinishPage>(session.Page);
        }

        // The tiles as the screen shows them: frame number and its label or picture.
        private static Dictionary<int, string> Tiles(AppSession session) =>
            Regex.Matches(session.Show(), @"^Frame(\d+): (?:Image\d+: )?(.*?)\r?$", RegexOptions.Multiline)
                 .ToDictionary(match => int.Parse(match.Groups[1].Value), match => match.Groups[2].Value);
    }
}
