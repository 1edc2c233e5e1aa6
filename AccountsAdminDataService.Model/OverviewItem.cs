/*
 * Holds one entry of a status overview: a StatusEnum severity, a title, detail text and the time
 * it last ran.
 */
using System;

namespace AccountsAdminDataService.Model
{
    public enum StatusEnum
    {
        Unknown,
        OK,
        InfoOnly,
        Warning,
        Error,
        Cancel,
        Notice,
    }

    public class OverviewItem : ModelItemBase
    {
        public StatusEnum Status { get; set; }
        public string Title { get; set; }
        public string Info { get; set; }
        public DateTime LastRun { get; set; }
    }
}
