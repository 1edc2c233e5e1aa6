/*
 * Holds the result of one data check for a company: when it ran, its status, its counts of errors,
 * warnings and comments, and the data version. Unlike BackupItem, its setters write the fields
 * directly and never call the inherited Set helper.
 */
using System;

namespace AccountsAdminDataService.Model
{
    public class CheckDataItem : ModelItemBase
    {
        /// <summary>
        /// StatusInfo is a class, so this stays null until a status is assigned.
        /// </summary>
        private StatusInfo _status;
        private DateTime _time;
        private string _companyName;
        /// <summary>
        /// These three counts start at zero, and nothing here stops them from being set below zero.
        /// </summary>
        private int _errors;
        private int _warnings;
        private int _comments;
        private string _dataVersion;

        public StatusInfo Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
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
                _time = value;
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
                _companyName = value;
            }
        }

        public int Errors
        {
            get
            {
                return _errors;
            }
            set
            {
                _errors = value;
            }
        }

        public int Warnings
        {
            get
            {
                return _warnings;
            }
            set
            {
                _warnings = value;
            }
        }

        public int Comments
        {
            get
            {
                return _comments;
            }
            set
            {
                _comments = value;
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
                _dataVersion = value;
            }
        }
    }
}
