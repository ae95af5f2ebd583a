/*
 * Drives the memorize games through an AppSession started from saved JSON, tapping named views and
 * checking the rendered screen, the option view models and the saved values. Which option to tap
 * is read from the step itself: Open waits out any wrong option that is still shown, Right picks
 * the target (for pairs, an open pair), Wrong picks a non-target, and Tap turns those places into
 * "Frame" view names.
 */
using System.Diagnostics;
using System.Linq;
using DaltaDor.Core.ViewModels;
using DaltaDor.Core.Views;
using Xunit;

namespace DaltaDor.Tests
{
    /// <summary>
    /// Jobs 5-9, the memorize games: nine options to memorize, hidden on Start, then found one by
    /// one (pairs: two by two) over ten steps.
    /// </summary>
    public class MemorizeGameTests
    {
        /// <summary>
        /// The saved score of 1000 is the baseline the score checks count from: one right find
        /// saves 1001, and one miss brings it back to 1000.
        /// </summary>
        private const string Unlocked = "{\"Lang\":\"en-US\",\"Score\":1000}";

        /// <summary>
        /// finds is how many finds complete a step: nine for the single games, and four for pairs,
        /// where one find is two taps on a matching pair.
        /// </summary>
        [Theory]
        [InlineData("Memorize pictures", 9)]
        [InlineData("Memorize pairs", 4)]
        [InlineData("Memorize part shapes", 9)]
        [InlineData("Memorize words", 9)]
        [InlineData("Memorize numbers", 9)]
        public void GameScoresRightAndWrongTapsAndOpensTheFinishPageAfterTenSteps(string game, int finds)
        {
            using (var session = new AppSession(Unlocked))
            {
                session.Tap(game);
                var screen = session.Show();
                Assert.Contains("Title: " + game, screen);
                Assert.Contains("Get ready and start!", screen);
                // Before Start, all nine options are shown with their labels and their own
                // colours, so they can be memorized.
                Assert.Equal(9, session.Step.Options.Count(o => o.IsVisible && o.ShowLabel && o.BackColor == o.OriginalBackColor));

                session.Tap("app_icon_start");
                Assert.All(session.Step.Options, o => Assert.False(o.IsVisible));
                Assert.DoesNotContain("Get ready and start!", session.Show());

                // For pairs, right and wrong each hold two places, so one call to Tap is one find
                // or one miss.
                var right = Right(session);
                Tap(session, right);
                Assert.All(right, i => Assert.Equal("SeaGreen", session.Step.Options[i].BackColor));
                Assert.Contains("Game score: 1", session.Show());
                // A pair counts as one answer, so AnswersCount is 1 here for every game.
                Assert.Equal(new[] { "1001", "1", "1" }, new[] { session.Saved("Score"), session.Saved("CorrectAnswers"), session.Saved("AnswersCount") });

                var wrong = Wrong(session);
                Tap(session, wrong);
                Assert.All(wrong, i => Assert.Equal("IndianRed", session.Step.Options[i].BackColor));
                Assert.Contains("Game score: 0", session.Show());
                // A miss takes a point off both the game score and the saved score, raises
                // AnswersCount and leaves CorrectAnswers at 1.
                Assert.Equal(new[] { "1000", "1", "2" }, new[] { session.Saved("Score"), session.Saved("CorrectAnswers"), session.Saved("AnswersCount") });

                for (var step = 1; step <= 10; step++)
                {
                    // The first step was started above; each later step needs Start again after
                    // Next.
                    if (step > 1)
                        session.Tap("app_icon_start");
                    Assert.Equal($"{step}/10", session.Step.StepDescription);
                    // Right waits, through Open, for a wrong option to hide, so the loop never
                    // picks an option that is about to be reset.
                    while (session.Step.State != StepState.Finished)
                        Tap(session, Right(session));
                    screen = session.Show();
                    Assert.Contains("Completed! Go next!", screen);
                    Assert.Contains("<app_icon_next>", screen);
                    session.Tap("app_icon_next");
                }

                Assert.IsType<FinishPage>(session.Page);
                // Each step gives finds points, and the one miss takes one back: for pictures 10 ×
                // 9 − 1 = 89, saved as 1089.
                Assert.Contains("Game score: " + (10 * finds - 1), session.Show());
                Assert.Equal((1000 + 10 * finds - 1).ToString(), session.Saved("Score"));
            }
        }

        [Fact]
        public void WrongTapShowsIndianRedAndHidesAgainAfterASecond()
        {
            using (var session = Started("Memorize words"))
            {
                var wrong = Wrong(session).Single();
                var option = session.Step.Options[wrong];
                var watch = Stopwatch.StartNew();
                session.Tap("Frame" + wrong);
                Assert.True(option.IsVisible && option.ShowLabel && option.BackColor == "IndianRed");

                AppSession.WaitUntil(() => !option.IsVisible);
                // The 800 to 3000 ms window sits around the one-second hide delay.
                Assert.InRange(watch.ElapsedMilliseconds, 800, 3000);
                Assert.False(option.ShowLabel);
                Assert.Equal(option.OriginalBackColor, option.BackColor);
                Assert.Equal(WordState.Default, option.State);
            }
        }

