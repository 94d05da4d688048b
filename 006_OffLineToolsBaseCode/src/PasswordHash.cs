using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;

namespace Peak.Tools
{
    /// <summary>
    /// Salted password hashing with PBKDF2.
    /// </summary>
    public class PasswordHash
    {
        private static class Constants
        {
            public const int SaltByteSize = 16;
            public const int HashByteSize = 20;

            public const int IterationIndex = 0;
            public const int SaltIndex = 1;
            public const int Pbkdf2Index = 2;
        }

        public const int IterationsForDevice = 1300000;
        public const int IterationsForPerseus = 1000;
        public static string CreateHash(string password) => CreateHash(password, IterationsForDevice);

        
        public static string CreateHash(string password, int iteration)
        {
            // Use a cryptographie PRNG which is: Considered cryptographically strong and to have sufficient entropy for use in security-related applications such as key and nonce generation.
            // Because RFC2898DeriveBytes outputs a key based on the password
            // and salt to reduce brute-force attacks later on.
            byte[] salt = new byte[Constants.SaltByteSize];
            using (RNGCryptoServiceProvider csprng = new RNGCryptoServiceProvider())
                csprng.GetBytes(salt);
            var hash = HashPassword(password, salt, iteration, Constants.HashByteSize);

            //{iteration_count}:{salt}:{hash}
            return $"{iteration}:{Convert.ToBase64String(salt)}:{Convert.ToBase64String(hash)}";
        }

        /// <param name="password"></param>
        /// <param name="correctHash"></param>
        /// <returns></returns>
        public static bool ValidatePassword(string password, string correctHash)
        {
            char[] delimiter = { ':' };
            var split = correctHash.Split(delimiter);
            var iterations = int.Parse(split[Constants.IterationIndex]);
            byte[] salt = Convert.FromBase64String(split[Constants.SaltIndex]);
            byte[] hash = Convert.FromBase64String(split[Constants.Pbkdf2Index]);
            var testHash = HashPassword(password, salt, iterations, hash.Length);
            return ConstantTimeEquals(hash, testHash);
        }

        /// <summary>
        /// Compares two byte arrays in length-constant time. This comparison
        /// method is used so that password hashes cannot be extracted from
        /// on-line systems using a timing attack and then attacked off-line.
        /// </summary>
        /// <param name="firstArray">The first byte array.</param>
        /// <param name="secondArray">The second byte array.</param>
        /// <returns>True if both byte arrays are equal. False otherwise.</returns>
        [SuppressMessage("Major Bug", "S2688:faux")]
        private static bool ConstantTimeEquals(byte[] firstArray, byte[] secondArray)
        {
            uint diffence = (uint)firstArray.Length ^ (uint)secondArray.Length;
            for (var index = 0; index < firstArray.Length && index < secondArray.Length; index++)
            {
                diffence |= (uint)firstArray[index] ^ (uint)secondArray[index];
            }
            return diffence == 0;
        }

        private static byte[] HashPassword(string password, byte[] salt, int iterations, int outputBytes)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt))
            {
                pbkdf2.IterationCount = iterations;
                return pbkdf2.GetBytes(outputBytes);
            }
        }
    }
}
