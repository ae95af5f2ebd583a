/*
 * Drives the whole app through AppSession: each test starts a session from a properties JSON, taps
 * screen lines by their text or control name, and checks the printed screen, the saved properties
 * file and the Output text of store, ad and alert lines. Tests that switch the edition with
 * AppSettings.IsLite or set BillingService.Paid count on the session's Dispose to put both back,
 * so later tests start in the lite, unpaid state. The image viewer test also builds a page by hand
 * on the main thread and sends gestures to it directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DaltaDor.Core.Models;
using DaltaDor.Core.ViewModels;
using DaltaDor.Core.Views;
using DaltaDor.Host;
using Xamarin.Forms;
using Xunit;

namespace DaltaDor.Tests
{
    /// <summary>
    /// The app's screens outside the games: locks, menu, language, finish, statistics, rules,
    /// about, purchase, review prompt and ads, and the picture viewer.
    /// </summary>
    public class AppScreensTests
    {
        /// <summary>
        /// Added to the end of expected text so that a match must reach the end of the screen line;
        /// "Title: Purchase" alone would also match a longer title, and "com.daltador.braingames"
        /// alone would also match the lite package.
        /// </summary>
        private static readonly string NewLine = Environment.NewLine;

        [Fact]
        public void LockedGameOpensThePurchasePageUntilTheScoreReachesItsThreshold()
        {
            using (var session = new AppSession())
            {
                // At score 0 the locked game's menu line carries its threshold in brackets, and
                // tapping it leads to the purchase page instead of the game.
                session.Tap("Memorize numbers (50)");
                Assert.Contains("Title: Purchase", session.Show());
            }
            // With a saved score equal to the threshold the same item has no bracketed suffix and
            // opens the game at its first of ten steps.
            using (var session = new AppSession("{\"Lang\":\"en-US\",\"Score\":50}"))
            {
                session.Tap("Memorize numbers");
                Assert.Contains("Title: Memorize numbers", session.Show());
                Assert.Equal("1/10", session.Step.StepDescription);
            }
        }

        [Fact]
        public void EachMenuItemOpensItsPageAndPurchaseIsListedOnlyInTheLiteEdition()
        {
            using (var session = new AppSession())
            {
                var titles = new[] { "Statistics", "Rules", "About", "Purchase", "Brain Games" };
                for (var i = 0; i < titles.Length; i++)
                {
                    // Items 1 to 4 map to the first four titles; the last pass taps item 5 % 5 =
                    // 0, the start item, whose page is titled "Brain Games".
                    session.Tap("ListViewMenu " + (i + 1) % titles.Length);
                    Assert.Contains("Title: " + titles[i] + NewLine, session.Show());
                }

                // With the full edition the rebuilt menu line must end right after About, which
                // shows that Purchase is no longer listed.
                DependencyService.Get<AppSettings>().IsLite = false;
                session.Restart();
                Assert.Contains("Menu: Start new | Statistics | Rules | About" + NewLine, session.Show());
            }
        }

        [Fact]
        public void PickedLanguageRebuildsThePagesIsSavedAndLastsAfterRestart()
        {
            using (var session = new AppSession())
            {
                // The language button rebuilds the pages at once and writes the culture name to
                // the properties file.
                session.Tap("Русский");
                var screen = session.Show();
                Assert.Contains("Title: Игры для мозга", screen);
                Assert.Contains("Menu: Новая игра | Статистика", screen);
                Assert.Equal("ru-RU", session.Saved("Lang"));

                // After a restart the app reads Lang back, so the statistics page comes up in
                // Russian without a new pick.
                session.Restart();
                session.Tap("ListViewMenu 1");
                Assert.Contains("Title: Статистика", session.Show());

                session.Tap("English");
                Assert.Contains("Title: Brain Games", session.Show());
                Assert.Equal("en-US", session.Saved("Lang"));
            }
        }

        [Fact]
        public void FinishPageShowsGameAndOverallScoreAndOkReturnsToStart()
        {
            using (var session = new AppSession("{\"Lang\":\"en-US\",\"Score\":200}"))
            {
                session.Tap("Count shapes");
                for (var i = 0; i < 10; i++)
                {
                    var step = session.Step;
                    // The right button is found by matching each option's word to the correct
                    // option's word, so the test never depends on where the answer is placed.
                    var right = step.Options.FindIndex(o => o.Word.OriginalText == step.CorrectOption.Word.OriginalText);
                    // One correct answer per step, then next: ten steps give a game score of 10
                    // and an overall score of 200 + 10 = 210.
                    session.Tap("Button" + right, "app_icon_next");
                }

                var screen = session.Show();
                Assert.Contains("Title: Result", screen);
                Assert.Contains("Game score: 10", screen);
                Assert.Contains("Your overall score: 210", screen);

                session.Tap("ButtonOk");
                // (?s) lets .* cross line ends, and ^ checks that the start page's title is the
                // first line of the screen.
                Assert.Matches("(?s)^Title: Brain Games.*Your score: 210", session.Show());
            }
        }

        [Fact]
        public void StatisticsShowsSavedFiguresAndClearZeroesThem()
        {
            // OverallTime 3725 is shown as 01:02:05 (3600 + 120 + 5 seconds), and 6 correct out of
            // 8 answers gives an accuracy of 75 %.
            using (var session = new AppSession("{\"Lang\":\"en-US\",\"Score\":57,\"AnswersCount\":8," +
                                                "\"CorrectAnswers\":6,\"IncorrectAnswers\":2,\"OverallTime\":3725}"))
            {
                session.Tap("ListViewMenu 1");
                var screen = session.Show();
                Assert.Contains("Your score: 57", screen);
                Assert.Contains("Overall time: 01:02:05", screen);
                Assert.Contains("Accuracy: 75 %", screen);
                Assert.Contains("All answers: 8", screen);
                Assert.Contains("Correct answers: 6", screen);

                // Clear zeroes both the figures on screen and the saved score.
                session.Tap("Clear");
                screen = session.Show();
                Assert.Contains("Overall time: 00:00:00", screen);
                Assert.Contains("Accuracy: 0 %", screen);
                Assert.Contains("All answers: 0", screen);
                Assert.Equal("0", session.Saved("Score"));

                session.Tap("OK");
                Assert.Matches("(?s)^Title: Brain Games.*Your score: 0", session.Show());
            }
        }

        [Fact]
        public void RulesAreShownInTheUsersLanguageAndOkReturnsToStart()
        {
            // The rules text comes from the saved language, including the numbered game labels and
            // the part about the statistics page.
            using (var session = new AppSession("{\"Lang\":\"ru-RU\",\"Score\":0}"))
            {
                session.Tap("ListViewMenu 2");
                var screen = session.Show();
                Assert.Contains("Title: Правила", screen);
                Assert.Contains("LabelMemorizePicture: 1. Запомни картинки", screen);
                Assert.Contains("На странице «Статистика» показаны", screen);

                session.Tap("ButtonOk");
                Assert.Contains("Title: Игры для мозга", session.Show());
            }
        }

        [Fact]
        public void AboutAddCommentOpensTheLiteAppInTheStore()
        {
            using (var session = new AppSession())
            {
                // Menu item 3 is About; its comment button writes a store line to Output, and the
                // default session is the lite edition, so it names the lite package.
                session.Tap("ListViewMenu 3", "ButtonAddComment");
                Assert.Contains("Store: opens com.daltador.braingames.lite" + NewLine, session.Output);
            }
        }

        [Fact]
        public void UnpaidPurchaseShowsTheBillingMessageAndProOpensTheProApp()
        {
            // Billing is unpaid by default, so buying 300 points shows the store message and
            // leaves the saved score at 40.
            using (var session = new AppSession("{\"Lang\":\"en-US\",\"Score\":40}"))
            {
                session.Tap("ListViewMenu 4", "ButtonPurchase300");
                Assert.Contains("Alert: Purchase: The store is not available", session.Show());
                session.Tap("OK");
                Assert.Equal("40", session.Saved("Score"));

                // The other purchase button opens the full app's package, not the lite one.
                session.Tap("ButtonPurchase");
                Assert.Contains("Store: opens com.daltador.braingames" + NewLine, session.Output);
            }
        }

        [Fact]
        public void PaidPurchaseAddsThreeHundredAndANegativeScoreRestartsAtThreeHundred()
        {
            // From -20 the first paid purchase shows 300, not 280, so a negative score is reset
            // before the 300 is added; the second purchase gives 600.
            using (var session = new AppSession("{\"Lang\":\"en-US\",\"Score\":-20}"))
            {
                BillingService.Paid = true;
                session.Tap("ListViewMenu 4", "ButtonPurchase300");
                Assert.Contains("Alert: Purchase: Your overall score: 300", session.Show());
                session.Tap("OK", "ButtonPurchase300");
                Assert.Contains("Alert: Purchase: Your overall score: 600", session.Show());
                session.Tap("OK");
                Assert.Equal("600", session.Saved("Score"));
            }
        }

        [Fact]
        public void GameScreensShowAnAdOnTheThirdAndTheReviewPromptTwoScreensLaterOnce()
        {
            using (var session = new AppSession())
            {
                // Counts every interstitial line printed so far; comparing the count before and
                // after a screen shows whether that screen brought an ad.
                int Ads() => Regex.Matches(session.Output, "Ad: interstitial").Count;
                var ads = new List<int>();
                var prompts = new List<int>();
                // Ten starts of the same game in a row; each pass records whether an ad and
                // whether the review prompt came up on that screen.
                for (var screen = 1; screen <= 10; screen++)
                {
                    var adsBefore = Ads();
                    session.Tap("Start new", "Memorize pictures");
                    // When the prompt appears, tapping Add opens the lite store page and saves
                    // IsRated as True; the final check shows this happens only on screen 5.
                    if (session.Show().Contains("Alert: Brain Games: If you like"))
                    {
                        prompts.Add(screen);
                        session.Tap("Add");
                        Assert.Contains("Store: opens com.daltador.braingames.lite", session.Output);
                        Assert.Equal("True", session.Saved("IsRated"));
                    }
                    if (Ads() > adsBefore)
                        ads.Add(screen);
                    Assert.Contains("Title: Memorize pictures", session.Show());
                }
                // Over ten screens ads came on screens 3 and 8, five screens apart.
                Assert.Equal(new[] { 3, 8 }, ads);
                Assert.Equal(new[] { 5 }, prompts);

                // The full edition shows no ad.
                DependencyService.Get<AppSettings>().IsLite = false;
                session.Restart();
                for (var screen = 1; screen <= 3; screen++)
                    session.Tap("Start new", "Memorize pictures");
                // Three more screens in the full edition add no interstitial, so the count stays
                // at the 2 from the lite run.
                Assert.Equal(2, Ads());
            }
        }

        [Fact]
        public void ImageViewerZoomDoubleTapAndPanKeepThePictureInBounds()
        {
            using (var session = new AppSession())
            {
                // Shown as the Detail, so that the phone stand-in lays its content out.
                var page = Phone.MainThread.Run(() => new ImageViewerPage(new ImageViewerViewModel
                {
                    Word = new Word { OriginalText = "cat", ImageUrl = "cat.png" }
                }));
                Phone.MainThread.Run(() => ((FlyoutPage)session.App.MainPage).Detail = new NavigationPage(page));
                var content = (View)page.Content;
                // The pan clamp uses the content's laid-out Width and Height, so the test waits
                // until layout has given it a size.
                AppSession.WaitUntil(() => Phone.MainThread.Run(() => content.Width > 0));

                // Runs an action on the main thread, waits for any ScaleTo animation to end so the
                // scale read is final, and rounds it to three places so it compares with plain
                // literals.
                double Do(Action action)
                {
                    Phone.MainThread.Run(action);
                    AppSession.WaitUntil(() => Phone.MainThread.Run(() => !content.AnimationIsRunning("ScaleTo")));
                    return Math.Round(Phone.MainThread.Run(() => content.Scale), 3);
                }
                double Toolbar(string text) =>
                    Do(() => ((IMenuItemController)page.ToolbarItems.Single(item => item.Text == text)).Activate());
                double DoubleTap() =>
                    Do(() => content.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(content));
                (double, double) Pan(GestureStatus status, double x = 0, double y = 0) => Phone.MainThread.Run(() =>
                {
                    // Sends either a running pan with total offsets or a completed pan, both with
                    // gesture id 1, and returns the translation the content ends up with.
                    var pan = (IPanGestureController)content.GestureRecognizers.OfType<PanGestureRecognizer>().Single();
                    if (status == GestureStatus.Running)
                        pan.SendPan(content, x, y, 1);
                    else
                        pan.SendPanCompleted(content, 1);
                    return (content.TranslationX, content.TranslationY);
                });

                // Nine zoom-ins go up by 0.25 from 1 and stop at 3, so the ninth leaves the scale
                // at 3.
                var zoomIn = Enumerable.Range(0, 9).Select(_ => Toolbar("Zoom In")).ToList();
                Assert.Equal(new[] { 1.25, 1.5, 1.75, 2, 2.25, 2.5, 2.75, 3, 3 }, zoomIn);
                // At the largest scale a double tap leaves the scale at 3.
                Assert.Equal(3, DoubleTap());

                // A pan follows the finger from the place the layout restored (0.5, 0.5), past the
                // edge; on release it is clamped to half of how far the zoomed content overhangs
                // its laid-out size.
                var (width, height) = Phone.MainThread.Run(() => (content.Width, content.Height));
                // At scale 3 the content overhangs by 3w - w = 2w, half of it is w, so the clamp
                // lands at (width, -height).
                var clamped = ((3 * width - width) / 2, -(3 * height - height) / 2);
                Assert.Equal((900.5, -49.5), Pan(GestureStatus.Running, 900, -50));
                Assert.Equal(clamped, Pan(GestureStatus.Completed));
                // The next pan starts from the clamped place.
                Assert.Equal((clamped.Item1 - 10, clamped.Item2 + 5), Pan(GestureStatus.Running, -10, 5));

                // Nine zoom-outs go down by 0.25 from 3 and stop at 1.
                var zoomOut = Enumerable.Range(0, 9).Select(_ => Toolbar("Zoom Out")).ToList();
                Assert.Equal(new[] { 2.75, 2.5, 2.25, 2, 1.75, 1.5, 1.25, 1, 1 }, zoomOut);
                // At scale 1 a double tap zooms to 1.5.
                Assert.Equal(1.5, DoubleTap());
            }
        }
    }
}
