/*
 * Holds the finish page's two scores, this game's and the overall one; each setter raises
 * PropertyChanged only when the value changes.
 */
namespace DaltaDor.Core.ViewModels
{
    public class FinishViewModel : NotifiedModel
    {
        private int _gameScore;
        private int _overallScore;

        public int GameScore
        {
            get => _gameScore;
            set => SetProperty(ref _gameScore, value);
        }

        public int OverallScore
        {
            get => _overallScore;
            set => SetProperty(ref _overallScore, value);
        }
    }
}
