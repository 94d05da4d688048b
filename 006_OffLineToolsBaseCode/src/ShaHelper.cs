/*
 * Hashes the UTF-8 bytes of the input with SHA-256 and returns them as 64 lowercase hex characters
 * with no separators.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Peak.Tools
{
    public static class ShaHelper
    {
        public static string GetSha256Hash(string input)
        {
            using (SHA256 sha256Hash = SHA256.Create())
            {
                return BitConverter.ToString(sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", String.Empty).ToLowerInvariant();
            }
        }
    }
}
