/*
 * Defines the message objects and how each one builds a signature string. The base class combines
 * ID, subject, HTML with whitespace removed, and a text form of its filter. The two subclasses
 * build their signatures only from their own display fields. FilterExpression turns the filter
 * tree into text, letting a group filter write into a StringBuilder itself. Clone returns a
 * shallow copy, so the copy shares the same Filter object.
 */
using Sage.DALRONO.InProductMessaging.Core.Filters;
using System;
using System.Text.RegularExpressions;
using System.Text;

namespace Sage.DALRONO.InProductMessaging.Core.Objects
{
    /// <summary>
    /// Base class for the messages. Represents the surface common agreement to be shared with the Server. (SAI)
    /// </summary>
    [System.Xml.Serialization.XmlInclude(typeof(CallBack)), System.Xml.Serialization.XmlInclude(typeof(EstimatedWaitTime))]
    public class LiveObject : ICloneable
    {
        public Guid ID { get; set; }
        public string Subject { get; set; }
        public string Signature { get; set; }
        public string HTML { get; set; }
        public MessageType Type { get; set; }
        public Filter Filter { get; set; }
        public bool Read { get; set; }
        public bool Deleted { get; set; }
        public bool Saved { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public LiveObject()
        {
            // A new message is SAGENEWS until Type is assigned.
            Type = MessageType.SAGENEWS;
        }

        public string FilterExpression
        {
            get 
            {
                if (Filter == null)
                    return string.Empty;

                // A group filter writes its text through FilterString into the builder; a single
                // filter uses its own ToString.
                if(Filter is GroupFilter)
                {
                    StringBuilder sb = new StringBuilder();                  
                    (Filter as GroupFilter).FilterString(sb);
                    return sb.ToString();
                }

                return Filter.ToString();
            }
        }

        public virtual string GenerateSignatureString()
        {
            // Whitespace is stripped from HTML, so reformatting the markup leaves the signature
            // unchanged, while edits to the filter text do change it. HTML must be non-null here,
            // because Regex.Replace rejects null input.
            return string.Format("{0}{1}{2}{3}",
                ID,
                Subject,
                Regex.Replace(HTML, @"\s", ""),
                FilterExpression
                );
        }
    }


    /// <summary>
    /// Message type object for Call Back processing.
    /// </summary>
    public class CallBack : LiveObject
    {
        public string Title { get; set; }
        public string StrapLine { get; set; }
        public string Summary { get; set; }
        public string ActionTitle { get; set; }
        public string Action { get; set; }
        public string LearnMore { get; set; }
        public string Icon { get; set; }

        /// <summary>
        /// Only the listed display fields feed this signature, so ID, HTML and the filter do not
        /// affect it.
        /// </summary>
        public override string GenerateSignatureString()
        {
            return string.Format("{0}{1}{2}{3}{4}{5}",
                Title,
                StrapLine,
                Summary,
                Action,
                LearnMore,
                Icon
                );
        }
    }
    /// <summary>
    /// Message type object for agent wait time processing.
    /// </summary>
    public class EstimatedWaitTime : LiveObject
    {
        public string ProductTitle { get; set; }
        public string WaitTime { get; set; }

        /// <summary>
        /// Only the product title and wait time feed the signature, so any two objects with the
        /// same pair produce the same string.
        /// </summary>
        public override string GenerateSignatureString()
        {
            return string.Format("{0}{1}",
                ProductTitle,
                WaitTime
                );
        }
    }
}
