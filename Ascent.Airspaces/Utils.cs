/*
 * Builds binary file names and produces 32 random bytes used as an airspace hash.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using Ascent.Airspaces.Internal;

namespace Ascent.Airspaces
{
    public class Utils
    {
        public static string GetBinaryFileName(Metadata metadata)
        {
            return GetBinaryFileName(metadata.OriginalName, metadata.Hash);

        }

        /// <summary>
        /// Name "a.txt" with hash {0x0A, 0xFF} gives "a.txt0AFF.as".
        /// </summary>
        public static string GetBinaryFileName(string originalName, byte[] hash)
        {
            return  originalName + BitConverter.ToString(hash).Replace("-", string.Empty) + ".as";
        }

        /// <summary>
        /// Fills 32 bytes from the cryptographic random generator; nothing here derives them from
        /// file contents.
        /// </summary>
        public static byte[] GetAirspaceHash()
        {
            byte[] result = new byte[32];
            using (RNGCryptoServiceProvider prov = new RNGCryptoServiceProvider())
            {
                prov.GetBytes(result);
            }
            return result;
        }
    }
}
