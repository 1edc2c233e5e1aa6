/*
 * Keeps a running double total. Add adds to it and returns the new sum, Value reads it, and Reset
 * sets it back to zero.
 */
using System;
using System.Runtime.InteropServices;

namespace Sage.Expressions.Line50
{
    [ComVisible(false),
    FunctionLibraryAttribute]
    public class Accumulator: IRequiresExpressionState
    {
        #region Data members
        private double _val;
        #endregion

        public Accumulator()
        {
            _val = 0;
        }

        public double Add(double val)
        {
            _val += val;
            return _val;
        }

        public double Value()
        {
            return _val;
        }

        public void Reset()
        {
            _val = 0;
        }

        public object State
        {
            get
            {
                return _val;
            }

            set
            {
                _val = Convert.ToDouble(value);
            }
        }
    }
}
