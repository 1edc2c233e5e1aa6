/*
 * Keeps running per-key totals in eleven numbered category slots, held in nine parallel tables:
 * monthly, year-to-date, brought-forward, ratio, budget and prior-year figures. Its functions add
 * into those slots, read them back, or combine fixed slots into summary figures. Every keyed
 * method first calls ConstructKeyBuckets, which creates zeroed slots for an unseen key. It also
 * clears a key's whole set when a category 0 or 1 call arrives after that key has reached category
 * 9. The add methods only accept a category at or above the highest one already taken for the key,
 * so values in one set must arrive in non-decreasing category order. The State property saves and
 * restores every table as a deep copy.
 */
using System.Collections.Generic;
using Sage.Expressions;

namespace Sage.Expressions.Line50
{
    /// <summary>
    /// Each public function comes in two forms: one takes an explicit key, and the other forwards
    /// to the same function with the shared default key.
    /// </summary>
    [Sage.Expressions.FunctionLibraryAttribute(Sage.Expressions.FunctionLibraryOptions.Thread)]
    class CategoryHelper : Sage.Expressions.IRequiresExpressionState
    {
        /// <summary>
        /// The bucket loop runs from 0 through this value inclusive, so each table holds 11 slots,
        /// numbered 0 to 10. Adding to or reading any other category number has no slot, and the
        /// dictionary indexer throws KeyNotFoundException.
        /// </summary>
        private const int CHART_CATEGORY_COUNT = 10;

        #region State management
        /// <summary>
        /// Outer key is the caller's key object; inner key is the category slot; value is the
        /// running total. All nine tables gain and lose a key together in ConstructKeyBuckets.
        /// </summary>
        private Dictionary<object, Dictionary<int, double>> _CategoryBalancesYTD;
        private Dictionary<object, Dictionary<int, double>> _CategoryBalancesBF;
        private Dictionary<object, Dictionary<int, double>> _CategoryBalances;
        private Dictionary<object, Dictionary<int, double>> _CategoryRatio;
        private Dictionary<object, Dictionary<int, double>> _CategoryRatioYTD;
        private Dictionary<object, Dictionary<int, double>> _CategoryBudget;
        private Dictionary<object, Dictionary<int, double>> _CategoryBudgetYTD;
        private Dictionary<object, Dictionary<int, double>> _CategoryPriorYear;
        private Dictionary<object, Dictionary<int, double>> _CategoryPriorYearYTD;
        /// <summary>
        /// Highest category accepted so far for each key. A new key starts at 1, and a value of 9
        /// or more arms the reset in ConstructKeyBuckets.
        /// </summary>
        private Dictionary<object, int> _CurrentCategory;

        /// <summary>
        /// The values are ints, so a new dictionary built from the old one's entries is fully
        /// independent of it.
        /// </summary>
        private Dictionary<object,int> CopyArray(Dictionary<object,int> iVal)
        {
            Dictionary<object,int> result = new Dictionary<object,int>(iVal);
            return result;
        }
        /// <summary>
        /// Each inner slot dictionary is copied too, so a later += on the live tables cannot change
        /// a saved snapshot, and restoring a snapshot does not tie the live tables to it.
        /// </summary>
        private Dictionary<object, Dictionary<int, double>> CopyArray(Dictionary<object, Dictionary<int, double>> iVal)
        {
            Dictionary<object, Dictionary<int, double>> result = new Dictionary<object, Dictionary<int, double>>();
            foreach (object key in iVal.Keys)
            {
                result[key] = new Dictionary<int, double>(iVal[key]);
            }
            return result;
        }

        #region IRequiresExpressionState Members

