/*
 * Holds the backup and data-retention settings. Only IsDailyBackupEnabled, IsRegularBackupEnabled
 * and BackupServerName go through the inherited Set helper. All the other settings are
 * auto-properties whose setters never call Set.
 */
using System.Collections.Generic;
using Druid.Core;

namespace AccountsAdminDataService.Model
{
    public class Settings : ModelItemBase
    {
        private bool _isDailyBackupEnabled;
        private bool _isRegularBackupEnabled;
        private string _backupServerName;

        public bool IsDailyBackupEnabled 
        { 
            get 
            { 
                return _isDailyBackupEnabled; 
            } 
            set 
            {
                Set(() => this.IsDailyBackupEnabled, ref _isDailyBackupEnabled, value);
            } 
        }

        public bool IsRegularBackupEnabled
        { 
            get 
            { 
                return _isRegularBackupEnabled; 
            } 
            set 
            {
                Set(() => this.IsRegularBackupEnabled, ref _isRegularBackupEnabled, value);
            } 
        }

        public string BackupServerName 
        { 
            get 
            { 
                return _backupServerName; 
            } 
            set 
            {
                Set(() => this.BackupServerName, ref _backupServerName, value);
            } 
        }

        /// <summary>
        /// The daily time and the regular backup start time are plain strings, and nothing here
        /// checks their format.
        /// </summary>
        public string DailyBackupAt { get; set; }
        public int BackupInterval { get; set; }
        public bool AccountsDataEnabled { get; set; }
        public bool ReportsEnabled { get; set; }
        public bool LayoutsEnabled { get; set; }
        public bool AttachmentsEnabled { get; set; }
        public bool ImagesEnabled { get; set; }
        public bool ArchivesEnabled { get; set; }
        public bool TmailDatabaseEnabled { get; set; }
        public bool HmrcSubmissionsEnabled { get; set; }
        /// <summary>
        /// The retention periods and DiskSpaceLimit are unsigned, so they can't hold negative
        /// values.
        /// </summary>
        public uint DeleteBackupsOlderThanDays { get; set; }
        public uint DeleteCheckDataOlderThanDays { get; set; }
        public string RegularBackupStartingAt { get; set; }
        public uint DiskSpaceLimit { get; set; }
        public string BackupDrive { get; set; }
        /// <summary>
        /// This stays null until the list of drives is assigned.
        /// </summary>
        public IEnumerable<string> AvailableServerDrives { get; set; }
        /// <summary>
        /// This is only a stored flag. Nothing here works it out from DiskSpaceLimit, so whatever
        /// fills the object must keep the two consistent.
        /// </summary>
        public bool IsUnderDiskSpaceLimit { get; set; }
    }
}
