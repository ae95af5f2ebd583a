/*
 * Marks an option as Default, Correct, Incorrect or Pair.
 */
namespace DaltaDor.Core.ViewModels
{
    public enum WordState
    {
        Default,
        Correct,
        Incorrect,
        Pair
    }
}