        /// <summary>
        /// Lets the expression host save and restore the accumulated totals as one object.
        /// </summary>
        object IRequiresExpressionState.State
        {
            get
            {
                // Category 9 never enters the reset branch, so this only makes sure the default
                // key has buckets before copying. It never clears existing totals.
                ConstructKeyBuckets(_Default,9);
                State state = new State();
                state.CurrentCategory = CopyArray(_CurrentCategory);
                state.Balances = CopyArray(_CategoryBalances);
                state.BalancesYTD = CopyArray(_CategoryBalancesYTD);
                state.BalancesBF = CopyArray(_CategoryBalancesBF);
                state.Ratio = CopyArray(_CategoryRatio);
                state.RatioYTD = CopyArray(_CategoryRatioYTD);
                state.Budget = CopyArray(_CategoryBudget);
                state.BudgetYTD = CopyArray(_CategoryBudgetYTD);
                state.PriorYear = CopyArray(_CategoryPriorYear);
                state.PriorYearYTD = CopyArray(_CategoryPriorYearYTD);

                return state;
            }
            set
            {
                // A value that is not a State throws InvalidCastException here. The copies below
                // keep later changes to the passed object out of the live tables.
                State state = (State) value;
                _CategoryBalancesYTD = CopyArray(state.BalancesYTD);
                _CategoryBalancesBF = CopyArray(state.BalancesBF);
                _CategoryBalances = CopyArray(state.Balances);
                _CategoryRatio = CopyArray(state.Ratio);
                _CategoryRatioYTD = CopyArray(state.RatioYTD);
                _CategoryBudget = CopyArray(state.Budget);
                _CategoryBudgetYTD = CopyArray(state.BudgetYTD);
                _CategoryPriorYear = CopyArray(state.PriorYear);
                _CategoryPriorYearYTD = CopyArray(state.PriorYearYTD);
                _CurrentCategory = CopyArray(state.CurrentCategory);
            }
        }

        #endregion

        /// <summary>
        /// Plain holder with one field per table plus the current-category map, used only as the
        /// snapshot type for the State property.
        /// </summary>
        class State
        {
            public Dictionary<object, Dictionary<int, double>> BalancesYTD;
            public Dictionary<object, Dictionary<int, double>> BalancesBF;
            public Dictionary<object, Dictionary<int, double>> Balances;
            public Dictionary<object, Dictionary<int, double>> Ratio;
            public Dictionary<object, Dictionary<int, double>> RatioYTD;
            public Dictionary<object, Dictionary<int, double>> Budget;
            public Dictionary<object, Dictionary<int, double>> BudgetYTD;
            public Dictionary<object, Dictionary<int, double>> PriorYear;
            public Dictionary<object, Dictionary<int, double>> PriorYearYTD;
            public Dictionary<object, int> CurrentCategory;
        }
        #region IResettableService Members

        /// <summary>
        /// Does nothing; totals are cleared only per key by ConstructKeyBuckets when a new set of
        /// categories begins.
        /// </summary>
        public void Reset()
        {
        }

        #endregion
        #endregion State management

        /// <summary>
        /// Key used by every overload without a key argument. Because it is a string and dictionary
        /// lookups use string equality, a caller passing an equal string as its key shares these
        /// same buckets.
        /// </summary>
        object _Default;

        public CategoryHelper()
        {
            _Default = "Static string for default object";

            // Forces the null guard in CreateBalances to pass so that all tables are built.
            _CategoryBalances = null;
            CreateBalances();

            // Seeds the default key with zeroed slots and a current category of 1, so default-key
            // calls find ready buckets.
            ConstructKeyBuckets(_Default, 0);
        }

        /// <summary>
        /// Only _CategoryBalances is checked as the guard, so all ten dictionaries are created
        /// together or not at all.
        /// </summary>
        private void CreateBalances()
        {
            if (_CategoryBalances == null)
            {
                _CategoryBalances = new Dictionary<object, Dictionary<int, double>>();
                _CategoryBalancesBF = new Dictionary<object, Dictionary<int, double>>();
                _CategoryBalancesYTD = new Dictionary<object, Dictionary<int, double>>();
                _CategoryRatio = new Dictionary<object, Dictionary<int, double>>();
                _CategoryRatioYTD = new Dictionary<object, Dictionary<int, double>>();
                _CategoryBudget = new Dictionary<object, Dictionary<int, double>>();
                _CategoryBudgetYTD = new Dictionary<object, Dictionary<int, double>>();
                _CategoryPriorYear = new Dictionary<object, Dictionary<int, double>>();
                _CategoryPriorYearYTD = new Dictionary<object, Dictionary<int, double>>();
                _CurrentCategory = new Dictionary<object, int>();
            }
        }

