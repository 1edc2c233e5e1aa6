/*
 * Turns accounting period numbers into calendar dates and reads or sums per-period ledger values
 * from fields that the expression environment supplies. Dates count forward from the company's
 * start month, with period 1 being that month and each later period one month on. The value
 * methods build field names by appending a period number to a caller-supplied prefix. The
 * aggregate also pulls in brought-forward and future columns when the range reaches 0 or 13.
 */
using System;
using System.Runtime.InteropServices;
using Sage.Expressions;

namespace Sage.Expressions.Line50
{
    [FunctionLibrary]
    [ComVisible(false)]
    public class Period
    {
        /// <summary>
        /// Returns the first day of a period in the company's stored financial year. For example,
        /// year 2023, start month 4 and period 3 give 1 June 2023. A field value that is not a
        /// valid year or month makes the DateTime constructor throw.
        /// </summary>
        [RequiredField("COMPANY.FINANCIAL_YEAR"), RequiredField("COMPANY.START_MONTH")]
        public DateTime DateFromPeriod(IExpressionEnvironment env, int Period)
        {
            DateTime start = new DateTime((Convert.ToInt32(env.Fields["COMPANY.FINANCIAL_YEAR"].Value)), Convert.ToInt32(env.Fields["COMPANY.START_MONTH"].Value), 1);
            // Unlike the four-argument overload, periods 0 and 13 are rejected here as well as
            // anything outside 0 to 13.
            if ((Period > 0) && (Period < 13)) //13 period does not exist. 0,13 are for P/Y and B/F
            {
                start = start.AddMonths(Period - 1);
                return start;
            }
            else
            {
                throw new ArgumentOutOfRangeException("Period", "Period must be between 1 and 12");
            }
        }
        /// <summary>
        /// The caller's Year replaces the stored financial year, and periods 0 and 13 are accepted
        /// as the two outer markers.
        /// </summary>
        [RequiredField("COMPANY.START_MONTH")]
        public DateTime DateFromPeriod(IExpressionEnvironment env, int Period, int Year, bool MonthEnd)
        {
            DateTime start = new DateTime(Year, Convert.ToInt32(env.Fields["COMPANY.START_MONTH"].Value), 1);
            if ((Period > 0) && (Period < 13))
            {
                start = start.AddMonths(Period - 1);
                // Adding a month and stepping back a day lands on the true last day, including
                // leap years. For example, start month 4, year 2023 and period 11 give 1 Feb 2024,
                // then 1 Mar 2024, then 29 Feb 2024.
                if (MonthEnd == true)
                {
                    start = start.AddMonths(1);
                    start = start.AddDays(-1);
                }
                return start;
            }
            else if (Period == 0)
            {
                // Period 0 ignores Year and MonthEnd and always gives this fixed early date.
                return new DateTime(1980, 1, 1);
            }
            else if (Period == 13)
            {
                // Period 13 likewise ignores Year and MonthEnd and always gives this fixed late
                // date.
                return new DateTime(2099, 12, 31);
            }
            else
            {
                throw new ArgumentOutOfRangeException("Period", "Period must be between 0 and 13");
            }
        }
        [RequiredField("COMPANY.START_MONTH")]
        public DateTime DateFromPeriod(IExpressionEnvironment env, int Period, int Year)
        {
            // Passing false for MonthEnd returns the period's first day, while 0 and 13 still map
            // to the fixed dates.
            return (DateFromPeriod(env, Period, Year, false));
        }

        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH1"), RequiredField("NOMINAL_LEDGER.BALANCE_MTH2")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH3"), RequiredField("NOMINAL_LEDGER.BALANCE_MTH4")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH5"), RequiredField("NOMINAL_LEDGER.BALANCE_MTH6")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH7"), RequiredField("NOMINAL_LEDGER.BALANCE_MTH8")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH9"), RequiredField("NOMINAL_LEDGER.BALANCE_MTH10")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH11"), RequiredField("NOMINAL_LEDGER.BALANCE_MTH12")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_BF"), RequiredField("NOMINAL_LEDGER.BALANCE_FUTURE")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH1"), RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH2")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH3"), RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH4")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH5"), RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH6")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH7"), RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH8")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH9"), RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH10")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH11"), RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH12")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH1"), RequiredField("NOMINAL_LEDGER.BUDGET_MTH2")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH3"), RequiredField("NOMINAL_LEDGER.BUDGET_MTH4")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH5"), RequiredField("NOMINAL_LEDGER.BUDGET_MTH6")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH7"), RequiredField("NOMINAL_LEDGER.BUDGET_MTH8")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH9"), RequiredField("NOMINAL_LEDGER.BUDGET_MTH10")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH11"), RequiredField("NOMINAL_LEDGER.BUDGET_MTH12")]
        [NumericalSchemaDetails(2)]
        public double PeriodAggregate(IExpressionEnvironment env, string Prefix, int From, int To)
        {
            // Sums the values for periods From through To inclusive, where 0 stands for the
            // brought-forward column and 13 for the future column.
            double total = 0.00;
            if (From == 0)
            {
                string BF = "";
                // For prior-year and budget prefixes no brought-forward value is added, but From
                // is still advanced below.
                if (!Prefix.Contains("PRIOR_YR_MTH") && !Prefix.Contains("BUDGET_MTH"))
                //BF not applicable for P/Y or Budget Period
                {
                    // For example, "NOMINAL_LEDGER.BALANCE_MTH" becomes
                    // "NOMINAL_LEDGER.BALANCE_BF". Replace rewrites every "_MTH" in the prefix,
                    // not only the last one.
                    if (Prefix.EndsWith("_MTH"))
                    {
                        BF = Prefix;
                        BF = BF.Replace("_MTH", "_BF");
                    }
                    else
                    {
                        BF = Prefix + "_BF";
                    }
                    total += Convert.ToDouble(env.Fields[BF].Value);
                }
                // Moving From to 1 keeps the loop from reading a field named prefix plus "0".
                From++;
            }
            if (To == 13)
            {
                string Future = "";
                if (!Prefix.Contains("PRIOR_YR_MTH") && !Prefix.Contains("BUDGET_MTH"))
                //Future not applicable for P/Y or Budget Period
                {
                    if (Prefix.EndsWith("_MTH"))
                    {
                        Future = Prefix;
                        Future = Future.Replace("_MTH", "_FUTURE");
                    }
                    else
                    {
                        Future = Prefix + "_FUTURE";
                    }
                    total += Convert.ToDouble(env.Fields[Future].Value);
                }
                // Moving To to 12 keeps the loop from reading a field named prefix plus "13".
                To--;
            }
            // For example, prefix "NOMINAL_LEDGER.BALANCE_MTH" with From 0 and To 13 adds
            // BALANCE_BF, then BALANCE_MTH1 to BALANCE_MTH12, then BALANCE_FUTURE. If From ends up
            // greater than To, the loop adds nothing.
            for (int i = From; i <= To; i++)
            {
                string ColumnName = Prefix + i.ToString();
                total += Convert.ToDouble(env.Fields[ColumnName].Value);
            }
            return total;
        }

        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH1"), RequiredField("NOMINAL_LEDGER.BALANCE_MTH2")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH3"), RequiredField("NOMINAL_LEDGER.BALANCE_MTH4")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH5"), RequiredField("NOMINAL_LEDGER.BALANCE_MTH6")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH7"), RequiredField("NOMINAL_LEDGER.BALANCE_MTH8")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH9"), RequiredField("NOMINAL_LEDGER.BALANCE_MTH10")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH11"), RequiredField("NOMINAL_LEDGER.BALANCE_MTH12")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH1"), RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH2")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH3"), RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH4")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH5"), RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH6")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH7"), RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH8")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH9"), RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH10")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH11"), RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH12")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH1"), RequiredField("NOMINAL_LEDGER.BUDGET_MTH2")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH3"), RequiredField("NOMINAL_LEDGER.BUDGET_MTH4")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH5"), RequiredField("NOMINAL_LEDGER.BUDGET_MTH6")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH7"), RequiredField("NOMINAL_LEDGER.BUDGET_MTH8")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH9"), RequiredField("NOMINAL_LEDGER.BUDGET_MTH10")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH11"), RequiredField("NOMINAL_LEDGER.BUDGET_MTH12")]
        [NumericalSchemaDetails(2)]
        public double PeriodValue(IExpressionEnvironment env, string Prefix, int PeriodID)
        {
            // PeriodID is not range-checked, so the field name is simply the prefix followed by
            // the number, e.g. "NOMINAL_LEDGER.BUDGET_MTH" and 5 read
            // "NOMINAL_LEDGER.BUDGET_MTH5".
            return Convert.ToDouble(env.Fields[Prefix + PeriodID.ToString()].Value);
        }
    }
}
