using System.Collections.Generic;

namespace DaltaDor.Core.Services.Repositories
{
    public interface IRepository<T>
    {
        /// <summary>
        /// A new list on each call, which the caller may reorder.
        /// </summary>
        IList<T> GetAllItems();
    }
}
