/*
 * Compares a named parameter, read as a decimal, with the filter Value using the comparison named
 * in Operator, and logs each outcome. A filter value that does not parse matches everything.
 * ToString renders the condition as text.
 */
using System;
using Sage.DALRONO.InProductMessaging.Core.Interfaces;

namespace Sage.DALRONO.InProductMessaging.Core.Filters
{
    public class NumericFilter : ParameterFilter
    {
        /// <summary>
        /// Recognised values are &gt;, &gt;=, &lt;, &lt;= and !=. Any other value, including null
        /// or "=", falls to the equality test.
        /// </summary>
        public string Operator { get; set; }

        public override bool Match(IInProductMessagingInterop parameters)
        {
            string val = parameters.GetParameter(AttributeName);
            
            Decimal target = 0;
            Decimal val2 = 0;

            // An unparsable filter value returns true whatever the operator.
            if (!Decimal.TryParse(Value, out target))
            {
                Logging.Log("Matched Numeric (Invalid Filter) {0}", AttributeName);
                return true;
            }

            // A missing or unparsable parameter becomes Decimal.MinValue. For any target above
            // that, < and <= and != match, while >, >= and equality do not.
            if (!Decimal.TryParse(val, out val2))
                val2 = Decimal.MinValue;

            // Example: Operator ">=", Value "10" and parameter "12" give 12 >= 10, a match.
            // Parameter "abc" gives Decimal.MinValue >= 10, no match.
            switch (Operator)
            {
                case ">":
                    if (val2 > target)
                    {
                        Logging.Log("Matched Numeric {0}", AttributeName);
                        return true;
                    }
                    Logging.Log("No match for Numeric {0}", AttributeName);
                    return false;

                case ">=":
                    if (val2 >= target)
                    {
                        Logging.Log("Matched Numeric {0}", AttributeName);
                        return true;
                    }
                    Logging.Log("No match for Numeric {0}", AttributeName);
                    return false;

                case "<":
                    if (val2 < target)
                    {
                        Logging.Log("Matched Numeric {0}", AttributeName);
                        return true;
                    }
                    Logging.Log("No match for Numeric {0}", AttributeName);
                    return false;

                case "<=":
                    if (val2 <= target)
                    {
                        Logging.Log("Matched Numeric {0}", AttributeName);
                        return true;
                    }
                    Logging.Log("No match for Numeric {0}", AttributeName);
                    return false;

                case "!=":
                    if (target != val2)
                    {
                        Logging.Log("Matched Numeric {0}", AttributeName);
                        return true;
                    }
                    Logging.Log("No match for Numeric {0}", AttributeName);
                    return false;

                default:
                    if (target == val2)
                    {
                        Logging.Log("Matched Numeric {0}", AttributeName);
                        return true;
                    }
                    Logging.Log("No match for Numeric {0}", AttributeName);
                    return false;
            }
        }

        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// inQuotes quotes the attribute name and the value but not the operator.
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
}
