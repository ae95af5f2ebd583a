using System.Collections.Generic;
using System.Linq;

namespace DaltaDor.Core.ViewModels
{
    /// <summary>
    /// The formula of a Calculate step: numbers joined by the signs + - * /, with * and / taken
    /// before + and -.
    /// </summary>
    public class CalculateViewModel : OptionViewModel
    {
        private readonly List<int> _numbers;
        private readonly List<string> _signs;

        public CalculateViewModel(List<int> numbers, List<string> signs)
        {
            _numbers = numbers;
            _signs = signs;
        }

        public int Total
        {
            get
            {
                // Each product or quotient is folded into the current term; + and - close the term.
                var total = 0;
                var term = _numbers[0];
                var termSign = 1;
                for (var i = 0; i < _signs.Count; i++)
                {
                    var number = _numbers[i + 1];
                    switch (_signs[i])
                    {
                        case "*":
                            term *= number;
                            break;
                        case "/":
                            term /= number;
                            break;
                        default:
                            total += termSign * term;
                            termSign = _signs[i] == "-" ? -1 : 1;
                            term = number;
                            break;
                    }
                }
                return total + termSign * term;
            }
        }

        public string Formula =>
            string.Join(" ", _numbers.Select((number, i) => i < _signs.Count ? $"{number} {_signs[i]}" : $"{number}")) + " = ?";
    }
}
