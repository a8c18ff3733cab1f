/*
 * Computes an HMAC-SHA256 over the UTF-8 bytes of a string with a raw key and returns it
 * Base64-encoded, so the 32-byte hash becomes 44 characters.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Unity3dAzure.StorageServices
{
    public class SignatureHelper
    {
        public static string Sign(byte[] key, string stringToSign)
        {
            HMACSHA256 signatureAlgorithm = new HMACSHA256();

            // Create an HMAC SHA256 hash using the shared key
            signatureAlgorithm.Key = key;
            byte[] hash = signatureAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(stringToSign));

            return Convert.ToBase64String(hash);
        }
    }
}
