/*
 * Rounds a value to a multiple in a chosen direction and then adds a fixed adjustment.
 * CreateRounder sets the direction, multiple and adjustment. Round divides by the multiple, rounds
 * the quotient as a decimal, and multiplies back.
 */
using System;
using System.Runtime.InteropServices;

namespace Sage.Expressions.Line50
{
	[ComVisible(false),
		FunctionLibraryAttribute]
	public class Rounder
	{
		#region Enumerations

		[ComVisible(false)]
		public enum eDirection
		{
			Up = 0,	// ROUND_UP
			Nearest = 1,	// ROUND_NEAR
			Down = 2,	// ROUND_DOWN
		}

		[ComVisible(false)]
		public enum eMethod
		{
			DecimalPlaces = 0,	// RM_ADJUST
			MultipleOf = 1,	// RM_MULTIPLE
		}

		#endregion

		#region Data members

		private eDirection _direction;
		private double _multipleOf;
		private double _adjustment;

		#endregion

		public static Rounder CreateRounder(int method, int direction, double multipleOf, double adjustment)
		{
			Rounder result = new Rounder();

			// The int is cast unchecked. Any value other than 0 or 1 reaches the default Down
			// branch in Round.
			result._direction = (eDirection)direction;
			result._multipleOf = multipleOf;
			result._adjustment = adjustment;

			return result;
		}

		public double Round(double dfValue)
		{
			// Zero or negative multiples return the input unchanged, without the adjustment.
			if (_multipleOf <= 5e-323)
			{
				return dfValue;
			}

			// Convert.ToDecimal throws OverflowException if the quotient is outside decimal range.
			decimal number = System.Convert.ToDecimal(dfValue / _multipleOf);
			switch(_direction)
			{
				case eDirection.Up:
					// With a multiple of 0.05, the value 1.21 gives 24.2, ceiling 25, result 1.25.
					return _adjustment + (_multipleOf * System.Convert.ToDouble(System.Math.Ceiling(number)));
				case eDirection.Nearest:
					// With a multiple of 0.05, the value 1.23 gives 24.6, and floor(25.1) is 25,
					// giving 1.25. Halves round upward: -2.5 becomes -2.
					return _adjustment + (_multipleOf * System.Convert.ToDouble(System.Math.Floor(number + System.Convert.ToDecimal(0.5))));
				default:	// Down
					return _adjustment + (_multipleOf * System.Convert.ToDouble(System.Math.Floor(number)));
			}
		}
	}
}