        /// <summary>
        /// Ensures the key has zeroed slots in all nine tables and a current-category entry. Every
        /// add, read and summary method calls it first, so it also carries the reset rule. A null
        /// key makes the dictionary lookups throw ArgumentNullException.
        /// </summary>
        private void ConstructKeyBuckets(object key, int Category)
        {
            // Reset rule: with current category 9 for a key, a call for category 1 drops that
            // key's totals and recreates them zeroed with current 1. A call for category 5 leaves
            // them alone. Read methods trigger this too, so reading slot 0 or 1 after a full set
            // clears it and returns 0.
            if (Category == 0 || Category == 1)
            {
                if (_CurrentCategory.ContainsKey(key) && _CurrentCategory[key] >= 9)
                {
                    // Starting a new set of chart cats
                    _CurrentCategory.Remove(key);
                    _CategoryBalances.Remove(key);
                    _CategoryBalancesBF.Remove(key);
                    _CategoryBalancesYTD.Remove(key);
                    _CategoryRatio.Remove(key);
                    _CategoryRatioYTD.Remove(key);
                    _CategoryBudget.Remove(key);
                    _CategoryBudgetYTD.Remove(key);
                    _CategoryPriorYear.Remove(key);
                    _CategoryPriorYearYTD.Remove(key);
                }
            }

            // Recreates the tables if they have been lost; the reset branch above only removes
            // single keys.
            if (_CategoryBalances == null)
            {
                CreateBalances();
            }

            // A key that already has buckets keeps its running totals untouched.
            if (_CategoryBalances.ContainsKey(key))
            {
                return;
            }
            // Starting at 1 means a category 0 add on a fresh or just-reset key is below the
            // current category and is ignored. Slot 0 therefore stays at zero through the add
            // methods.
            _CurrentCategory.Add(key, 1);

            // Create new balances for key.
            _CategoryBalances.Add(key, new Dictionary<int, double>());
            _CategoryBalancesBF.Add(key, new Dictionary<int, double>());
            _CategoryBalancesYTD.Add(key, new Dictionary<int, double>());
            _CategoryRatio.Add(key, new Dictionary<int, double>());
            _CategoryRatioYTD.Add(key, new Dictionary<int, double>());
            _CategoryBudget.Add(key, new Dictionary<int, double>());
            _CategoryBudgetYTD.Add(key, new Dictionary<int, double>());
            _CategoryPriorYear.Add(key, new Dictionary<int, double>());
            _CategoryPriorYearYTD.Add(key, new Dictionary<int, double>());

            // Fills slots 0 to 10 with zero so that += in the add methods always finds an entry.
            for (int i = 0; i <= CHART_CATEGORY_COUNT; i++)
            {
                _CategoryBalances[key].Add(i, 0);
                _CategoryBalancesBF[key].Add(i, 0);
                _CategoryBalancesYTD[key].Add(i, 0);
                _CategoryRatio[key].Add(i, 0);
                _CategoryRatioYTD[key].Add(i, 0);
                _CategoryBudget[key].Add(i, 0);
                _CategoryBudgetYTD[key].Add(i, 0);
                _CategoryPriorYear[key].Add(i, 0);
                _CategoryPriorYearYTD[key].Add(i, 0);
            }
        }

        #region Category setting

        /// <summary>
        /// Uses the shared default key.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double Add(bool bIsYTD, int Category, double Balance, double BFBalance)
        {
            return Add(bIsYTD, Category, Balance, BFBalance, _Default);
        }

        /// <summary>
        /// Adds a balance into one category slot for the key. Example: current category 3, Category
        /// 4 is accepted and current becomes 4; a later call with Category 2 is ignored. The return
        /// value is always Balance unchanged, whether or not it was added.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double Add(bool bIsYTD, int Category, double Balance, double BFBalance, object key)
        {
            ConstructKeyBuckets(key,Category);
            // Lower categories than the key's highest are dropped silently. This keeps a set in
            // non-decreasing order and stops late mid-range values from entering a finished set.
            if (Category < _CurrentCategory[key])
            {
                return Balance;
            }
            // Raising the current category here is what later arms the reset once a key reaches 9
            // or 10.
            if (Category > _CurrentCategory[key])
            {
                _CurrentCategory[key] = Category;
            }

            // The YTD path accumulates both the balance and the brought-forward balance. The
            // monthly path ignores BFBalance entirely.
            if (bIsYTD)
            {
                _CategoryBalancesYTD[key][Category] += Balance;
                _CategoryBalancesBF[key][Category] += BFBalance;
            }
            else
            {
                _CategoryBalances[key][Category] += Balance;
            }
            return Balance;
        }

