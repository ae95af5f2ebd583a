/*
 * Category of words, identified only by the id its words carry.
 */
namespace DaltaDor.Core.Models
{
    public class Category
    {
        public int CategoryId { get; set; }
    }
}
