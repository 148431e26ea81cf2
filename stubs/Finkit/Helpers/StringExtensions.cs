// Stand-in for the outside shared library's string helpers (Finkit.ManicTime.Shared.Helpers).
using System;
using System.Security.Cryptography;
using System.Text;

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class StringExtensions
    {
        /// <summary>
        /// A stable hash of the text: the hex digits of the MD5 of its UTF-8 bytes.
        /// </summary>
        public static string GetHash(this string value)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(value))).ToLowerInvariant();
        }
    }
}