        /// <summary>
        /// Uses the shared default key.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double AddPriorYear(bool bIsYTD, int Category, double Balance)
        {
            return AddPriorYear(bIsYTD, Category, Balance, _Default);
        }

        /// <summary>
        /// Same ordering and reset rules as Add, but routes the balance to the prior-year or
        /// prior-year YTD table.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double AddPriorYear(bool bIsYTD, int Category, double Balance, object key)
        {
            ConstructKeyBuckets(key,Category);
            if (Category < _CurrentCategory[key])
            {
                return Balance;
            }
            if (Category > _CurrentCategory[key])
            {
                _CurrentCategory[key] = Category;
            }

            if (bIsYTD)
            {
                _CategoryPriorYearYTD[key][Category] += Balance;
            }
            else
            {
                _CategoryPriorYear[key][Category] += Balance;
            }
            return Balance;
        }

        /// <summary>
        /// Uses the shared default key.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double AddRatio(bool bIsYTD, int Category, double Balance)
        {
            return AddRatio(bIsYTD, Category, Balance, _Default);
        }

        /// <summary>
        /// Same ordering and reset rules as Add, for the ratio tables. Here the flag is tested
        /// negated, but false still selects the monthly table and true the YTD table.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double AddRatio(bool bIsYTD, int Category, double Balance, object key)
        {
            ConstructKeyBuckets(key,Category);
            if (Category < _CurrentCategory[key])
            {
                return Balance;
            }
            if (Category > _CurrentCategory[key])
            {
                _CurrentCategory[key] = Category;
            }

            if (!bIsYTD)
            {
                _CategoryRatio[key][Category] += Balance;
            }
            else
            {
                _CategoryRatioYTD[key][Category] += Balance;
            }
            return Balance;
        }

        /// <summary>
        /// Uses the shared default key.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double AddBudget(bool bIsYTD, int Category, double Balance)
        {
            return AddBudget(bIsYTD, Category, Balance, _Default);
        }

        /// <summary>
        /// Same ordering and reset rules as Add, for the budget tables. A false flag adds to the
        /// monthly budget and true to the YTD budget.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double AddBudget(bool bIsYTD, int Category, double Balance, object key)
        {
            ConstructKeyBuckets(key,Category);
            if (Category < _CurrentCategory[key])
            {
                return Balance;
            }
            if (Category > _CurrentCategory[key])
            {
                _CurrentCategory[key] = Category;
            }

            if (!bIsYTD)
            {
                _CategoryBudget[key][Category] += Balance;
            }
            else
            {
                _CategoryBudgetYTD[key][Category] += Balance;
            }
            return Balance;
        }
        #endregion

        #region Category retrieval

        /// <summary>
        /// Uses the shared default key.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double CategoryValue(int Category)
        {
            return CategoryValue(Category, _Default);
        }

        /// <summary>
        /// Reads one monthly slot. It goes through ConstructKeyBuckets first, so an unseen key gets
        /// zeroed buckets and returns 0. A category 0 or 1 read on a key that has reached 9 clears
        /// it first.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double CategoryValue(int Category, object key)
        {
            ConstructKeyBuckets(key,Category);
            return _CategoryBalances[key][Category];
        }

        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double CategoryValueBF(int Category)
        {
            return CategoryValueBF(Category, _Default);
        }

        /// <summary>
        /// Reads the brought-forward total, which only the YTD path of Add fills.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double CategoryValueBF(int Category, object key)
        {
            ConstructKeyBuckets(key,Category);
            return _CategoryBalancesBF[key][Category];
        }
        
        /// <summary>
        /// Reads the year-to-date balance slot; same bucket and reset side effects as the other
        /// readers.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double CategoryValueYTD(int Category, object key)
        {
            ConstructKeyBuckets(key,Category);
            return _CategoryBalancesYTD[key][Category];
        }

        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double CategoryValueYTD(int Category)
        {
            return CategoryValueYTD(Category, _Default);
        }

        /// <summary>
        /// Reads the YTD ratio slot filled by AddRatio with the flag set.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double CategoryRatioYTD(int Category, object key)
        {
            ConstructKeyBuckets(key,Category);
            return _CategoryRatioYTD[key][Category];
        }

        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double CategoryRatioYTD(int Category)
        {
            return CategoryRatioYTD(Category, _Default);
        }

