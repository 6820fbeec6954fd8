using System;
using System.Security.Cryptography;
using System.Text;

namespace EasyVideoWin.Helpers
{
    static class CryptoUtil
    {
        /// <summary>
        /// The SHA-1 digest of the UTF-8 text, as lowercase hex.
        /// </summary>
        public static string Sha1(string text)
        {
            return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }
    }
}
