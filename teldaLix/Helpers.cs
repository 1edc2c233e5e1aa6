/*
 * Static helpers: an MD5 digest of a file's contents and an element-wise byte array comparison,
 * which can be used together to check whether two files hash the same.
 */
using System.Security.Cryptography;
using System.IO;

namespace teldaLix
{
    public class Helpers
    {
        public static byte[] HashFile(string path)
        {
            using (var md5 = MD5.Create())
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    return md5.ComputeHash(stream);
                }
            }
        }

        /// <summary>
        /// Either argument being null gives false, even when both are null.
        /// </summary>
        public static bool CompareByteArrays(byte[] a1, byte[] a2)
        {
            if (a1 == null || a2 == null)
                return false;

            if (a1.Length != a2.Length)
                return false;

            for (int i = 0; i < a1.Length; i++)
                if (a1[i] != a2[i])
                    return false;

            return true;
        }
    }
}