        /// <summary>
        /// Reads the monthly ratio slot filled by AddRatio with the flag clear.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double CategoryRatio(int Category, object key)
        {
            ConstructKeyBuckets(key,Category);
            return _CategoryRatio[key][Category];
        }

        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double CategoryRatio(int Category)
        {
            return CategoryRatio(Category, _Default);
        }

        /// <summary>
        /// Reads the monthly budget slot filled by AddBudget with the flag clear.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double CategoryBudget(int Category, object key)
        {
            ConstructKeyBuckets(key, Category);
            return _CategoryBudget[key][Category];
        }

        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double CategoryBudget(int Category)
        {
            return CategoryBudget(Category, _Default);
        }

        /// <summary>
        /// Reads the YTD budget slot filled by AddBudget with the flag set.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double CategoryBudgetYTD(int Category, object key)
        {
            ConstructKeyBuckets(key,Category);
            return _CategoryBudgetYTD[key][Category];
        }

        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double CategoryBudgetYTD(int Category)
        {
            return CategoryBudgetYTD(Category, _Default);
        }

        /// <summary>
        /// Reads the monthly prior-year slot filled by AddPriorYear with the flag clear.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double CategoryPriorYear(int Category, object key)
        {
            ConstructKeyBuckets(key, Category);
            return _CategoryPriorYear[key][Category];
        }

        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double CategoryPriorYear(int Category)
        {
            return CategoryPriorYear(Category, _Default);
        }

        /// <summary>
        /// Reads the prior-year YTD slot filled by AddPriorYear with the flag set.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double CategoryPriorYearYTD(int Category, object key)
        {
            ConstructKeyBuckets(key,Category);
            return _CategoryPriorYearYTD[key][Category];
        }

        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double CategoryPriorYearYTD(int Category)
        {
            return CategoryPriorYearYTD(Category,_Default);
        }
        #endregion

        #region sumif functions
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double SUM_CURR_ASSET_YTD(int Category)
        {
            return SUM_CURR_ASSET_YTD(Category,_Default);
        }

        /// <summary>
        /// Gives a figure only when asked for category 7, and any other category returns 0. Because
        /// fixed slots are read, an out-of-range Category here returns 0 instead of throwing.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double SUM_CURR_ASSET_YTD(int Category, object key)
        {
            ConstructKeyBuckets(key, Category);
            if (Category == 7)
            {
                return _CategoryBalancesYTD[key][6] + _CategoryBalancesYTD[key][7];
            }
            return 0;
        }

        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double SUM_CURR_ASSET_MTH(int Category)
        {
            return SUM_CURR_ASSET_MTH(Category,_Default);
        }

        /// <summary>
        /// Monthly counterpart: for category 7, slots 6 and 7 of the monthly balances are summed.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double SUM_CURR_ASSET_MTH(int Category, object key)
        {
            ConstructKeyBuckets(key,Category);
            if (Category == 7)
            {
                return _CategoryBalances[key][6] + _CategoryBalances[key][7];
            }
            return 0;
        }

        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double BS_CALC_BF_YTD(int Category)
        {
            return BS_CALC_BF_YTD(Category,_Default);
        }

        /// <summary>
        /// Reads the YTD balance table, not the brought-forward table. Example: slots 5, 6, 7, 8
        /// holding 10, 20, 30, 40 give 60 for categories 5 to 7 and 100 for category 8. Any other
        /// category gives 0.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double BS_CALC_BF_YTD(int Category, object key)
        {
            ConstructKeyBuckets(key,Category);
            switch (Category)
            {
                case 5:
                case 6:
                case 7:
                    return _CategoryBalancesYTD[key][5] + _CategoryBalancesYTD[key][6] + _CategoryBalancesYTD[key][7];
                case 8:
                    return _CategoryBalancesYTD[key][5] + _CategoryBalancesYTD[key][6] + _CategoryBalancesYTD[key][7]+_CategoryBalancesYTD[key][8];
            }
            return 0;
        }

        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double BS_CALC_MTH(int Category)
        {
            return BS_CALC_MTH(Category,_Default);
        }

