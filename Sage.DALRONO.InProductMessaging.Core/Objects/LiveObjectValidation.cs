/*
 * Checks a LiveObject's Base64 signature against an embedded RSA public key. The object's
 * signature string is UTF-8 encoded, hashed with SHA-1, and verified against the decoded signature
 * bytes. The RSA provider is created lazily and reused across calls. Any exception discards it and
 * returns false, so the next call rebuilds it.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace Sage.DALRONO.InProductMessaging.Core.Objects
{
    internal class LiveObjectValidation
    {
        /// <summary>
        /// RSA public key in the XML format that FromXmlString reads; it holds only the modulus and
        /// exponent.
        /// </summary>
        private const string PUBLICKEY = @"<RSAKeyValue><Modulus>n+UEIKYGEDwV9qQf90/K/OywnV1fKrC4aqodyo9FkrG/8FT9vChF4dT/nNkZRRS62uytObE1pzMcTnRSa1UCppOlujsTfKn7nFuDq/IT5BRgMq/tmyVufAvZ9hKsJ6OHlHa7YiFmevxY5H77lFmEqS6FE2FzNbj+3Cf9bxaLI8E=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        private RSACryptoServiceProvider _rsa;

        /// <summary>
        /// Verify the message signature is actually from the message Author.
        /// </summary>
        /// <param name="m">Message container to be verified.</param>
        /// <returns>True = is a valid signature. False = invalid signature.</returns>
        public bool Verify(LiveObject m)
        {         
            // A missing signature is rejected before any cryptographic work.
            if (string.IsNullOrEmpty(m.Signature))
                return false;

            if (_rsa == null)
            {
                _rsa = new RSACryptoServiceProvider();
                _rsa.FromXmlString(PUBLICKEY);
            }

            try
            {
                UTF8Encoding ByteConverter = new UTF8Encoding();
                string sourceText = m.GenerateSignatureString();
                byte[] c = ByteConverter.GetBytes(
                    sourceText);


                SHA1Managed hasher = new SHA1Managed();
                byte[] hashedbytes = hasher.ComputeHash(c);
                // Malformed Base64 throws here, and the catch below turns that into false.
                byte[] signedbytes = Convert.FromBase64String(m.Signature);
                return _rsa.VerifyHash(hashedbytes, null, signedbytes);
            }
            catch
            {
                _rsa = null;
                return false;
            }
            finally
            {
                // Runs after the catch, so it only touches a provider that is still in use.
                // Setting PersistKeyInCsp to false stops the key from being kept in a CSP key
                // container.
                if (_rsa != null)
                    _rsa.PersistKeyInCsp = false;
            }
        }
    }
}
