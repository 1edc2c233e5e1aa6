// Stand-in for the Druid data virtualization library (not served by the registry): the paging
// contract between the backup manager's lists and the service that fills them.
using System.Collections.Generic;
using System.ComponentModel;

namespace Druid.DataVirtualization
{
    public enum FilterOperator
    {
        EqualTo,
        NotEqualTo,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
    }

    /// <summary>
    /// A list's filter on one column.
    /// </summary>
    public class FilterDescriptor
    {
        public string Column { get; set; }
        public FilterOperator Operator { get; set; }
        public string Value { get; set; }
    }

    public interface IItemsProvider<T>
    {
        int FetchCount(IEnumerable<FilterDescriptor> filters = null);

        IList<T> FetchRange(int startIndex, int pageCount, out int overallCount, SortDescriptionCollection sortDescriptions = null, IEnumerable<FilterDescriptor> filters = null);
    }

    public interface IVirtualizedDataProvider
    {
        IItemsProvider<T> GetVirtualizationProvider<T>();
    }
}
