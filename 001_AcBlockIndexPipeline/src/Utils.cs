/*
 * Computes the SHA-1 digest of a file's content or of a byte array, returned as an uppercase
 * hexadecimal string.
 */
using System.Security.Cryptography;

namespace AcBlockIndexPipeline
{
    static class Utils
    {
        public static string SHA1Hash(string filePath)
        {
            // The file is hashed as a stream rather than loaded whole.
            using var stream = File.OpenRead(filePath);
            return Convert.ToHexString(SHA1.HashData(stream));
        }

        public static string SHA1Hash(byte[] data)
        {
            return Convert.ToHexString(SHA1.HashData(data));
        }
    }
}