        /// <summary>
        /// Monthly counterpart with the same cases: slots 5 to 7 for categories 5, 6 and 7, slots 5
        /// to 8 for category 8, otherwise 0.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double BS_CALC_MTH(int Category, object key)
        {
            ConstructKeyBuckets(key,Category);
            switch (Category)
            {
                case 5:
                case 6:
                case 7:
                    return _CategoryBalances[key][5] + _CategoryBalances[key][6] + _CategoryBalances[key][7];
                case 8:
                    return _CategoryBalances[key][5] + _CategoryBalances[key][6] + _CategoryBalances[key][7]+_CategoryBalances[key][8];
            }
            return 0;
        }

        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double SUM_PL_YTD(int Category)
        {
            return SUM_PL_YTD(Category,_Default);
        }

        /// <summary>
        /// For category 9 this is minus the YTD sum of slots 1 to 4, minus PREV_YEAR_ADJ. Since
        /// that adjustment is itself negated, the brought-forward sum is effectively added back.
        /// Example: YTD slots 100, 30, 20, 10 and BF slots 50, 10, 5, 5 give -160 - (-70) = -90.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double SUM_PL_YTD(int Category, object key)
        {
            ConstructKeyBuckets(key,Category);
            if (Category == 9)
            {
                return -(_CategoryBalancesYTD[key][2]+_CategoryBalancesYTD[key][3]+_CategoryBalancesYTD[key][4]+_CategoryBalancesYTD[key][1]) - PREV_YEAR_ADJ(Category, key);
            }
            return 0;
        }

        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double SUM_PL_MTH(int Category)
        {
            return SUM_PL_MTH(Category,_Default);
        }

        /// <summary>
        /// For category 9, returns minus the monthly sum of slots 1 to 4, for example slots 100,
        /// 30, 20, 10 give -160. It has no brought-forward adjustment, and other categories give 0.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double SUM_PL_MTH(int Category, object key)
        {
            ConstructKeyBuckets(key,Category);
            if (Category == 9)
            {
                return -(_CategoryBalances[key][2] + _CategoryBalances[key][3] + _CategoryBalances[key][4] + _CategoryBalances[key][1]);
            }
            return 0;
        }
        [NumericalSchemaDetailsAttribute(2)]
        public double PREV_YEAR_ADJ(int Category)
        {
            return PREV_YEAR_ADJ(Category, _Default);
        }

        /// <summary>
        /// Negated sum of brought-forward slots 1 to 4 for category 9, else 0. Its nested
        /// ConstructKeyBuckets call uses Category 9, so calling it from SUM_PL_YTD cannot clear the
        /// key.
        /// </summary>
        [NumericalSchemaDetailsAttribute(2)]
        public double PREV_YEAR_ADJ(int Category, object key)
        {
            ConstructKeyBuckets(key, Category);
            if (Category == 9)
            {
                return -(_CategoryBalancesBF[key][1] + _CategoryBalancesBF[key][2] + _CategoryBalancesBF[key][3] + _CategoryBalancesBF[key][4]);
            }
            return 0;
        }


        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double SUM_CAPITAL_MTH(int Category)
        {
            return SUM_CAPITAL_MTH(Category,_Default);
        }

        /// <summary>
        /// For category 9, negates monthly slots 1, 2, 3, 4 and also slot 9. Example: slots 1 to 4
        /// holding 100, 30, 20, 10 with slot 9 holding 5 give -165. Other categories give 0.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double SUM_CAPITAL_MTH(int Category, object key)
        {
            ConstructKeyBuckets(key,Category);
            if (Category == 9)
            {
                return -(_CategoryBalances[key][1]) - (_CategoryBalances[key][9]) - (_CategoryBalances[key][2]) - (_CategoryBalances[key][3]) - (_CategoryBalances[key][4]);
            }
            return 0;
        }

        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double SUM_CAPITAL_YTD(int Category)
        {
            return SUM_CAPITAL_YTD(Category,_Default);
        }

        /// <summary>
        /// YTD counterpart with the same slots: minus the YTD totals of slots 1, 2, 3, 4 and 9 for
        /// category 9, otherwise 0.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double SUM_CAPITAL_YTD(int Category, object key)
        {
            ConstructKeyBuckets(key,Category);
            if (Category == 9)
            {
                return -(_CategoryBalancesYTD[key][1]) - (_CategoryBalancesYTD[key][9]) - (_CategoryBalancesYTD[key][2]) - (_CategoryBalancesYTD[key][3]) - (_CategoryBalancesYTD[key][4]);
            }
            return 0;
        }

        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double PL_CALC_MTH(int Category)
        {
            return PL_CALC_MTH(Category,_Default);
        }

