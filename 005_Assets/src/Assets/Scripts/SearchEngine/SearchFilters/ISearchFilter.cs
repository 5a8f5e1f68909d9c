/*
 * Search filter that applies text to produce matching objects, keeps the last filter text, and can
 * be refreshed with a new item list.
 */
using CalraTo.FileManagement.CalraToFiles.Controllers;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CalraTo.SearchEngine.SearchFilters
{
    public interface ISearchFilter
    {
        string FilterText { get; }

        Task<List<System.Object>> Apply(string filterText);

        void Refresh(List<System.Object> files);
    }
}
