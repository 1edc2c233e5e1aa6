/*
 * Register cleans up the shared expression library registry and then adds this assembly once. It
 * marks for removal every entry whose Type is null, and every other assembly whose file name is
 * Sage.Expressions.Line50.dll. An entry already pointing at this assembly suppresses
 * re-registration. It returns true on every path.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;

namespace Sage.Expressions.Line50
{
	[ComVisible(true),
		GuidAttribute("43C73ACA-0F71-4705-9626-50E89467C335")]
	public class Registration: IExpressionRegistration
	{
		[ComVisible(true)]
		public bool Register()
		{
			ExpressionLibraryRegistry registry = Sage.Expressions.ExpressionLibraryRegistry.Current;
			ICollection<RegisteredExpressionLibrary> expressionLibraries = registry.Registered;
			bool registerMe = true;
			// Files are collected here and unregistered after the loop, so the registry is not
			// changed while it is being enumerated.
			List<String> removelist = new List<String>();

			// Iterate to find anything to remove
			foreach (RegisteredExpressionLibrary lib in expressionLibraries)
			{
				// Unloaded library
				if (null == lib.Type)
				{
					removelist.Add(lib.Filename);
				}
				else
				{
					// remove any older version of ourselves, unless it seems to be us
					if (0 == Path.GetFileName(lib.Filename).CompareTo("Sage.Expressions.Line50.dll") && lib.Type.Assembly != typeof(Sage.Expressions.Line50.Registration).Assembly)
					{
						// String.CompareTo is a case-sensitive culture comparison, so a copy named
						// with different casing is not removed by this test.
						removelist.Add(lib.Filename);
					}
					else if (lib.Type.Assembly == typeof(Sage.Expressions.Line50.Registration).Assembly)
					{
						// We've already registered
						registerMe = false;
					}
				}
			}

			// Remove extraneous libraries
			foreach (String file in removelist)
			{
				registry.Unregister(file);
			}

			if (registerMe)
			{
				registry.Register(typeof(Sage.Expressions.Line50.Registration).Assembly.Location);
			}

			return true;
		}
	}
}