        /// <summary>
        /// Category 3 gives slot 1 minus slots 2 and 3, and category 9 also subtracts slot 4.
        /// Example: slots 500, 200, 100, 50 give 200 for category 3 and 150 for category 9.
        /// Anything else gives 0.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double PL_CALC_MTH(int Category, object key)
        {
            ConstructKeyBuckets(key,Category);
            if (Category == 3)
            {
                return _CategoryBalances[key][1] - _CategoryBalances[key][2] - _CategoryBalances[key][3];
            }
            if (Category == 9)
            {
                return _CategoryBalances[key][1] - _CategoryBalances[key][2] - _CategoryBalances[key][3] - _CategoryBalances[key][4];
            }
            return 0;
        }

        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double PL_CALC_YTD(int Category)
        {
            return PL_CALC_YTD(Category,_Default);
        }

        /// <summary>
        /// Same category 3 and 9 cases as PL_CALC_MTH, applied to the YTD balance table.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double PL_CALC_YTD(int Category, object key)
        {
            ConstructKeyBuckets(key,Category);
            if (Category == 3)
            {
                return _CategoryBalancesYTD[key][1] - _CategoryBalancesYTD[key][2] - _CategoryBalancesYTD[key][3];
            }
            if (Category == 9)
            {
                return _CategoryBalancesYTD[key][1] - _CategoryBalancesYTD[key][2] - _CategoryBalancesYTD[key][3] - _CategoryBalancesYTD[key][4];
            }
            return 0;
        }

        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double PY_PL_CALC_MTH(int Category)
        {
            return PY_PL_CALC_MTH(Category,_Default);
        }

        /// <summary>
        /// Unlike PL_CALC_MTH, this adds the prior-year slots instead of subtracting them. Example:
        /// slots 500, 200, 100, 50 give 800 for category 3 and 850 for category 9.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double PY_PL_CALC_MTH(int Category, object key)
        {
            ConstructKeyBuckets(key,Category);
            if (Category == 3)
            {
                return _CategoryPriorYear[key][1] + _CategoryPriorYear[key][2] + _CategoryPriorYear[key][3];
            }
            if (Category == 9)
            {
                return _CategoryPriorYear[key][1] + _CategoryPriorYear[key][2] + _CategoryPriorYear[key][3] + _CategoryPriorYear[key][4];
            }
            return 0;
        }

        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double PY_PL_CALC_YTD(int Category )
        {
            return PY_PL_CALC_YTD(Category,_Default);
        }

        /// <summary>
        /// Same additive rule as PY_PL_CALC_MTH, over the prior-year YTD table: slots 1 to 3 for
        /// category 3, 1 to 4 for category 9, else 0.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double PY_PL_CALC_YTD(int Category, object key )
        {
            ConstructKeyBuckets(key,Category);
            if (Category == 3)
            {
                return _CategoryPriorYearYTD[key][1] + _CategoryPriorYearYTD[key][2] + _CategoryPriorYearYTD[key][3];
            }
            if (Category == 9)
            {
                return _CategoryPriorYearYTD[key][1] + _CategoryPriorYearYTD[key][2] + _CategoryPriorYearYTD[key][3] + _CategoryPriorYearYTD[key][4];
            }
            return 0;
        }

        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double PL_RATIO_MTH(int Category)
        {
            return PL_RATIO_MTH(Category,_Default);
        }

        /// <summary>
        /// Same subtraction pattern as PL_CALC_MTH, over the monthly ratio table filled by
        /// AddRatio.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double PL_RATIO_MTH(int Category, object key)
        {
            ConstructKeyBuckets(key,Category);
            if (Category == 3)
            {
                return _CategoryRatio[key][1] - _CategoryRatio[key][2] - _CategoryRatio[key][3];
            }
            if (Category == 9)
            {
                return _CategoryRatio[key][1] - _CategoryRatio[key][2] - _CategoryRatio[key][3] - _CategoryRatio[key][4];
            }
            return 0;
        }
        
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double PL_RATIO_YTD(int Category)
        {
            return PL_RATIO_YTD(Category,_Default);
        }

