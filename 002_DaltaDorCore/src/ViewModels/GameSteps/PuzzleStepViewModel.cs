/*
 * Extends a game step with the puzzle being solved and a completion flag, both raising
 * PropertyChanged through SetProperty when they change.
 */
using DaltaDor.Core.Game;

namespace DaltaDor.Core.ViewModels.GameSteps
{
    public class PuzzleStepViewModel : GuessStepViewModel
    {
        private Puzzle _puzzle;
        private bool _isPuzzleCompleted;

        public Puzzle Puzzle
        {
            get => _puzzle;
            set => SetProperty(ref _puzzle, value);
        }

        public bool IsPuzzleCompleted
        {
            get => _isPuzzleCompleted;
            set => SetProperty(ref _isPuzzleCompleted, value);
        }
    }
}
