/*
 * Builds XML request bodies for call-wait queries and callback requests, and turns the matching
 * XML replies back into response objects. The two Make methods fill a request object, serialize it
 * with XmlSerializer into a StringWriter and strip the utf-16 declaration that results; any
 * failure returns an empty string. The two Parse methods encode the text as UTF-8 bytes, read it
 * through an XmlReader that refuses DTDs and resolves nothing external, and deserialize; any
 * failure returns null. Callers test for empty or null instead of catching exceptions.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace Sage.DALRONO.InProductMessaging.Client
{
    public static class CallWaitBackSerialization
    {
        public static string MakeQuery(string clientId, string product, string serial)
        {
            CallWaitQuery query = new CallWaitQuery();
            query.ClientIdentifier = clientId;
            query.Product = product;
            query.SerialNumber = serial;

            try
            {
                StringWriter sw = new StringWriter();
                XmlSerializer xmlSer = new XmlSerializer(typeof(CallWaitQuery));
                xmlSer.Serialize(sw, query);
                string gen = sw.ToString();
                // A StringWriter reports UTF-16, so the serializer writes a utf-16 declaration;
                // removing it keeps the text from contradicting the utf-8 content type the callers
                // send. Only that exact declaration string is removed.
                gen = gen.Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", "");
                return gen;
            }
            catch
            {
                // An empty string means serialization failed, and the callers then send nothing.
                return string.Empty;
            }
        }

        public static string MakeCallback(string clientId, string product, string serial, string name, string number)
        {
            CallBackRequest request = new CallBackRequest();
            request.ClientIdentifier = clientId;
            request.Product = product;
            request.SerialNumber = serial;
            request.Name = name;
            request.TelephoneNumber = number;

            try
            {
                StringWriter sw = new StringWriter();
                XmlSerializer xmlSer = new XmlSerializer(typeof(CallBackRequest));
                xmlSer.Serialize(sw, request);
                string gen = sw.ToString();
                gen = gen.Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", "");
                return gen;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// With DtdProcessing.Prohibit any DOCTYPE makes the reader throw, and the null resolver
        /// stops external resources from being fetched; in the Parse methods that throw becomes a
        /// null result.
        /// </summary>
        private static XmlReaderSettings SafeReaderSettings()
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            return settings;
        }

        public static CallWaitResponse ParseWaitResponse(string str)
        {
            try
            {
                // A null str makes GetBytes throw, which the catch below turns into null.
                using (MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(str)))
                using (XmlReader reader = XmlReader.Create(ms, SafeReaderSettings()))
                {
                    XmlSerializer ser = new XmlSerializer(typeof(CallWaitResponse));
                    return (CallWaitResponse)ser.Deserialize(reader);
                }
            }
            catch
            {
                // Null covers every failure: null input, malformed XML, a DTD, or XML that does
                // not match the response type.
                return null;
            }
        }

        public static CallBackResponse ParseCallBackResponse(string str)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(str)))
                using (XmlReader reader = XmlReader.Create(ms, SafeReaderSettings()))
                {
                    XmlSerializer ser = new XmlSerializer(typeof(CallBackResponse));
                    return (CallBackResponse)ser.Deserialize(reader);
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
