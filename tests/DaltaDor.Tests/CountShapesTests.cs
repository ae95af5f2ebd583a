/*
 * Plays Count shapes by working out the answer from the picture itself: the PNG of the correct
 * option is decoded and its shapes are counted by a flood fill, then the option with that count is
 * tapped. Scores, colours and saved counts are followed over ten steps, and a second test checks
 * that an answered step ignores further taps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DaltaDor.Core.ViewModels;
using DaltaDor.Core.Views;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace DaltaDor.Tests
{
    public class CountShapesTests
    {
        [Fact]
        public void CountShapesScoresTheCountOfTheAskedKindInTheirPictureForTenSteps()
        {
            using (var session = new AppSession("{\"Lang\":\"en-US\",\"Score\":200}"))
            {
                session.Tap("Count shapes");
                var score = 0;
                for (var step = 0; step < 10; step++)
                {
                    var current = session.Step;
                    Assert.Contains($"{step + 1}/10", session.Show());
                    // The kind is the third word of the question, e.g. "circles" in "How many
                    // circles are there?".
                    var kind = current.Message.Split(' ')[2]; // "How many circles are there?"
                    var count = CountShapes(Picture(current))[kind].ToString();
                    var right = current.Options.FindIndex(o => o.OptionText == count);
                    Assert.True(right >= 0, $"No option {count} for {current.Message}");

                    // On step 0 the next button, wrapping at 4, gives a wrong answer.
                    var tapped = step == 0 ? (right + 1) % 4 : right;
                    session.Tap("Button" + tapped);
                    score += step == 0 ? -1 : 1;
                    Assert.Equal(step == 0 ? Color.IndianRed : Color.SeaGreen, session.Named<Button>("Button" + tapped).BackgroundColor);
                    // The right button is shown green even when a wrong one was tapped.
                    Assert.Equal(Color.SeaGreen, session.Named<Button>("Button" + right).BackgroundColor);
                    Assert.Contains("Game score: " + score, session.Show());
                    Assert.Equal((200 + score).ToString(), session.Saved("Score"));
                    session.Tap("app_icon_next");
                }

                Assert.IsType<FinishPage>(session.Page);
                // Nine right answers less one wrong one: 9 - 1 = 8.
                Assert.Equal(8, ((FinishViewModel)session.Page.BindingContext).GameScore);
                Assert.Equal("9", session.Saved("CorrectAnswers"));
                Assert.Equal("1", session.Saved("IncorrectAnswers"));
            }
        }

        [Fact]
        public void ASecondTapOnAnAnsweredStepChangesNothing()
        {
            using (var session = new AppSession("{\"Lang\":\"en-US\",\"Score\":200}"))
            {
                session.Tap("Count shapes");
                var current = session.Step;
                var right = current.Options.FindIndex(o => o.Word.OriginalText == current.CorrectOption.Word.OriginalText);
                session.Tap("Button" + right);
                var screen = session.Show();

                // A second tap after the answer changes neither the screen nor the saved score
                // (200 + 1) or answer count.
                session.Tap("Button" + (right + 1) % 4);
                Assert.Equal(screen, session.Show());
                Assert.Equal("201", session.Saved("Score"));
                Assert.Equal("1", session.Saved("AnswersCount"));
            }
        }

        private static byte[] Picture(GuessStepViewModel step)
        {
            var source = (StreamImageSource)step.CorrectOption.OptionImageSource;
            // The stream is read at once by waiting on Result.
            using (var stream = source.Stream(CancellationToken.None).Result)
            using (var bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        // The shapes of the picture by kind: coloured areas apart from each other, a square
        // filling its bounding box, a circle about 79% of it, a triangle half.
        private static Dictionary<string, int> CountShapes(byte[] png)
        {
            var counts = new Dictionary<string, int> { ["circles"] = 0, ["squares"] = 0, ["triangles"] = 0 };
            using (var bitmap = SKBitmap.Decode(png))
            {
                int width = bitmap.Width, height = bitmap.Height;
                var seen = new bool[width, height];
                // A pixel is ink when it lies inside the picture, is not yet taken, and its
                // darkest channel is below 200, so white and near-white background is left out.
                bool IsInk(int x, int y) => x >= 0 && y >= 0 && x < width && y < height && !seen[x, y] &&
                                            bitmap.GetPixel(x, y) is var c && Math.Min(c.Red, Math.Min(c.Green, c.Blue)) < 200;
                for (var startY = 0; startY < height; startY++)
                for (var startX = 0; startX < width; startX++)
                {
                    if (!IsInk(startX, startY))
                        continue;
                    int area = 0, left = startX, right = startX, top = startY, bottom = startY;
                    // An explicit stack walks each area, which avoids deep recursion on large
                    // shapes.
                    var stack = new Stack<(int X, int Y)>();
                    stack.Push((startX, startY));
                    // Pixels are marked as seen when pushed, so none is pushed twice.
                    seen[startX, startY] = true;
                    while (stack.Count > 0)
                    {
                        var (x, y) = stack.Pop();
                        area++;
                        left = Math.Min(left, x); right = Math.Max(right, x);
                        top = Math.Min(top, y); bottom = Math.Max(bottom, y);
                        // Only the four side neighbours join an area; pixels touching at a corner
                        // alone do not.
                        foreach (var (nx, ny) in new[] { (x - 1, y), (x + 1, y), (x, y - 1), (x, y + 1) })
                        {
                            if (IsInk(nx, ny))
                            {
                                seen[nx, ny] = true;
                                stack.Push((nx, ny));
                            }
                        }
                    }
                    // Fill is the area over its bounding box: a 10 by 10 square gives 100 / 100 =
                    // 1.0, a circle about 0.79, a triangle about 0.5.
                    var fill = area / (double)((right - left + 1) * (bottom - top + 1));
                    // Above 0.9 counts as a square, above 0.65 as a circle, anything lower as a
                    // triangle.
                    counts[fill > 0.9 ? "squares" : fill > 0.65 ? "circles" : "triangles"]++;
                }
            }
            return counts;
        }
    }
}
