// Stand-in for the report designer's expression engine (the host program, not here):
// the registry of function library files that the engine loads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Sage.Expressions
{
    public class RegisteredExpressionLibrary
    {
        public RegisteredExpressionLibrary(string filename, Type type)
        {
            Filename = filename;
            Type = type;
        }

        public string Filename { get; }

        /// <summary>
        /// A function library type of the file, null where the file did not load.
        /// </summary>
        public Type Type { get; }
    }

    public class ExpressionLibraryRegistry
    {
        private readonly List<RegisteredExpressionLibrary> _registered = new List<RegisteredExpressionLibrary>();

        public static ExpressionLibraryRegistry Current { get; } = new ExpressionLibraryRegistry();

        public ICollection<RegisteredExpressionLibrary> Registered
        {
            get { return _registered.ToList(); }
        }

        public void Register(string file)
        {
            Type type = null;
            try
            {
                type = Assembly.LoadFrom(file).GetTypes().FirstOrDefault(t => t.IsDefined(typeof(FunctionLibraryAttribute), false));
            }
            catch (Exception)
            {
            }
            _registered.Add(new RegisteredExpressionLibrary(file, type));
        }

        public void Unregister(string file)
        {
            _registered.RemoveAll(l => l.Filename == file);
        }
    }
}
