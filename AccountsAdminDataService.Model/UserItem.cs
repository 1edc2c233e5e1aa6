/*
 * Describes a logged-in user session with plain backing fields. TimeOnline sends the time elapsed
 * since LoginTime to GetReadableTimespan, which picks a format by size and renders each unit
 * through the nested HMSFormatter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AccountsAdminDataService.Model
{
    public class UserItem : ModelItemBase
    {
        private string _userName;
        private string _companyName;
        private string _client;
        private string _dataVersion;
        private DateTime _loginTime;

        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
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

        public string Client
        {
            get
            {
                return _client;
            }
            set
            {
                _client = value;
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

        public DateTime LoginTime
        {
            get
            {
                return _loginTime;
            }
            set
            {
                _loginTime = value;
            }
        }

        public string TimeOnline
        {
            get
            {
                // This is recomputed from local DateTime.Now on every read, so the result changes
                // between reads.
                TimeSpan span = DateTime.Now.Subtract(LoginTime);
                return GetReadableTimespan(span);
            }
        }

        /// <summary>
        /// The keys are upper bounds in total seconds. BinarySearch returns a match's index, or the
        /// complement of the next larger key's index, so near always points at the first key above
        /// the span. For example, 90 seconds gives find -2 and near 1, so the format "{2:M}, {3:S}"
        /// yields "1 Minute, 30 Seconds". Only the two largest relevant units are shown.
        /// </summary>
        public string GetReadableTimespan(TimeSpan ts)
        {
            // formats and its cutoffs based on totalseconds
            var cutoff = new SortedList<long, string> {
            {60, "{3:S}"},
            {3600, "{2:M}, {3:S}"},
            {86400, "{1:H}, {2:M}"},
            {Int64.MaxValue , "{0:D}, {1:H}"}
            };

            // find nearest best match
            var find = cutoff.Keys.ToList().BinarySearch((long)ts.TotalSeconds);
            // negative values indicate a nearest match
            var near = find < 0 ? Math.Abs(find) - 1 : find + 1;
            // use custom formatter to get the string
            return String.Format(new HMSFormatter(), cutoff[cutoff.Keys[near]], // gets the right format based on the match
            ts.Days, ts.Hours, ts.Minutes, ts.Seconds); // puts all values in the string
        }


        // Formatter class
        public class HMSFormatter : ICustomFormatter, IFormatProvider
        {
            /// <summary>
            /// These are set only through the private constructor; the public instance leaves them
            /// null.
            /// </summary>
            private string _plural;
            private string _singular;

            public HMSFormatter()
            {

            }

            private HMSFormatter(string plural, string singular)
            {
                _plural = plural;
                _singular = singular;
            }

            /// <summary>
            /// Returning itself here makes String.Format route every placeholder through Format.
            /// </summary>
            public object GetFormat(Type formatType)
            {
                if (formatType == typeof(ICustomFormatter)) return this;
                return null;
            }

            /// <summary>
            /// This works in two stages: S, M, H or D reformats the value with a new instance
            /// holding that unit's texts, whose plain "{0}" arrives without a format and reaches
            /// the default case.
            /// </summary>
            public string Format(string format, object arg, IFormatProvider formatProvider)
            {
                if (arg == null) return String.Format(format, arg);
                switch (format)
                {
                    case "S":
                        return String.Format(new HMSFormatter("{0} Seconds", "{0} Second"), "{0}", arg);
                    case "M":
                        return String.Format(new HMSFormatter("{0} Minutes", "{0} Minute"), "{0}", arg);
                    case "H":
                        return String.Format(new HMSFormatter("{0} Hours", "{0} Hour"), "{0}", arg);
                    case "D":
                        return String.Format(new HMSFormatter("{0} Days", "{0} Day"), "{0}", arg);
                    default:
                        // Only values above 1 take the plural text; the cast relies on int
                        // arguments, such as the TimeSpan parts.
                        return String.Format((int)arg > 1 ? _plural : _singular, arg);
                }
            }
        }
    }
}
