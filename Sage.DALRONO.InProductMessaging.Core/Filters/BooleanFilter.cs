/*
 * Matches a named parameter against a true/false filter value, logs the outcome, and renders the
 * condition as text.
 */
using System;
using Sage.DALRONO.InProductMessaging.Core.Objects;
using Sage.DALRONO.InProductMessaging.Core.Interfaces;

namespace Sage.DALRONO.InProductMessaging.Core.Filters
{
    public class BooleanFilter : ParameterFilter
    {         
        public override bool Match(IInProductMessagingInterop parameters)
        {
            string val = parameters.GetParameter(AttributeName);

            bool target = false;
 
            bool val2 = false;

            // A filter value that does not parse as a boolean matches every parameter value.
            if (!bool.TryParse(Value, out target))
            {
                return true;
            }

            // A missing or unparsable parameter counts as false, so a filter value of "False"
            // matches it.
            if (!bool.TryParse(val, out val2))
                val2 = false;

            if (target == val2)
            {
                Logging.Log("Matched Boolean {0}", AttributeName);
                return true;
            }
            Logging.Log("No Match Boolean {0}", AttributeName);
            return false;
        }

        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// With inQuotes only the attribute name is quoted: an attribute X with value True gives
        /// "X" is True.
        /// </summary>
        public override string ToString(bool inQuotes)
        {
            if (inQuotes)
            {
                return string.Format("\"{0}\" is {1}",
                    AttributeName,
                    Value);
            }
            return string.Format("{0} is {1}",
                    AttributeName,
                    Value);
        }
    }
}
