// Stand-in for the maker's cryptography library (not to be had): AES-CBC over a key and IV given in hex,
// the cipher text written as hex so that it can follow a URL.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Sage.cryptography
{
    public class StringCipher
    {
        private byte[] _key;
        private byte[] _iv;

        public string KeyFromHex
        {
            set { _key = FromHex(value); }
        }

        public string IV
        {
            set { _iv = FromHex(value); }
        }

        public string Encrypt(string text)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(_key, _iv))
            {
                byte[] plain = Encoding.UTF8.GetBytes(text);
                byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                return BitConverter.ToString(cipher).Replace("-", string.Empty);
            }
        }

        private static byte[] FromHex(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }
    }
}
