using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using System;

namespace Sage.DALRONO.InProductMessaging.Core.Objects
{
    public class MessageTypeMap
    {
        /// <summary>
        /// Add and Load keep this list free of duplicates. Its order does not matter because
        /// ToString walks the enum instead.
        /// </summary>
        private List<MessageType> _types = new List<MessageType>();

        public MessageTypeMap() { }

        /// <summary>
        /// Add the given MessageType to the map
        /// </summary>
        /// <param name="t">The MessageType to be added</param>
        public void Add(MessageType t)
        {
            if (!_types.Contains(t))
                _types.Add(t);
        }

        /// <summary>
        /// Add all MessageTypes defined in the enumerated MessageType
        /// </summary>
        public void AddAll()
        {
            foreach (int i in Enum.GetValues(typeof(MessageType)))
            {
                var t = (MessageType)i;
                Add(t);
            }
        }

        /// <summary>
        /// Remove the given MessageType from the map
        /// </summary>
        /// <param name="t">The MessageType to be removed</param>
        public void Remove(MessageType t)
        {
            if(_types.Contains(t))
                _types.Remove(t);
        }

        /// <summary>
        /// Remove all MessageTypes from the map
        /// </summary>
        public void Clear()
        {
            _types.Clear();    
        }

        /// <summary>
        /// Take a comma delimited string and populate the Message Type Map.
        /// </summary>
        /// <param name="settingString">String composed of comma separated Message Types</param>
        public void Load(string settingString)
        {
            // Only null or empty input clears the map. Any other input adds to the entries already
            // present without removing them.
            if (string.IsNullOrEmpty(settingString))
            {
                this.Clear();
                return;
            }            
            string [] split = settingString.Split(new char[]{','});
            foreach (string s in split)
            {
                // Empty pieces from ",," or a trailing comma are skipped. Names are
                // case-sensitive, and unknown names make Enum.Parse throw and are dropped. A
                // numeric piece parses even when it is no declared member, and ToString then
                // leaves it out.
                if (!string.IsNullOrEmpty(s))
                {
                    try
                    {
                        MessageType m = (MessageType)Enum.Parse(typeof(MessageType), s);
                        Add(m);
                    }
                    catch
                    {
                        // skip
                    }
                }
            }
        }

        /// <summary>
        /// Test if the give type of MessageType is tracked in this Map
        /// </summary>
        /// <param name="t">Type to look for</param>
        /// <returns>True = is tracked, false = not found</returns>
        public bool IsIncluded(MessageType t)
        {
            if (_types.Contains(t))
                return true;

            return false;
        }

        /// <summary>
        /// Serialize the MessageTypeMap and their current values and return a comma delimited string version of the message types in the Map
        /// </summary>
        /// <returns>Comma delimited string version of the current map</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Output follows enum value order, not insertion order, so Load(ToString()) restores
            // every declared type in the map.
            foreach(int i in Enum.GetValues(typeof(MessageType)))
            {
                var t = (MessageType)i;
                if(IsIncluded(t))
                {
                    if(sb.Length > 0)
                        sb.Append(",");
                    sb.AppendFormat("{0}", t);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Static method that returns the description for an enumeration value. (Description Attribute)
        /// This Method is intended to support data binding approach to support aspects of the display
        /// of the MessageType enumeration.
        /// 
        /// TIP: Add a Description Attribute [Description="Friendly Name of the type"] to the Enum with a string that is intended to
        /// be used in the UI.
        /// </summary>
        /// <param name="value">Enumeration with a Description</param>
        /// <returns>The current value or the Description Attribute if defined for the enumeration</returns>
        public static string GetDescription(Enum value)
        {
            // The value must be a named member. For an undeclared value GetField returns null.
            FieldInfo fi = value.GetType().GetField(value.ToString());
            DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes != null && attributes.Length > 0)
                return attributes[0].Description;
            else
                return value.ToString();
        }

        /// <summary>
        /// Enumeration of Descriptions of the of the enumeration MessageType. See (<see cref="Sage.DALRONO.InProductMessaging.Core.Objects.MessageTypeMap.GetDescription(Enum)"/>).
        /// </summary>
        /// <returns>List of Message Type Descriptions for the enumeration of MessageTypes</returns>
        public static IEnumerable<string> MessageTypeDescriptions
        {
            get
            {
                // Runs lazily and rebuilds the list on every enumeration.
                foreach (MessageType t in Enum.GetValues(typeof(MessageType)))
                {
                    yield return GetDescription(t);
                }
            }
        }
    }

}
