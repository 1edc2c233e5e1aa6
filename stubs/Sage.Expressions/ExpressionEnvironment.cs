// Stand-in for the report designer's expression engine (the host program, not here):
// the environment that hands a function the current record's fields.
using System.Collections.Generic;

namespace Sage.Expressions
{
    public class ExpressionField
    {
        public ExpressionField(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public interface IExpressionEnvironment
    {
        IDictionary<string, ExpressionField> Fields { get; }
    }

    /// <summary>
    /// A plain environment over the field values that the host fills.
    /// </summary>
    public class ExpressionEnvironment : IExpressionEnvironment
    {
        public ExpressionEnvironment(IDictionary<string, object> values)
        {
            Fields = new Dictionary<string, ExpressionField>();
            foreach (KeyValuePair<string, object> value in values)
            {
                Fields[value.Key] = new ExpressionField(value.Value);
            }
        }

        public IDictionary<string, ExpressionField> Fields { get; }
    }
}
