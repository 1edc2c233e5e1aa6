/*
 * Negates a single filter, taken from the first child when one exists and otherwise from the
 * private _target field. Any further children are ignored by both Match and FilterString.
 */
using System.Linq;
using System.Text;
using Sage.DALRONO.InProductMessaging.Core.Objects;
using Sage.DALRONO.InProductMessaging.Core.Filters;
using Sage.DALRONO.InProductMessaging.Core.Interfaces;

namespace Sage.DALRONO.InProductMessaging.Core.Filters
{
    public class NotFilter : GroupFilter
    {
        private Filter _target;

        public override bool Match(IInProductMessagingInterop parameters)
        {
            if (Children.Count > 0)
            {
                return !Children[0].Match(parameters);
            }
            // With no children and no target, the inner test is false, so Match returns true.
            return !(_target != null && _target.Match(parameters));
        }

        public override string GroupOperator
        {
            get { return "NOT"; }
        }

        public override void FilterString(StringBuilder sb, bool inQuotes = false)
        {
            sb.Append("NOT (");
            // A group target adds its own parentheses, so NOT over (A OR B) renders as "NOT ((A OR
            // B ))".
            Filter target = Children.Count > 0 ? Children[0] : _target;

            if (target is GroupFilter)
            {
                (target as GroupFilter).FilterString(sb, inQuotes);
            }
            else if (target is ParameterFilter)
            {
                sb.Append((target as ParameterFilter).ToString(inQuotes));
            }

            sb.Append(")");
        }
    }
}
