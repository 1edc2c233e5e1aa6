/*
 * Pairs a StatusEnum value with tooltip text. The tooltip starts as an empty string rather than
 * null, and Status starts at the enum's default value.
 */
using System;

namespace AccountsAdminDataService.Model
{
    public class StatusInfo
    {
        public StatusEnum Status { get; set; }
        public string Tooltip { get { return _tooltip; } set { _tooltip = value; } }
        
        private string _tooltip = String.Empty;
    }
}
