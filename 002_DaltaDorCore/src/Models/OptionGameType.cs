/*
 * Kinds of option game; the game pages build title keys from each name.
 */
namespace DaltaDor.Core.Models
{
    public enum OptionGameType
    {
        Picture,
        Word,
        Number,
        PartShape,
        Pair,
        FindNumber,
        NumberOrder,
        FindRedundant
    }
}
