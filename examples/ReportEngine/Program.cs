using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Sage.Expressions;
using Sage.Expressions.Line50;

namespace ReportEngine
{
    /// <summary>
    /// Plays the report designer's expression engine: registers the library, then calls
    /// its functions with the fields of a small input file (NAME=value lines).
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string file = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fields.txt");
            Dictionary<string, object> values = new Dictionary<string, object>();
            foreach (string line in File.ReadAllLines(file))
            {
                int equals = line.IndexOf('=');
                if (equals > 0)
                {
                    values[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
            IExpressionEnvironment env = new ExpressionEnvironment(values);
            double rate = Convert.ToDouble(values["RATE"]);
            double cost = Convert.ToDouble(values["COST"]);
            double sale = Convert.ToDouble(values["SALE"]);

            new Registration().Register();
            new Registration().Register();
            foreach (RegisteredExpressionLibrary lib in ExpressionLibraryRegistry.Current.Registered)
            {
                Console.WriteLine("registered {0} ({1})", Path.GetFileName(lib.Filename), lib.Type);
            }

            Console.WriteLine("BaseToForeign({0}, 100) = {1}", rate, ForeignCurrency.BaseToForeign(rate, 100));
            Console.WriteLine("ForeignToBase({0}, 100) = {1}", rate, ForeignCurrency.ForeignToBase(rate, 100));

            Prices prices = new Prices();
            Rounder up = Rounder.CreateRounder(1, (int)Rounder.eDirection.Up, 0.5, -0.01);
            for (int method = 0; method < (int)Prices.PricingMethod.PL_MAX; method++)
            {
                Console.WriteLine("CalculatePrice({0}, 10) = {1}", (Prices.PricingMethod)method,
                    prices.CalculatePrice(method, 10, rate, cost, sale, false, 0, 2, up));
            }
            Console.WriteLine("CalculateCustomerListPrice(PL_STANDARD, converted) = {0}",
                prices.CalculateCustomerListPrice(1, 0, rate, cost, sale, false, 0, 2, true, Rounder.CreateRounder(1, 1, 0, 0)));

            Accumulator total = new Accumulator();
            total.Add(cost);
            object state = ((IRequiresExpressionState)total).State;
            total.Add(sale);
            Console.WriteLine("Accumulator = {0}", total.Value());
            ((IRequiresExpressionState)total).State = state;
            Console.WriteLine("Accumulator restored = {0}", total.Value());

            Console.WriteLine("PayNow = {0}", PayNow.CreateSagePayButton("VENDOR1", "CUST01", 1042, 99.5, new DateTime(2026, 12, 10), "GBP", "Invoice", "COMP1"));

            Period period = new Period();
            Console.WriteLine("DateFromPeriod(3) = {0:yyyy-MM-dd}", period.DateFromPeriod(env, 3));
            Console.WriteLine("DateFromPeriod(12, 2025, true) = {0:yyyy-MM-dd}", period.DateFromPeriod(env, 12, 2025, true));
            Console.WriteLine("PeriodAggregate(BALANCE_MTH, 0, 13) = {0}", period.PeriodAggregate(env, "NOMINAL_LEDGER.BALANCE_MTH", 0, 13));
            Console.WriteLine("PeriodValue(BALANCE_MTH, 2) = {0}", period.PeriodValue(env, "NOMINAL_LEDGER.BALANCE_MTH", 2));

            Type helperType = typeof(Registration).Assembly.GetType("Sage.Expressions.Line50.CategoryHelper");
            object helper = Activator.CreateInstance(helperType, true);
            MethodInfo add = helperType.GetMethod("Add", new[] { typeof(bool), typeof(int), typeof(double), typeof(double) });
            add.Invoke(helper, new object[] { true, 6, cost, 0.0 });
            add.Invoke(helper, new object[] { true, 7, sale, 0.0 });
            Console.WriteLine("SUM_CURR_ASSET_YTD(7) = {0}", helperType.GetMethod("SUM_CURR_ASSET_YTD", new[] { typeof(int) }).Invoke(helper, new object[] { 7 }));
        }
    }
}
