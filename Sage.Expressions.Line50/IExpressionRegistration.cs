/*
 * Defines a COM-visible interface with one boolean-returning registration method.
 */
using System;
using System.Runtime.InteropServices;

namespace Sage.Expressions.Line50
{
    /// <summary>
    /// The fixed Guid gives COM clients a stable interface identity.
    /// </summary>
    [ComVisible(true)]
    [Guid("5BAB6A12-7939-337F-AD5A-310E3BAA3ADA")]
    public interface IExpressionRegistration
    {
        bool Register();
    }
}
