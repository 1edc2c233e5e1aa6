/*
 * Records one company's name, data path and data version, and overrides PersistsSelection to
 * return true where ModelItemBase returns false.
 */
namespace AccountsAdminDataService.Model
{
    public class CompanyItem : ModelItemBase
    {
        public CompanyItem()
        {
        }

        public string CompanyName { get; set; }
        public string Path { get; set; }
        public string DataVersion { get; set; }

        public override bool PersistsSelection { get { return true; } }
    }
}
