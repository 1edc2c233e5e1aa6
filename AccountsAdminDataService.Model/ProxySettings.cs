/*
 * Plain proxy configuration values; it does not derive from ModelItemBase, so its setters never
 * call Set.
 */
namespace AccountsAdminDataService.Model
{
    public class ProxySettings
    {
        public bool UseProxy { get; set; }
        public string Address { get; set; }

        public string Username { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
    }
}
