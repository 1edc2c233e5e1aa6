/*
 * Decides whether a version reported by the host matches a version condition, and renders that
 * condition as text. Match reads the named parameter through the interop interface, parses it and
 * Value as System.Version, then compares them using the operator string and logs the outcome. A
 * parse failure inside the comparison yields false instead of propagating. ToString writes the
 * condition as name, operator and value, optionally quoting the name and value.
 */
using Sage.DALRONO.InProductMessaging.Core.Interfaces;
using System;
using System.Xml.Serialization;

namespace Sage.DALRONO.InProductMessaging.Core.Filters
{
    /// <summary>
    /// A filter that compares a version string
    /// </summary>
    public class VersionFilter : ParameterFilter
    {
        /// <summary>
        /// Match recognises "&gt;", "&gt;=", "&lt;", "&lt;=" and "&lt;&gt;"; any other text,
        /// including null, is treated as equality.
        /// </summary>
        public string Operator { get; set; }

        /// <summary>
        /// Compares the product version parameter against the filter
        /// version using the filter's operator.
        /// </summary>
        public override bool Match(IInProductMessagingInterop parameters)
        {
            bool bResult;

            // Read before the try block, so an exception thrown by GetParameter itself is not
            // turned into a non-match here.
            string parameterValue = parameters.GetParameter(AttributeName);
            try
            {
                // Version needs two to four numeric components, so "1.2" parses but "1", "abc",
                // empty or null throw and reach the catch below.
                Version filterVersion = new Version(Value);
                Version productVersion = new Version(parameterValue);
                // Comparisons are component by component and numeric, so 1.10 is greater than 1.9
                // even though it sorts lower as text.
                switch (Operator)
                {
                    case ">":
                        if (productVersion > filterVersion)
                        {
                            Logging.Log("Matched Version {0}", AttributeName);
                            bResult = true;
                        }
                        else
                        {
                            Logging.Log("No Match for Version {0}", AttributeName);
                            bResult = false;
                        }
                        break;
                    case ">=":
                        if (productVersion >= filterVersion)
                        {
                            Logging.Log("Matched Version {0}", AttributeName);
                            bResult = true;
                        }
                        else
                        {
                            Logging.Log("No Match for Version {0}", AttributeName);
                            bResult = false;
                        }
                        break;
                    case "<":
                        if (productVersion < filterVersion)
                        {
                            Logging.Log("Matched Version {0}", AttributeName);
                            bResult = true;
                        }
                        else
                        {
                            Logging.Log("No Match for Version {0}", AttributeName);
                            bResult = false;
                        }
                        break;
                    case "<=":
                        if (productVersion <= filterVersion)
                        {
                            Logging.Log("Matched Version {0}", AttributeName);
                            bResult = true;
                        }
                        else
                        {
                            Logging.Log("No Match for Version {0}", AttributeName);
                            bResult = false;
                        }
                        break;
                    // "<>" is the not-equal case.
                    case "<>":
                        if (productVersion != filterVersion)
                        {
                            Logging.Log("Matched Version {0}", AttributeName);
                            bResult = true;
                        }
                        else
                        {
                            Logging.Log("No Match for Version {0}", AttributeName);
                            bResult = false;
                        }
                        break;
                    // The fallback for unrecognised operators. A missing component compares lower,
                    // so "1.2" and "1.2.0" are not equal and do not match here.
                    default :
                        if (productVersion == filterVersion)
                        {
                            Logging.Log("Matched Version {0}", AttributeName);
                            bResult = true;
                        }
                        else
                        {
                            Logging.Log("No Match for Version {0}", AttributeName);
                            bResult = false;
                        }

                        break;
                }
            }
            catch
            {
                // Either version failing to parse gives a non-match, and this path logs nothing.
                bResult = false;
            }

            return bResult;
        }

        public override string ToString()
        {
            // Produces the unquoted form, for example: Version >= 2.1
            return ToString(false);
        }

        /// <summary>
        /// Only the name and value are quoted, for example "Version" &gt;= "2.1". A null Operator
        /// or Value formats as empty text.
        /// </summary>
        public override string ToString(bool inQuotes)
        {
            if (inQuotes)
                return string.Format("\"{0}\" {1} \"{2}\"", AttributeName, Operator, Value);
            else
                return string.Format("{0} {1} {2}", AttributeName, Operator, Value);
        }
    }
}
