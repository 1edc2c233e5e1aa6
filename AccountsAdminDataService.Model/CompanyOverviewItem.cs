/*
 * Groups OverviewItem entries under a title; Items is null until it is assigned.
 */
using System.Collections.Generic;

namespace AccountsAdminDataService.Model
{
    public class CompanyOverviewItem : ModelItemBase
    {
        public string Title { get; set; }
        public IEnumerable<OverviewItem> Items { get; set; }
    }
}
