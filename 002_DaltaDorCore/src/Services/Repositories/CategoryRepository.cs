using System.Collections.Generic;
using System.Linq;
using DaltaDor.Core.Models;

namespace DaltaDor.Core.Services.Repositories
{
    /// <summary>
    /// The categories that the words of the words data file belong to.
    /// </summary>
    public class CategoryRepository : IRepository<Category>
    {
        public IList<Category> GetAllItems()
        {
            return new WordRepository().GetAllItems()
                .Select(word => word.CategoryId)
                .Distinct()
                .Select(id => new Category { CategoryId = id })
                .ToList();
        }
    }
}
