/*
 * Builds a tree of filters that is checked against an interop parameter source. Group filters hold
 * child filters, and leaf ParameterFilters test one named value. Match walks the tree recursively,
 * and OrFilter succeeds on the first child that matches. FilterString writes the tree into a
 * shared StringBuilder as a parenthesised expression, recursing into nested groups and joining
 * siblings with the group's operator word.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sage.DALRONO.InProductMessaging.Core.Objects;
using Sage.DALRONO.InProductMessaging.Core.Filters;
using Sage.DALRONO.InProductMessaging.Core.Interfaces;

namespace Sage.DALRONO.InProductMessaging.Core.Filters
{
    public abstract class Filter  {

        public abstract bool Match(IInProductMessagingInterop parameters);
        public abstract override string ToString();

        public abstract string ToString(bool inQuotes);
    }

    public abstract class GroupFilter : Filter
    {
        public GroupFilter()
        {
            Children = new List<Filter>();
        }
        public List<Filter> Children { get; set; }
        public abstract string GroupOperator { get; }

        public virtual void FilterString(StringBuilder sb, bool inQuotes = false)
        {
            sb.Append("(");
            foreach (var filter in Children)
            {
                // A child that is neither a group nor a ParameterFilter writes no text, but it
                // still gets an operator appended after it.
                if (filter is GroupFilter)
                {
                    (filter as GroupFilter).FilterString(sb, inQuotes);
                }
                else if(filter is ParameterFilter)
                {
                    sb.Append((filter as ParameterFilter).ToString(inQuotes));
                }
                sb.AppendFormat(" {0} ", GroupOperator);
            }
            if (Children.Count > 0)
            {
                // Strips the trailing operator and its two spaces. For children A and B, "(A OR B
                // OR " loses four characters to give "(A OR B", and the closing " )" is then
                // added; with no children the output is "( )".
                sb.Remove(sb.Length - (GroupOperator.Length + 2), GroupOperator.Length + 2);
            }
            sb.Append(" )");
        }

        public override string ToString()
        {
            // Returns only the operator word, not the full expression; use FilterString for that.
            return GroupOperator;
        }

        public override string ToString(bool inQuotes)
        {
            return ToString();
        }
    }

    public class OrFilter : GroupFilter
    {
        public override bool Match(IInProductMessagingInterop parameters)
        {

            // Stops at the first match; an empty Children list yields false.
            foreach (var c in Children)
            {
                if (c.Match(parameters))
                    return true;
            }
            return false;
        }

        public override string GroupOperator
        {
            get { return "OR"; }
        }
    }
}
