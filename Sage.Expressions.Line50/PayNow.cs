using System;
using System.Runtime.InteropServices;
using System.Xml;

namespace Sage.Expressions.Line50
{
	[ComVisible(false),
		FunctionLibraryAttribute]
	public class PayNow
	{
		/// Constructs a URL that can then be railroaded into the HREF portion of an anchor tag
		/// Invoices, Sales Orders and Statements are supported.  Invoices and Sales Orders use
		/// a value of 'Invoice' for the format parameter and statements use 'Statement'.  The invoice number
		/// is specified with the invoiceNumber parameter.
		public static string CreateSagePayButton(String sSagePayVendorId, String sCustomerRef, Int64 invoiceNumber, double amount, DateTime date, String currency, String format, String companyID)
		{
            Intergration.SagePay.Payments.Configuration config = new Intergration.SagePay.Payments.Configuration();
            string sLandingPage = config.ServerInfo.SagePayLandingPage;

            // Construct the transport XML
            System.IO.StringWriter output = new System.IO.StringWriter();
            XmlTextWriter xw = new XmlTextWriter(output);
            xw.Formatting = System.Xml.Formatting.None;
            switch (format.ToLower())
            {
                case "invoice":
                    xw.WriteStartElement("Invoice");
                    xw.WriteElementString("InvNo", invoiceNumber.ToString());
                    break;

                case "letter":
                    xw.WriteStartElement("Letter");
                    break;

                case "statement":
                    xw.WriteStartElement("Statement");
                    break;
            }

            xw.WriteElementString("Vendor", sSagePayVendorId);
            xw.WriteElementString("CustRef", sCustomerRef);
            xw.WriteElementString("Amount", amount.ToString("0.00"));
            xw.WriteElementString("Date", date.ToShortDateString());
            xw.WriteElementString("Currency", currency);
            xw.WriteElementString("Company", companyID);
            xw.WriteEndElement();
            xw.Close();

            // Encrypt the data
            Sage.cryptography.StringCipher cipher = new Sage.cryptography.StringCipher();
            cipher.KeyFromHex = System.Configuration.ConfigurationManager.AppSettings["SagePayCipherKey"] ?? Environment.GetEnvironmentVariable("SAGEPAY_CIPHER_KEY");
            cipher.IV = "3F2E1D0C9B8A79685746352413021F0E";
            sLandingPage = sLandingPage + cipher.Encrypt(output.ToString());

            return sLandingPage;
		}

	}
}
