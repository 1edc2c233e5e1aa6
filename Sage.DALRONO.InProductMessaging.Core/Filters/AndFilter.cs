/*
 * Treats a group of child filters as a logical AND, and supplies "AND" as the group's operator
 * name for its text form.
 */
using Sage.DALRONO.InProductMessaging.Core.Objects;
using Sage.DALRONO.InProductMessaging.Core.Filters;
using Sage.DALRONO.InProductMessaging.Core.Interfaces;

namespace Sage.DALRONO.InProductMessaging.Core.Filters
{
    public class AndFilter : GroupFilter
    {
        public override bool Match(IInProductMessagingInterop parameters)
        {
            foreach (var c in Children)
            {
                // Stops at the first failing child, so later children are not evaluated; a group
                // with no children matches.
                if (c.Match(parameters) == false)
                    return false;
            }
            return true;
        }

        public override string GroupOperator
        {
            get { return "AND"; }
        }
    }
}
