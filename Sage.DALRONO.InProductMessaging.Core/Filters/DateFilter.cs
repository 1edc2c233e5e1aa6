/*
 * Compares a date parameter, or today's date in the subclass, with a filter date, using either a
 * word operator or a symbolic one. Match(parameters) looks up the parameter by AttributeName and
 * passes the string to the protected Match(string). CurrentDateFilter reuses that overload by
 * passing the current date instead. Comparisons use only the date part, and a filter value that
 * cannot be parsed matches. ToString renders the condition for display.
 */
using Sage.DALRONO.InProductMessaging.Core.Interfaces;
using System;
using System.Xml.Serialization;

namespace Sage.DALRONO.InProductMessaging.Core.Filters
{
    public class DateFilter : ParameterFilter
    {
        /// <summary>
        /// Defaults to "to". A value that Match does not recognise falls through to the equality
        /// branch.
        /// </summary>
        public string Operator { get; set; }

        /// <summary>
        /// Need ElementTree for WebClient list population
        /// </summary>
        [XmlIgnore]
        public string[] OperatorList { get; set; }

        public DateFilter() : base()
        {
            Operator = "to";

            // Lists the words offered for selection. Match also accepts symbolic forms such as
            // ">=" and the word "Is Empty", which are not in this list.
            OperatorList = new string[] {
                "ever",
                "before",
                "to",
                "is",
                "is not",
                "from",
                "after",
                "never",
            };
 
        }

        public override bool Match(IInProductMessagingInterop parameters)
        {
            return Match(parameters.GetParameter(AttributeName));
        }

        protected bool Match(string val)
        {
            DateTime dt = DateTime.MinValue;
            // never, Is Empty and ever ignore Value and test only whether the parameter holds a
            // parsable date. A parsable date makes ever true and the other two false; empty or
            // unparsable text gives the reverse.
            if (Operator == "never" || Operator == "Is Empty" || Operator == "ever")
            {
                if (!string.IsNullOrEmpty(val) && DateTime.TryParse(val, out dt))
                {
                    return Operator == "ever";
                }
                return Operator != "ever";
            }
            if (string.IsNullOrEmpty(Value) && string.IsNullOrEmpty(val))
            {
                Logging.Log("Matched Date (Both empty) {0}", AttributeName);
                return true;
            }

            DateTime filterDate = DateTime.MinValue;
            // For every operator outside the never/ever group, an unparsable filter date returns
            // true.
            if (!DateTime.TryParse(Value, out filterDate))
            {
                Logging.Log("Matched Date (Invalid Filter) {0}", AttributeName);
                return true;
            }

            // A missing or unparsable parameter becomes DateTime.MinValue, which is never later
            // than the filter date. So to always matches it and after never does.
            if (!DateTime.TryParse(val, out dt))
            {
                dt = DateTime.MinValue;
            }

            // Time of day is dropped, so 10:30 and 18:00 on the same day compare as equal.
            filterDate = filterDate.Date;
            dt = dt.Date;

            // Each word operator shares a branch with its symbolic form. Anything else, including
            // "is", falls to the default equality test.
            switch (Operator)
            {
                case ("after"):
                case (">"):
                    {
                        if (dt.Date > filterDate.Date)
                        {
                            Logging.Log("Matched Date {0}", AttributeName);
                            return true;
                        }
                        Logging.Log("No Match Date {0}", AttributeName);
                        return false;
                    }
                case (">="):
                // from and to include the filter day itself; after and before exclude it.
                case ("from"):
                    {
                        if (dt.Date >= filterDate.Date)
                        {
                            Logging.Log("Matched Date {0}", AttributeName);
                            return true;
                        }
                        Logging.Log("No Match Date {0}", AttributeName);
                        return false;
                    }
                case ("before"):
                case ("<"):
                    {
                        if (dt.Date < filterDate.Date)
                        {
                            Logging.Log("Matched Date {0}", AttributeName);
                            return true;
                        }
                        Logging.Log("No Match Date {0}", AttributeName);
                        return false;
                    }
                case ("<="):
                case ("to"):
                    {
                        if (dt.Date <= filterDate.Date)
                        {
                            Logging.Log("Matched Date {0}", AttributeName);
                            return true;
                        }
                        Logging.Log("No Match Date {0}", AttributeName);
                        return false;
                    }
                case ("<>"):
                case ("is not"):
                    {
                        if (filterDate.Date != dt.Date)
                        {
                            Logging.Log("Matched Date {0}", AttributeName);
                            return true;
                        }
                        Logging.Log("No Match Date {0}", AttributeName);
                        return false;
                    }
                default:
                    {
                        if (filterDate.Date == dt.Date)
                        {
                            Logging.Log("Matched Date {0}", AttributeName);
                            return true;
                        }
                        Logging.Log("No Match Date {0}", AttributeName);
                        return false;
                    }
            }
        }

        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// inQuotes wraps the attribute name and the value in quotes but leaves the operator bare.
        /// </summary>
        public override string ToString(bool inQuotes)
        {
            if (inQuotes)
            {
                return string.Format("\"{0}\" {1} \"{2}\"",
                    AttributeName,
                    Operator,
                    Value);
            }
            return string.Format("{0} {1} {2}",
                    AttributeName,
                    Operator,
                    Value);
        }
    }

    /// <summary>
    /// Compares today's date with the filter date instead of a parameter, and offers only from and
    /// to.
    /// </summary>
    public class CurrentDateFilter : DateFilter
    {
        public CurrentDateFilter()
            : base()
        {
            Operator = "from";
            OperatorList = new string[] {
                "from",
                "to",
            };
        }

        public override bool Match(IInProductMessagingInterop parameters)
        {
            // Today's date is turned into text in the current culture and parsed back by Match, so
            // the comparison follows the same path as DateFilter.
            return Match(DateTime.Now.Date.ToString());
        }
    }
}
