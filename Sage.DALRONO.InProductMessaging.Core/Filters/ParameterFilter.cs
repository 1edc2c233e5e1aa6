/*
 * Tests one named parameter from the interop source against a fixed Value, using one of four
 * comparisons, all case-insensitive. Every outcome is logged under the attribute name. ToString
 * renders the test as a readable phrase, with optional quotes around the name and value.
 */
using Sage.DALRONO.InProductMessaging.Core.Interfaces;
using System.Xml.Serialization;

namespace Sage.DALRONO.InProductMessaging.Core.Filters
{
    public class ParameterFilter : Filter
    {
        public enum COMPARISONS
        {
            EXACTMATCH,
            CONTAINS,
            DOESNOTCONTAIN,
            ISNOT
        }

        public string AttributeName { get; set; }
        public COMPARISONS Comparison { get; set; }
        public string Value { get; set; }


        public override bool Match(IInProductMessagingInterop parameters)
        {
            // Both sides are lowered, so Contains also ignores case; the Compare calls below pass
            // ignoreCase true as well.
            string val = parameters.GetParameter(AttributeName).ToLower();

            string target = Value.ToLower();
            switch (Comparison)
            {
                case COMPARISONS.DOESNOTCONTAIN:
                    // Contains is true for an empty target, so an empty Value makes DOESNOTCONTAIN
                    // always fail and CONTAINS always succeed.
                    if (!val.Contains(target))
                    {
                        Logging.Log("Matched Parameter {0}",AttributeName);
                        return true;
                    }
                    Logging.Log("No Match for Parameter {0}", AttributeName);
                    return false;

                case COMPARISONS.EXACTMATCH:
                    if (string.Compare(val, target, true) == 0)
                    {
                        Logging.Log("Matched Parameter {0}", AttributeName);
                        return true;
                    }
                    Logging.Log("No Match for Parameter {0}", AttributeName);
                    return false;

                case COMPARISONS.ISNOT:
                    // ISNOT is the exact inverse of EXACTMATCH: "UK" against "uk" gives false here
                    // and true there.
                    if (string.Compare(val, target, true) != 0)
                    {
                        Logging.Log("Matched Parameter {0}", AttributeName);
                        return true;
                    }
                    Logging.Log("No Match for Parameter {0}", AttributeName);
                    return false;

                // Besides CONTAINS, any enum value not listed above is also handled as a contains
                // test.
                default: // CONTAINS
                    if (val.Contains(target))
                    {
                        Logging.Log("Matched Parameter {0}", AttributeName);
                        return true;
                    }
                    Logging.Log("No Match for Parameter {0}", AttributeName);
                    return false;
            }
        }

        public override string ToString()
        {
            // The parameterless form never quotes.
            return ToString(false);
        }

        public override string ToString(bool inQuotes)
        {
            // The phrase mirrors the comparison chosen in Match, with the same fallback to
            // "contains".
            string comp = string.Empty;
            switch(Comparison)
            {
                case COMPARISONS.DOESNOTCONTAIN:
                    comp = "does not contain";
                    break;
                case COMPARISONS.EXACTMATCH:
                    comp = "is exactly";
                    break;
                case COMPARISONS.ISNOT:
                    comp = "is not";
                    break;
                default:
                    comp = "contains";
                    break;
            }

            if (inQuotes)
            {
                // Format index 2 puts the phrase between name and value, so Country, UK and
                // EXACTMATCH give "Country" is exactly "UK", with the quotes included.
                return string.Format("\"{0}\" {2} \"{1}\"",
                    AttributeName,
                    Value,
                    comp);
            }

            return string.Format("{0} {2} {1}",
                    AttributeName,
                    Value,
                    comp);
        }
    }
}
