/*
 * Computes a customer price from a pricing method code, an adjustment value and base cost and
 * sales prices. CalculateCustomerListPrice treats tiny exchange rates as 1 and calls
 * CalculatePrice. CalculatePrice returns the static price when one exists. Otherwise it converts
 * cost and sales with ForeignCurrency.BaseToForeign and rounds them to iDP. GetPrice then applies
 * the method through GetPriceUnrounded and rounds the result.
 */
using System;
using System.Runtime.InteropServices;

namespace Sage.Expressions.Line50
{
	[ComVisible(false),
		FunctionLibraryAttribute]
	public class Prices
	{
		#region Enumerations

		[ComVisible(false)]
		public enum PricingMethod
		{
			PL_FIXED = 0,		// Fixed price
			PL_STANDARD,		// standard sales price
			PL_DECPERCENT,		// decrease percent off standard price
			PL_DECVALUE,		// decrease value off standard price
			PL_MARKUPCOST,		// markup percent over cost price
			PL_MARKUPVALUE,		// markup value over cost price
			PL_MARKUPSALES,		// markup percent over sales price
			PL_MAX,
		}

		#endregion

		[ComVisible(false)]
		private double GetPrice(int iType, double value, double Cost, double Sales, int iDP, Rounder rounder)
		{
			// Fixed prices are rounded to iDP decimal places; every other method goes through the
			// supplied rounder.
			if (PricingMethod.PL_FIXED != (PricingMethod)iType)
			{
				return rounder.Round(GetPriceUnrounded((Prices.PricingMethod)iType, value, Cost, Sales, iDP));
			}
			return Math.Round(GetPriceUnrounded((Prices.PricingMethod)iType, value, Cost, Sales, iDP), iDP);
		}

		[ComVisible(false)]
		private double GetPriceUnrounded(PricingMethod iType, double Value, double Cost, double Sales, int DP)
		{
			switch (iType)
			{
				case PricingMethod.PL_FIXED:
				{
					return Value;
				}
				case PricingMethod.PL_STANDARD:
				{
					return Sales;
				}
				case PricingMethod.PL_DECPERCENT:
				{
					// For example, Sales 50 and Value 10 give 50 * 0.9 = 45.
					return Sales * (1 - Value / 100);
				}
				case PricingMethod.PL_DECVALUE:
				{
					double retval = Sales - Value;
					// A decrease larger than the sales price yields 0 rather than a negative
					// price.
					if (retval < 0)
					{
						retval = 0;
					}
					return retval;
				}
				case PricingMethod.PL_MARKUPCOST:
				{
					// For example, Cost 40 and Value 25 give 40 * 1.25 = 50.
					return Cost * (1 + Value / 100);
				}
				case PricingMethod.PL_MARKUPVALUE:
				{
					return Cost + Value;
				}
				case PricingMethod.PL_MARKUPSALES:
				{
					return Sales * (1 + Value / 100);
				}
			}

			// bad price method so return provided price
			return Value;
		}

		public double CalculateCustomerListPrice(int iType, double value, double ExchangeRate, double PurchasePrice, double SalesPrice, bool bHasStaticPrices, double StaticPrice, int iDP, bool ConvertCurrency, Rounder rounder)
		{
			// Rates below 0.0000005, including zero and negatives, become 1.
			if (ExchangeRate < 0.0000005)
			{
				ExchangeRate = 1;
			}

			double dfPrice = CalculatePrice(iType, value, ExchangeRate, PurchasePrice, SalesPrice, bHasStaticPrices, StaticPrice, iDP, rounder);

			// Only static prices are converted here, because the computed path already converts
			// cost and sales inside CalculatePrice.
			if (ConvertCurrency && bHasStaticPrices)
			{
				return System.Math.Round(ForeignCurrency.BaseToForeign(ExchangeRate, dfPrice), iDP);
			}

			return dfPrice;
		}

		public double CalculatePrice(int iType, double dfValue, double dfExchangeRate, double dfPurchasePrice, double dfSalesPrice, bool bHasStaticPrices, double StaticPrice, int iDP, Rounder rounder)
		{
			// Defend from 0 exchange rate
			if (dfExchangeRate < 0.0000005)
			{
				dfExchangeRate = 1;
			}
			if (!bHasStaticPrices)
			{
				// Cost and sales are each converted and rounded to iDP before the method is
				// applied.
				return GetPrice(iType, dfValue, System.Math.Round(ForeignCurrency.BaseToForeign(dfExchangeRate, dfPurchasePrice), iDP), System.Math.Round(ForeignCurrency.BaseToForeign(dfExchangeRate, dfSalesPrice), iDP), iDP, rounder);
			}
			// The static price is returned without conversion or rounding.
			return StaticPrice;
		}
	}
}
