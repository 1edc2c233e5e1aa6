/*
 * Converts amounts between base and foreign currency by multiplying or dividing by the rate.
 */
using System.Runtime.InteropServices;

namespace Sage.Expressions.Line50
{
	[ComVisible(false),
		FunctionLibraryAttribute]
	public class ForeignCurrency
	{
		public static double BaseToForeign(double Rate, double BaseValue)
		{
			// Defend against 0 rate
			if (Rate < 0.0000005)
			{
				// Negative rates fall in this branch as well, so the value passes through
				// unconverted.
				return BaseValue;
			}
			return BaseValue * Rate;
		}

		public static double ForeignToBase(double Rate, double ForeignValue)
		{
			// Defend against 0 rate
			if (Rate < 0.0000005)
			{
				return ForeignValue;
			}
			// A rate of 1.25 turns 100 foreign into 80 base.
			return ForeignValue / Rate;
		}

	}
}