        [Fact]
        public void FoundOptionIgnoresFurtherTaps()
        {
            using (var session = Started("Memorize pictures"))
            {
                var right = Right(session).Single();
                // A second tap on a found option must neither score nor count another answer.
                Tap(session, new[] { right, right });

                Assert.Equal(1, session.Step.Score);
                Assert.Equal("1", session.Saved("AnswersCount"));
                Assert.Equal("SeaGreen", session.Step.Options[right].BackColor);
            }
        }

        [Fact]
        public void PairScoresOnlyAMatchingPairAndHidesAWrongOneAgain()
        {
            using (var session = Started("Memorize pairs"))
            {
                var options = session.Step.Options;
                var wrong = Wrong(session);
                // Tapping one option twice keeps it selected as Orange and visible, with no score
                // and nothing saved.
                Tap(session, new[] { wrong[0], wrong[0] });
                Assert.Equal("Orange", options[wrong[0]].BackColor);
                Assert.True(options[wrong[0]].IsVisible);
                Assert.Equal(0, session.Step.Score);
                Assert.Null(session.Saved("AnswersCount"));

                // A second option of another word completes a wrong pair: both turn IndianRed and
                // the step score drops to -1.
                Tap(session, new[] { wrong[1] });
                Assert.All(wrong, i => Assert.Equal("IndianRed", options[i].BackColor));
                Assert.Equal(-1, session.Step.Score);
                // The wrong pair must hide and get its colours back before Right reads the open
                // options again.
                AppSession.WaitUntil(() => wrong.All(i => !options[i].IsVisible && options[i].BackColor == options[i].OriginalBackColor));

                var right = Right(session);
                Tap(session, right);
                Assert.All(right, i => Assert.Equal("SeaGreen", options[i].BackColor));
                // A matching pair scores one, taking the step score from -1 back to 0.
                Assert.Equal(0, session.Step.Score);
            }
        }

        [Fact]
        public void TapsBeforeStartOrWhilePausedChangeNothing()
        {
            using (var session = new AppSession(Unlocked))
            {
                session.Tap("Memorize numbers", "Frame0", "Frame4", "Frame8");
                Assert.All(session.Step.Options, o => Assert.True(o.ShowLabel && o.State == WordState.Default));

                session.Tap("app_icon_start", "app_icon_pause");
                Assert.Contains("<app_icon_start>", session.Show());
                // Right and Wrong are read while paused, when every option is hidden and still
                // Default.
                var right = Right(session);
                var wrong = Wrong(session);
                Tap(session, right.Concat(wrong).ToArray());
                Assert.All(session.Step.Options, o => Assert.True(!o.ShowLabel && o.State == WordState.Default));
                Assert.Equal(0, session.Step.Score);
                Assert.Null(session.Saved("AnswersCount"));

                session.Tap("app_icon_start");
                Tap(session, right);
                Assert.Equal(1, session.Step.Score);
            }
        }

        private static AppSession Started(string game) => new AppSession(Unlocked).Tap(game, "app_icon_start");

        /// <summary>
        /// Each place maps to the view named "Frame" plus that place, tapped in the given order.
        /// </summary>
        private static void Tap(AppSession session, int[] indices) =>
            session.Tap(indices.Select(i => "Frame" + i).ToArray());

        private static bool IsPair(AppSession session) => session.Page.Title == "Memorize pairs";

        // The options not yet found and not waiting to hide again, with their places.
        private static (OptionViewModel Option, int Index)[] Open(AppSession session)
        {
            // A wrong option stays Incorrect until it hides; waiting here keeps it out of the
            // result.
            AppSession.WaitUntil(() => session.Step.Options.All(o => o.State != WordState.Incorrect));
            // The index is taken before filtering, so it stays the Frame number after earlier
            // options are found.
            return session.Step.Options.Select((o, i) => (o, i)).Where(x => x.o.State == WordState.Default).ToArray();
        }

        // The place of the target (by text, or by picture for shapes); for pairs, two of one word.
        private static int[] Right(AppSession session)
        {
            var open = Open(session);
            if (IsPair(session))
                return open.GroupBy(x => x.Option.Word.OriginalText).First(g => g.Count() > 1).Select(x => x.Index).ToArray();
            var target = session.Step.CorrectOption;
            // The target is matched by text, or by picture when it has no text; Single throws
            // unless exactly one open option matches.
            return new[] { open.Single(x => target.OptionText != null ? x.Option.OptionText == target.OptionText
                                                                     : x.Option.Word.ImageUrl == target.Word.ImageUrl).Index };
        }

        // A place that is not the target; for pairs, two of different words.
        private static int[] Wrong(AppSession session)
        {
            var open = Open(session);
            var right = Right(session);
            if (IsPair(session))
                return new[] { open[0].Index, open.First(x => x.Option.Word.OriginalText != open[0].Option.Word.OriginalText).Index };
            return new[] { open.First(x => !right.Contains(x.Index)).Index };
        }
    }
}