        /// <summary>
        /// Same subtraction pattern, over the YTD ratio table.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double PL_RATIO_YTD(int Category, object key)
        {
            ConstructKeyBuckets(key,Category);
            if (Category == 3)
            {
                return _CategoryRatioYTD[key][1] - _CategoryRatioYTD[key][2] - _CategoryRatioYTD[key][3];
            }
            if (Category == 9)
            {
                return _CategoryRatioYTD[key][1] - _CategoryRatioYTD[key][2] - _CategoryRatioYTD[key][3] - _CategoryRatioYTD[key][4];
            }
            return 0;
        }

        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double BUDGET_CALC_MTH(int Category)
        {
            return BUDGET_CALC_MTH(Category, _Default);
        }

        /// <summary>
        /// Same subtraction pattern as PL_CALC_MTH, over the monthly budget table: slot 1 less
        /// slots 2 and 3, and less slot 4 as well for category 9.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double BUDGET_CALC_MTH(int Category, object key)
        {
            ConstructKeyBuckets(key, Category);
            if (Category == 3)
            {
                return _CategoryBudget[key][1] - _CategoryBudget[key][2] - _CategoryBudget[key][3];
            }
            if (Category == 9)
            {
                return _CategoryBudget[key][1] - _CategoryBudget[key][2] - _CategoryBudget[key][3] - _CategoryBudget[key][4];
            }
            return 0;
        }

        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double BUDGET_CALC_YTD(int Category)
        {
            return BUDGET_CALC_YTD(Category, _Default);
        }

        /// <summary>
        /// Same subtraction pattern, over the YTD budget table.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double BUDGET_CALC_YTD(int Category, object key)
        {
            ConstructKeyBuckets(key, Category);
            if (Category == 3)
            {
                return _CategoryBudgetYTD[key][1] - _CategoryBudgetYTD[key][2] - _CategoryBudgetYTD[key][3];
            }
            if (Category == 9)
            {
                return _CategoryBudgetYTD[key][1] - _CategoryBudgetYTD[key][2] - _CategoryBudgetYTD[key][3] - _CategoryBudgetYTD[key][4];
            }
            return 0;
        }

        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double PRIOR_YEAR_DISP_MTH(int Category)
        {
            return PRIOR_YEAR_DISP_MTH(Category, _Default);
        }

        /// <summary>
        /// Reads the same prior-year table as PY_PL_CALC_MTH but subtracts slots 2 to 4 from slot
        /// 1. Example: slots 500, 200, 100, 50 give 200 for category 3 and 150 for category 9,
        /// where PY_PL_CALC_MTH gives 800 and 850.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double PRIOR_YEAR_DISP_MTH(int Category, object key)
        {
            ConstructKeyBuckets(key, Category);
            if (Category == 3)
            {
                return _CategoryPriorYear[key][1] - _CategoryPriorYear[key][2] - _CategoryPriorYear[key][3];
            }
            if (Category == 9)
            {
                return _CategoryPriorYear[key][1] - _CategoryPriorYear[key][2] - _CategoryPriorYear[key][3] - _CategoryPriorYear[key][4];
            }
            return 0;
        }

        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double PRIOR_YEAR_DISP_YTD(int Category)
        {
            return PRIOR_YEAR_DISP_YTD(Category, _Default);
        }

        /// <summary>
        /// Subtracting counterpart over the prior-year YTD table, matching PRIOR_YEAR_DISP_MTH's
        /// category 3 and 9 cases; any other category gives 0.
        /// </summary>
        [Sage.Expressions.NumericalSchemaDetails(2)]
        public double PRIOR_YEAR_DISP_YTD(int Category, object key)
        {
            ConstructKeyBuckets(key, Category);
            if (Category == 3)
            {
                return _CategoryPriorYearYTD[key][1] - _CategoryPriorYearYTD[key][2] - _CategoryPriorYearYTD[key][3];
            }
            if (Category == 9)
            {
                return _CategoryPriorYearYTD[key][1] - _CategoryPriorYearYTD[key][2] - _CategoryPriorYearYTD[key][3] - _CategoryPriorYearYTD[key][4];
            }
            return 0;
        }
        #endregion

    }
}
