// Stand-in for the report designer's expression engine (the host program, not here):
// the attributes with which a function library marks its classes and methods.
using System;

namespace Sage.Expressions
{
    /// <summary>
    /// How the engine keeps an instance of a function library.
    /// </summary>
    public enum FunctionLibraryOptions
    {
        None = 0,
        Thread = 1,
    }

    /// <summary>
    /// Marks a class whose public methods the engine offers as expression functions.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class FunctionLibraryAttribute : Attribute
    {
        public FunctionLibraryAttribute()
            : this(FunctionLibraryOptions.None)
        {
        }

        public FunctionLibraryAttribute(FunctionLibraryOptions options)
        {
            Options = options;
        }

        public FunctionLibraryOptions Options { get; }
    }

    /// <summary>
    /// Names a field that the engine must read before it calls the function.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class RequiredFieldAttribute : Attribute
    {
        public RequiredFieldAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// The decimal places of a numeric function's result.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class NumericalSchemaDetailsAttribute : Attribute
    {
        public NumericalSchemaDetailsAttribute(int decimalPlaces)
        {
            DecimalPlaces = decimalPlaces;
        }

        public int DecimalPlaces { get; }
    }

    /// <summary>
    /// A function library whose state the engine saves and restores between passes.
    /// </summary>
    public interface IRequiresExpressionState
    {
        object State { get; set; }
    }
}
