/*
 * Opens the start screen from saved JSON with a score of 120 and checks its text: the title, the
 * saved score, open games in brackets and locked ones with their required score.
 */
using Xunit;

namespace DaltaDor.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartScreenShowsTheSavedScoreAndElevenGamesLockedByScore()
        {
            using (var session = new AppSession("{\"Lang\":\"en-US\",\"Score\":120}"))
            {
                var screen = session.Show();

                Assert.Contains("Title: Brain Games", screen);
                Assert.Contains("Your score: 120", screen);
                Assert.Contains("[Memorize pictures]", screen);
                Assert.Contains("[Calculate]", screen);
                Assert.Contains("[Count shapes (200)", screen);
                Assert.Contains("[Find redundant (700)", screen);
                // Counts lines that start with a button name, a colon and a bracket: one for each
                // of the eleven games.
                Assert.Equal(11, System.Text.RegularExpressions.Regex.Matches(screen, "^Button\\w+: \\[", System.Text.RegularExpressions.RegexOptions.Multiline).Count);
            }
        }
    }
}
