/*
 * Builds a fixed catalogue of attribute definitions, keyed by name, when the registry is
 * constructed. Each typed helper creates one definition, sets its name and any options or limits,
 * and adds it to the private dictionary. The indexer looks up a definition by exact name.
 * Attributes returns all names in sorted order. Init runs from the constructor, so every instance
 * holds the full set, and calling Init again on the same instance throws because Dictionary.Add
 * rejects keys already present.
 */
using System;
using System.Collections.Generic;
using Sage.DALRONO.InProductMessaging.Client.AttributeDefinitions;

namespace Sage.DALRONO.InProductMessaging.Client
{
    public class AttributeDefinitionRegistry
    {
        /// <summary>
        /// Uses the default string comparer, so lookups are exact and case-sensitive: "cis" does
        /// not find "CIS".
        /// </summary>
        private Dictionary<string, AttributeDefinition> _map = new Dictionary<string, AttributeDefinition>();

        public AttributeDefinitionRegistry()
        {
            Init();
        }

        /// <summary>
        /// Insertion order here does not matter to callers, since Attributes sorts the names. Every
        /// name must be unique, or Add throws an ArgumentException and construction fails.
        /// </summary>
        protected void Init()
        {
            // Common definitions.
            AddCurrentDate();
            AddDate("Financial Year");
            AddDate("Last Backup Date");
            AddDate("Last Check Data Date");
            AddDate("Last VAT Submission Date");
            AddDate("Last CIS Submission Date");
            AddDate("Last ECSL Submission Date");
            AddDate("Last My Sage Pay Download");
            AddOptions("VAT Scheme", new string[] { "Standard VAT", "VAT Cash Accounting (UK)", "Flat Rate - Invoice Based", "Flat Rate - Cash Based", "Standard VAT (Ireland)", "VAT Cash Accounting (Ireland)" });
            AddOptions("Budget Method", new string[] { "Standard", "Advanced: Department In-Depth", "Advanced: Nominal Code", "Advanced: Department Overview" });
            AddBoolean("Charity/Non-Profit Accounting");
            AddBoolean("CIS");
            AddBoolean("E-Banking");
            AddBoolean("Foreign Trader");
            AddBoolean("Project Costing");
            AddBoolean("Sage Passport Details Entered");
            AddBoolean("SagePay");
            AddBoolean("SagePayments");
            AddBoolean("SData");
            AddBoolean("SDO");
            AddOptions("Variant", new string[] { "Sage Instant Accounts", "Sage Instant Accounts Plus", "Sage 50 Accounts", "Sage 50 Accounts Plus", "Sage 50 Accounts Professional", "Sage 50 Accounts Client Manager", "Sage 50 Accounts Professional Network", "Sage 50 Accounts Professional Online" });
            // Passes 0 and 9999 straight through as LowerLimit and UpperLimit; how they are
            // enforced is up to NumericAttributeDefinition.
            AddNumeric("Users", 0, 9999);
            AddOptions("PC Region", new string[] { "en-GB", "en-IE" });
            AddText("Anti-virus software");
            AddOptions("Windows variant", new string[] { "Windows 2000", "Windows XP", "Windows XP Professional x64 Edition", "Windows Home Server", "Windows Server 2003", "Windows Server 2003 R2", "Windows Vista", "Windows Server 2008", "Windows 7", "Windows Server 2008 R2", "Windows 8", "Windows Server 2012" });
            AddText(".NET version");
            AddOptions("MS Office version", new string[] { "MS Office 97", "MS Office 98", "MS Office 2002", "MS Office 2003", "MS Office 2007", "MS Office 2008", "MS Office 2010", "MS Office 2013", "MS Office 2016" });
            AddVersion("DALRONO Desktop Version");
            AddVersion("Report Designer Version");
            AddVersion("Program Version");
            AddVersion("Internet Submissions Module Version");
            AddBoolean("Allow Negative Stock");
            AddOptions("Company Type", new string[] { "Sole Trader", "Partnership", "Limited Company", "Charity" });
            AddOptions("Brand name", new string[] { "Sage", "Barclays", "HBOS", "Hosted", "Lloyds", "Training" });
            AddText("E-Banking modules");
            AddOptions("Auto update method", new string[] { "Auto: Download on exit", "Auto: Prompt on exit", "Auto: Prompt immediately", "Manual" });
            AddText("Serial Number");
        }

        /// <summary>
        /// An unknown name throws KeyNotFoundException and a null name throws
        /// ArgumentNullException. Nothing here returns null for a missing entry.
        /// </summary>
        public AttributeDefinition this[string name]
        {
            get { return _map[name]; }
        }

        public IEnumerable<string> Attributes
        {
            get
            {
                // Copies the keys into a new list, so sorting never touches the dictionary and
                // each call gets its own list.
                List<string> keys = new List<string>(_map.Keys);
                // Sorts with the default culture-sensitive string comparer, so the order can
                // differ from a plain ordinal character order.
                keys.Sort();
                return keys;
            }
        }

        protected void AddDate(string name)
        {
            DateAttributeDefinition def = new DateAttributeDefinition();
            def.Name = name;
            _map.Add(def.Name, def);
        }

        /// <summary>
        /// Takes no name argument; the key is always "Current Date", so a second call would throw
        /// on the duplicate key.
        /// </summary>
        protected void AddCurrentDate()
        {
            CurrentDateAttributeDefinition def = new CurrentDateAttributeDefinition();
            def.Name = "Current Date";
            _map.Add(def.Name, def);
        }

        /// <summary>
        /// The options are handed over in the order given, and that order is kept as passed.
        /// </summary>
        protected void AddOptions(string name, string[] options)
        {
            OptionAttributeDefinition def = new OptionAttributeDefinition();
            def.Name = name;
            def.Options = options;
            _map.Add(def.Name, def);
        }

        protected void AddText(string name)
        {
            TextAttributeDefinition def = new TextAttributeDefinition();
            def.Name = name;
            _map.Add(def.Name, def);
        }

        protected void AddVersion(string name)
        {
            VersionAttributeDefinition def = new VersionAttributeDefinition();
            def.Name = name;
            _map.Add(def.Name, def);
        }

        protected void AddBoolean(string name)
        {
            BooleanAttributeDefinition def = new BooleanAttributeDefinition();
            def.Name = name;
            _map.Add(def.Name, def);
        }

        /// <summary>
        /// Stores both limits as given, with no check that lower is not greater than upper.
        /// </summary>
        protected void AddNumeric(string name, int lower, int upper)
        {
            NumericAttributeDefinition def = new NumericAttributeDefinition();
            def.Name = name;
            def.LowerLimit = lower;
            def.UpperLimit = upper;
            _map.Add(def.Name, def);
        }
    }
}
