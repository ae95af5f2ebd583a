using System.Linq;
using DaltaDor.Core.Game;
using DaltaDor.Core.ViewModels;
using DaltaDor.Core.ViewModels.GameSteps;
using DaltaDor.Core.Views;
using DaltaDor.Host;
using Xamarin.Forms;
using Xunit;

namespace DaltaDor.Tests
{
    public class PuzzleTests
    {
        [Fact]
        public void PuzzleIsSolvedByTilesThenGuessedByWordsInFiveSteps()
        {
            using (var session = new AppSession("{\"Lang\":\"en-US\",\"Score\":1000}"))
            {
                session.Tap("Guess puzzle");
                var score = 0;
                for (var step = 0; step < 5; step++)
                {
                    var current = (PuzzleStepViewModel)session.Step;
                    Assert.Contains($"{step + 1}/5", session.Show());

                    session.Tap("Button0");
                    Assert.Contains("Alert: Puzzle is not completed", session.Show());
                    session.Tap("OK");

                    // Solving takes many slides; the tiles are put one slide from solved and
                    // the last slide is a tap, which also starts the step.
                    Phone.MainThread.Run(() => OneSlideFromSolved(current.Puzzle));
                    Assert.False(current.IsPuzzleCompleted);
                    Assert.Contains("<app_icon_start>", session.Show());
                    session.Tap("PuzzleView 11");
                    Assert.Contains("<app_icon_pause>", session.Show());
                    Assert.True(current.IsPuzzleCompleted);
                    Assert.Equal(Color.SeaGreen, session.Named<CollectionView>("PuzzleView").BackgroundColor);

                    var right = current.Options.FindIndex(o => o.Word.OriginalText == current.CorrectOption.Word.OriginalText);
                    var tapped = step == 1 ? (right + 1) % 4 : right;
                    session.Tap("Button" + tapped);
                    score += step == 1 ? -7 : 7;
                    Assert.Equal(step == 1 ? Color.IndianRed : Color.SeaGreen, session.Named<Button>("Button" + tapped).BackgroundColor);
                    Assert.Contains("Game score: " + score, session.Show());
                    Assert.Contains("<app_icon_next>", session.Show());
                    session.Tap("app_icon_next");
                }

                Assert.IsType<FinishPage>(session.Page);
                Assert.Equal(21, ((FinishViewModel)session.Page.BindingContext).GameScore);
                Assert.Equal("1021", session.Saved("Score"));
                Assert.Equal("4", session.Saved("CorrectAnswers"));
                Assert.Equal("1", session.Saved("IncorrectAnswers"));
            }
        }

        [Fact]
        public void OnlyATileBesideTheEmptyPlaceSlidesAndTheSolvedOrderIsComplete()
        {
            using (var session = new AppSession("{\"Lang\":\"en-US\",\"Score\":1000}"))
            {
                session.Tap("Guess puzzle");
                var puzzle = ((PuzzleStepViewModel)session.Step).Puzzle;
                Phone.MainThread.Run(() =>
                {
                    Assert.Equal(12, puzzle.Items.Count);
                    Assert.False(puzzle.IsCompleted());

                    // Places run row by row, four a row; solved, the empty place is the last.
                    OneSlideFromSolved(puzzle);
                    Slide(puzzle, 11, true); // same row, one apart
                    Assert.True(puzzle.IsCompleted());
                    Slide(puzzle, 7, true); // same column, one apart
                    Assert.False(puzzle.IsCompleted());
                    Slide(puzzle, 8, false); // next place in the list, but the next row
                    Slide(puzzle, 5, false); // same row, two apart
                    Slide(puzzle, 2, false); // diagonal
                    Slide(puzzle, 7, false); // the empty place itself
                    Slide(puzzle, 11, true);
                    Assert.True(puzzle.IsCompleted());
                });
            }
        }

        // Taps the tile at the place: it swaps with the empty place or nothing changes.
        private static void Slide(Puzzle puzzle, int place, bool moves)
        {
            var expected = puzzle.Items.ToList();
            var tile = expected[place];
            if (moves)
            {
                var empty = expected.Single(item => item.ImageSource == null);
                expected[expected.IndexOf(empty)] = tile;
                expected[place] = empty;
            }
            puzzle.HandleClick(tile);
            Assert.Equal(expected, puzzle.Items);
        }

        // Solved order but the empty place and the tile before it swapped.
        private static void OneSlideFromSolved(Puzzle puzzle)
        {
            var solved = puzzle.Items.OrderBy(item => item.Index).ToList();
            for (var place = 0; place < solved.Count; place++)
                puzzle.Items[place] = solved[place];
            puzzle.Items.Move(11, 10);
        }
    }
}
