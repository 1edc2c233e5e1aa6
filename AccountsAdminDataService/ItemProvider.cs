/*
 * Adapts an accounts admin client data service to IItemsProvider for element type T, forwarding
 * count and range requests unchanged with T as the generic argument.
 */
using System.Collections.Generic;
using System.ComponentModel;
using AccountsAdminService.Interfaces;
using Druid.DataVirtualization;

namespace AccountsAdminDataService
{
    public class ItemProvider<T> : IItemsProvider<T>
    {
        private IAccountsAdminClientDataService _dataService;

        public ItemProvider(IAccountsAdminClientDataService dataService)
        {
            _dataService = dataService;
        }

        public int FetchCount(IEnumerable<FilterDescriptor> filters = null)
        {
            return _dataService.GetFetchCount<T>(filters);
        }

        /// <summary>
        /// overallCount comes straight from the data service, and null sort or filter arguments are
        /// passed on as null.
        /// </summary>
        public IList<T> FetchRange(int startIndex, int pageCount, out int overallCount, SortDescriptionCollection sortDescriptions = null, IEnumerable<FilterDescriptor> filters = null)
        {
            return _dataService.GetRange<T>(startIndex, pageCount, out overallCount, sortDescriptions, filters);
        }
    }
}
