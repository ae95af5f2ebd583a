/*
 * Plays the Calculate game through all twenty formulas, checking each formula against an
 * evaluation of its own text, answering wrong on the first step and right on the rest, and
 * following the game score, saved score and answer counts. A second test checks that the total
 * applies multiplication and division before addition and subtraction.
 */
using System.Collections.Generic;
using System.Linq;
using DaltaDor.Core.ViewModels;
using DaltaDor.Core.Views;
using Xamarin.Forms;
using Xunit;

namespace DaltaDor.Tests
{
    public class CalculateTests
    {
        [Fact]
        public void CalculateScoresEachOfTwentyFormulasAndFinishes()
        {
            using (var session = new AppSession("{\"Lang\":\"en-US\",\"Score\":100}"))
            {
                session.Tap("Calculate");
                var score = 0;
                for (var step = 0; step < 20; step++)
                {
                    var current = session.Step;
                    // The correct option carries the formula text and its total.
                    var formula = (CalculateViewModel)current.CorrectOption;
                    var screen = session.Show();
                    Assert.Contains($"LabelFormula: {formula.Formula}", screen);
                    Assert.Contains($"{step + 1}/20", screen);
                    // The formula as shown, worked out apart: a whole number, the formula's total.
                    var value = System.Convert.ToDecimal(new System.Data.DataTable().Compute(formula.Formula.Replace(" = ?", ""), null));
                    Assert.Equal(formula.Total, value);
                    // Each step offers four different answers.
                    Assert.Equal(4, current.Options.Select(o => o.OptionText).Distinct().Count());

                    var right = current.Options.FindIndex(o => o.OptionText == formula.Total.ToString());
                    // On step 0 the button after the right one, wrapping at 4, gives a sure wrong
                    // answer.
                    var tapped = step == 0 ? (right + 1) % 4 : right;
                    session.Tap("Button" + tapped);
                    score += step == 0 ? -1 : 1;
                    Assert.Equal(step == 0 ? Color.IndianRed : Color.SeaGreen, session.Named<Button>("Button" + tapped).BackgroundColor);
                    Assert.Contains("Game score: " + score, session.Show());
                    Assert.Equal((100 + score).ToString(), session.Saved("Score"));
                    session.Tap("app_icon_next");
                }

                Assert.IsType<FinishPage>(session.Page);
                // Nineteen right answers less one wrong one: 19 - 1 = 18.
                Assert.Equal(18, ((FinishViewModel)session.Page.BindingContext).GameScore);
                Assert.Equal("19", session.Saved("CorrectAnswers"));
                Assert.Equal("1", session.Saved("IncorrectAnswers"));
            }
        }

        [Fact]
        public void TotalTakesTimesAndDivideBeforePlusAndMinus()
        {
            var formula = new CalculateViewModel(new List<int> { 12, 4, 3, 2, 5 }, new List<string> { "/", "+", "*", "-" });
            // 12 / 4 + 3 * 2 - 5 = 3 + 6 - 5 = 4, and 2 - 3 * 4 + 6 / 2 = 2 - 12 + 3 = -7.
            Assert.Equal(4, formula.Total);
            Assert.Equal(-7, new CalculateViewModel(new List<int> { 2, 3, 4, 6, 2 }, new List<string> { "-", "*", "+", "/" }).Total);
        }
    }
}
