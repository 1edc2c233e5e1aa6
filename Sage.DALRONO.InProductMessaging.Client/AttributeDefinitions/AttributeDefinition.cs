/*
 * Defines the kinds of attribute a definition can take; each subclass of AttributeDefinition
 * carries a Name, numeric ones add bounds, option ones add a list of allowed strings, and the
 * boolean kind is an option list preset to two values.
 */
namespace Sage.DALRONO.InProductMessaging.Client.AttributeDefinitions
{
    public class AttributeDefinition
    {
        public string Name{get;set;}
    }
    public class TextAttributeDefinition : AttributeDefinition
    {

    }
    public class VersionAttributeDefinition : AttributeDefinition
    {

    }
    public class DateAttributeDefinition : AttributeDefinition
    {
    }
    public class CurrentDateAttributeDefinition : AttributeDefinition
    {
    }
    public class NumericAttributeDefinition : AttributeDefinition
    {
        /// <summary>
        /// Both bounds default to the full decimal range until they are set.
        /// </summary>
        public decimal LowerLimit = decimal.MinValue;
        public decimal UpperLimit = decimal.MaxValue;
    }
    public class OptionAttributeDefinition : AttributeDefinition
    {
        public string[] Options { get; set; }
    }
    public class BooleanAttributeDefinition : OptionAttributeDefinition
    {
        public BooleanAttributeDefinition()
        {
            // The constructor presets the two uppercase options, and the public setter can still
            // replace them.
            this.Options = new string[] { "TRUE", "FALSE" };
        }
    }
}
