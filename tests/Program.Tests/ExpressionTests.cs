using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Sage.Expressions;
using Sage.Expressions.Line50;
using Xunit;

namespace Program.Tests
{
    public class ExpressionTests
    {
        private static IExpressionEnvironment Env(params object[] pairs)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                values[(string)pairs[i]] = pairs[i + 1];
            }
            return new ExpressionEnvironment(values);
        }

        [Fact]
        public void RegistrationRegistersOnceAndDropsUnloadedLibraries()
        {
            ExpressionLibraryRegistry registry = ExpressionLibraryRegistry.Current;
            registry.Register("missing/Other.dll");
            Assert.True(new Registration().Register());
            new Registration().Register();
            List<RegisteredExpressionLibrary> libs = registry.Registered.ToList();
            RegisteredExpressionLibrary ours = Assert.Single(libs);
            Assert.Equal("Sage.Expressions.Line50.dll", Path.GetFileName(ours.Filename));
            Assert.Same(typeof(Registration).Assembly, ours.Type.Assembly);
        }

        [Fact]
        public void CurrencyConvertsBothWaysAndIgnoresNearZeroRate()
        {
            Assert.Equal(125, ForeignCurrency.BaseToForeign(1.25, 100));
            Assert.Equal(80, ForeignCurrency.ForeignToBase(1.25, 100));
            Assert.Equal(100, ForeignCurrency.BaseToForeign(0.0000001, 100));
            Assert.Equal(100, ForeignCurrency.ForeignToBase(0, 100));
        }

        [Theory]
        [InlineData(0, 10.0)]
        [InlineData(1, 15.49)]
        [InlineData(2, 13.99)]
        [InlineData(3, 5.49)]
        [InlineData(4, 10.99)]
        [InlineData(5, 19.99)]
        [InlineData(6, 17.49)]
        [InlineData(99, 9.99)]
        public void PricesFollowEachMethodInForeignCurrencyAndRound(int method, double expected)
        {
            Rounder rounder = Rounder.CreateRounder(1, (int)Rounder.eDirection.Up, 0.5, -0.01);
            Assert.Equal(expected, new Prices().CalculatePrice(method, 10, 1.25, 8, 12.4, false, 0, 2, rounder), 6);
        }

        [Fact]
        public void StaticPricesAndCustomerListConversion()
        {
            Prices prices = new Prices();
            Rounder none = Rounder.CreateRounder(1, 1, 0, 0);
            Assert.Equal(42, prices.CalculatePrice(1, 0, 1.25, 8, 12.4, true, 42, 2, none));
            Assert.Equal(15.5, prices.CalculateCustomerListPrice(1, 0, 1.25, 8, 12.4, false, 0, 2, true, none), 6);
            Assert.Equal(52.5, prices.CalculateCustomerListPrice(1, 0, 1.25, 8, 12.4, true, 42, 2, true, none), 6);
            Assert.Equal(12.4, prices.CalculateCustomerListPrice(1, 0, 0, 8, 12.4, false, 0, 2, true, none), 6);
        }

        [Theory]
        [InlineData(Rounder.eDirection.Up, 12.5, 0.0, 13.5)]
        [InlineData(Rounder.eDirection.Nearest, 12.5, -0.01, 12.49)]
        [InlineData(Rounder.eDirection.Nearest, 12.2, 0.0, 12.0)]
        [InlineData(Rounder.eDirection.Down, 13.9, 0.0, 13.5)]
        [InlineData(Rounder.eDirection.Down, 13.9, 0.5, 14.0)]
        public void RounderRoundsToMultiplePlusAdjustment(Rounder.eDirection direction, double value, double adjustment, double expected)
        {
            double multiple = direction == Rounder.eDirection.Nearest ? 0.5 : 1.5;
            Assert.Equal(expected, Rounder.CreateRounder(1, (int)direction, multiple, adjustment).Round(value), 6);
        }

        [Fact]
        public void RounderWithMultipleZeroLeavesValue()
        {
            Assert.Equal(12.345, Rounder.CreateRounder(1, 0, 0, 5).Round(12.345));
        }

        [Fact]
        public void AccumulatorAddsResetsAndRestoresState()
        {
            Accumulator total = new Accumulator();
            total.Add(2.5);
            Assert.Equal(4, total.Add(1.5));
            object state = ((IRequiresExpressionState)total).State;
            total.Reset();
            Assert.Equal(0, total.Value());
            ((IRequiresExpressionState)total).State = state;
            Assert.Equal(4, total.Value());
        }

        [Theory]
        [InlineData("Invoice", "<Invoice><InvNo>1042</InvNo><Vendor>V1</Vendor>")]
        [InlineData("Statement", "<Statement><Vendor>V1</Vendor>")]
        [InlineData("Letter", "<Letter><Vendor>V1</Vendor>")]
        public void PayNowLinkCarriesEncryptedDocument(string format, string start)
        {
            Environment.SetEnvironmentVariable("SAGEPAY_LANDING_PAGE", "https://localhost/landing?d=");
            Environment.SetEnvironmentVariable("SAGEPAY_CIPHER_KEY", "00112233445566778899AABBCCDDEEFF0123456789ABCDEFFEDCBA9876543210");
            string link = PayNow.CreateSagePayButton("V1", "C1", 1042, 99.5, new DateTime(2026, 12, 10), "GBP", format, "CO1");
            Assert.StartsWith("https://localhost/landing?d=", link);
            string hex = link.Substring("https://localhost/landing?d=".Length);
            byte[] cipher = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
            using (Aes aes = Aes.Create())
            {
                aes.Key = Enumerable.Range(0, 32).Select(i => Convert.ToByte("00112233445566778899AABBCCDDEEFF0123456789ABCDEFFEDCBA9876543210".Substring(i * 2, 2), 16)).ToArray();
                aes.IV = Enumerable.Range(0, 16).Select(i => Convert.ToByte("3F2E1D0C9B8A79685746352413021F0E".Substring(i * 2, 2), 16)).ToArray();
                string xml = Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));
                Assert.StartsWith(start, xml);
                Assert.EndsWith("<CustRef>C1</CustRef><Amount>99.50</Amount><Date>" + new DateTime(2026, 12, 10).ToShortDateString()
                    + "</Date><Currency>GBP</Currency><Company>CO1</Company></" + format + ">", xml);
            }
        }

        [Fact]
        public void PeriodDatesFromCompanyYear()
        {
            IExpressionEnvironment env = Env("COMPANY.FINANCIAL_YEAR", "2026", "COMPANY.START_MONTH", "4");
            Period period = new Period();
            Assert.Equal(new DateTime(2026, 6, 1), period.DateFromPeriod(env, 3));
            Assert.Equal(new DateTime(2026, 3, 1), period.DateFromPeriod(env, 12, 2025));
            Assert.Equal(new DateTime(2026, 3, 31), period.DateFromPeriod(env, 12, 2025, true));
            Assert.Equal(new DateTime(1980, 1, 1), period.DateFromPeriod(env, 0, 2025, true));
            Assert.Equal(new DateTime(2099, 12, 31), period.DateFromPeriod(env, 13, 2025));
        }

        [Fact]
        public void PeriodOutOfRangeThrows()
        {
            IExpressionEnvironment env = Env("COMPANY.FINANCIAL_YEAR", "2026", "COMPANY.START_MONTH", "4");
            Assert.Equal("Period", Assert.Throws<ArgumentOutOfRangeException>(() => new Period().DateFromPeriod(env, 13)).ParamName);
            Assert.Equal("Period", Assert.Throws<ArgumentOutOfRangeException>(() => new Period().DateFromPeriod(env, 14, 2026)).ParamName);
        }

        [Fact]
        public void PeriodAggregateAddsBroughtForwardAndFutureOnlyForBalances()
        {
            List<object> pairs = new List<object> { "NL.BALANCE_BF", 100, "NL.BALANCE_FUTURE", 7, "NL.PRIOR_YR_BF", 1000 };
            for (int i = 1; i <= 12; i++)
            {
                pairs.AddRange(new object[] { "NL.BALANCE_MTH" + i, i, "NL.PRIOR_YR_MTH" + i, 2 * i });
            }
            IExpressionEnvironment env = Env(pairs.ToArray());
            Period period = new Period();
            Assert.Equal(100 + 78 + 7, period.PeriodAggregate(env, "NL.BALANCE_MTH", 0, 13));
            Assert.Equal(2 + 3, period.PeriodAggregate(env, "NL.BALANCE_MTH", 2, 3));
            Assert.Equal(156, period.PeriodAggregate(env, "NL.PRIOR_YR_MTH", 0, 13));
            Assert.Equal(10, period.PeriodValue(env, "NL.PRIOR_YR_MTH", 5));
        }

        private static double Call(object helper, string name, params object[] args)
        {
            Type[] types = args.Select(a => a is string ? typeof(object) : a.GetType()).ToArray();
            return (double)helper.GetType().GetMethod(name, types).Invoke(helper, args);
        }

        private static object NewCategoryHelper()
        {
            return Activator.CreateInstance(typeof(Registration).Assembly.GetType("Sage.Expressions.Line50.CategoryHelper"), true);
        }

        [Fact]
        public void CategoryHelperSumsPerKeyAndCopiesState()
        {
            object helper = NewCategoryHelper();
            for (int category = 1; category <= 4; category++)
            {
                Call(helper, "Add", true, category, 10.0 * category, 1.0);
                Call(helper, "Add", false, category, 1.0 * category, 0.0);
                Call(helper, "AddPriorYear", false, category, 2.0, "other");
                Call(helper, "AddRatio", true, category, 3.0);
                Call(helper, "AddBudget", false, category, 4.0);
            }
            Assert.Equal(30, Call(helper, "CategoryValueYTD", 3));
            Assert.Equal(1, Call(helper, "CategoryValueBF", 2));
            Assert.Equal(-80, Call(helper, "PL_CALC_YTD", 9));
            Assert.Equal(-40, Call(helper, "PL_CALC_YTD", 3));
            Assert.Equal(-10, Call(helper, "SUM_PL_MTH", 9));
            Assert.Equal(-100 + 4, Call(helper, "SUM_PL_YTD", 9));
            Assert.Equal(8, Call(helper, "PY_PL_CALC_MTH", 9, "other"));
            Assert.Equal(0, Call(helper, "PY_PL_CALC_MTH", 9));
            Assert.Equal(-6, Call(helper, "PL_RATIO_YTD", 9));
            Assert.Equal(-4, Call(helper, "BUDGET_CALC_MTH", 3));
            Assert.Equal(0, Call(helper, "PL_CALC_MTH", 5));

            IRequiresExpressionState state = (IRequiresExpressionState)helper;
            object saved = state.State;
            Call(helper, "Add", true, 4, 1000.0, 0.0);
            state.State = saved;
            Assert.Equal(40, Call(helper, "CategoryValueYTD", 4));
        }

        [Fact]
        public void CategoryHelperBalanceSheetSumsAndLowerCategoryIgnored()
        {
            object helper = NewCategoryHelper();
            Call(helper, "Add", false, 5, 5.0, 0.0);
            Call(helper, "Add", false, 6, 6.0, 0.0);
            Call(helper, "Add", false, 7, 7.0, 0.0);
            Call(helper, "Add", false, 6, 100.0, 0.0);
            Assert.Equal(13, Call(helper, "SUM_CURR_ASSET_MTH", 7));
            Assert.Equal(18, Call(helper, "BS_CALC_MTH", 6));
            Call(helper, "Add", false, 8, 8.0, 0.0);
            Assert.Equal(26, Call(helper, "BS_CALC_MTH", 8));
            Assert.Equal(0, Call(helper, "SUM_CURR_ASSET_MTH", 8));
        }

        [Fact]
        public void CategoryHelperStartsNewSetAtZeroOrOneAfterNine()
        {
            object helper = NewCategoryHelper();
            Call(helper, "Add", false, 3, 30.0, 0.0);
            Call(helper, "Add", false, 1, 50.0, 0.0);
            Assert.Equal(30, Call(helper, "CategoryValue", 3));
            Call(helper, "Add", false, 9, 9.0, 0.0);
            Call(helper, "Add", false, 1, 11.0, 0.0);
            Assert.Equal(0, Call(helper, "CategoryValue", 3));
            Assert.Equal(11, Call(helper, "CategoryValue", 1));
        }
    }
}
