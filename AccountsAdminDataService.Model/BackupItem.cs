/*
 * Holds one backup record: its status, time, company, file path, size and data version. Every
 * setter goes through the inherited Set helper, passing a lambda that names the property together
 * with that property's own backing field. Any new property should follow the same pattern and keep
 * the lambda and the field matched.
 */
using System;

namespace AccountsAdminDataService.Model
{
    public class BackupItem : ModelItemBase
    {
        private StatusInfo _statusInfo;
        private DateTime _time;
        private string _companyName;
        private string _backupPath;
        /// <summary>
        /// Kept as long rather than int, so sizes above int's limit of about 2.1 billion still fit.
        /// </summary>
        private long _fileSize;
        private string _dataVersion;

        public StatusInfo Status
        {
            get
            {
                return _statusInfo;
            }
            set
            {
                // Set gets the property through this lambda, so it must name the same property
                // whose field is passed by ref.
                this.Set(() => this.Status, ref _statusInfo, value);
            }
        }

        public DateTime Time
        {
            get
            {
                return _time;
            }
            set
            {
                this.Set(() => this.Time, ref _time, value);
            }
        }

        public string CompanyName
        {
            get
            {
                return _companyName;
            }
            set
            {
                this.Set(() => this.CompanyName, ref _companyName, value);
            }
        }

        public string BackupPath
        {
            get
            {
                return _backupPath;
            }
            set
            {
                this.Set(() => this.BackupPath, ref _backupPath, value);
            }
        }

        public long FileSize
        {
            get
            {
                return _fileSize;
            }
            set
            {
                this.Set(() => this.FileSize, ref _fileSize, value);
            }
        }

        public string DataVersion
        {
            get
            {
                return _dataVersion;
            }
            set
            {
                this.Set(() => this.DataVersion, ref _dataVersion, value);
            }
        }
    }
}
