/*
 * Each method maps every item to a view model with FiberizerWebMapper, sorts the list in place
 * with a CollectionViewModel comparer, and wraps it in a new ObservableCollection; a null input
 * throws from Select.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FiberizerApi.Shared.Models;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.ViewModels;
using FiberizerWeb.ViewModels.Filter;

namespace FiberizerWeb.Models
{
    // The saved filters and report templates of a project as tree nodes (through the app's mapping profile).
    public static partial class ModelProvider
    {
        public static ObservableCollection<FilterViewModel> LoadFilters(IEnumerable<Filter> filters)
        {
            var list = filters.Select(x => FiberizerWebMapper.Map<Filter, FilterViewModel>(x)).ToList();
            // List.Sort is unstable, so items the comparer ranks equal may come in any order.
            list.Sort((x, y) => CollectionViewModel.NameComparer(x, y));
            return new ObservableCollection<FilterViewModel>(list);
        }

        public static ObservableCollection<ReportTagViewModel> LoadReportModels(IEnumerable<ApiReport> reports)
        {
            var list = reports.Select(x => FiberizerWebMapper.Map<ApiReport, ReportTagViewModel>(x)).ToList();
            // Reports use their own comparer, not NameComparer.
            list.Sort((x, y) => CollectionViewModel.ReportNameComparer(x, y));
            return new ObservableCollection<ReportTagViewModel>(list);
        }
    }
}
