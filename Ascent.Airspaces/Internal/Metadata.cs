using System;
using System.Linq;
using System.Text;
using System.IO;

namespace Ascent.Airspaces.Internal
{
    /// <summary>
    /// Metadata class for .adb file
    /// </summary>
    public class Metadata : ISerializeableInternal
    {
        /// <summary>
        /// Current version of provider
        /// </summary>
        public int Version;
        /// <summary>
        /// Hash of the source file (See OpenAir.OpenAir.Hash)
        /// </summary>
        public byte[] Hash;
        /// <summary>
        /// source file name
        /// </summary>
        public string OriginalName;
        /// <summary>
        /// date of upload
        /// </summary>
        public DateTime UploadDate;
        /// <summary>
        /// short description of file from header comments
        /// </summary>
        public string Description;
        /// <summary>
        /// Number of individual segments
        /// </summary>
        public int NumSegments;

        /// <summary>
        /// Serializes Metadata as binary
        /// </summary>
        /// <param name="writer"></param>
        public void Serialize(BinaryWriter writer)
        {
            // One buffer serves both fixed-width fields: the name field is 256 bytes and the
            // description field 2000 bytes, zero-filled so readers find the end at the first zero
            // byte.
            byte[] tmp = new byte[2000];

            writer.Write(Version);
            writer.Write(NumSegments);
            // Upload time is stored as whole seconds since 1970-01-01 in an unsigned 32-bit value;
            // fractions are truncated.
            writer.Write((uint)(UploadDate - new DateTime(1970, 1, 1)).TotalSeconds);

            Array.Clear(tmp, 0, tmp.Length);
            // The name is written to the first 256 bytes only; a UTF-8 name of exactly 256 bytes
            // or more has no terminating zero, which Deserialize handles by taking all 256 bytes.
            Encoding.UTF8.GetBytes(OriginalName, 0, OriginalName.Length, tmp, 0);
            writer.Write(tmp, 0, 256);

            // Exactly 32 bytes are written, matching a SHA-256 digest; a shorter Hash array
            // throws.
            writer.Write(Hash, 0, 32);

            Array.Clear(tmp, 0, tmp.Length);
            // At most 1000 characters are encoded, and of those only the whole characters that fit
            // the 2000-byte field, since one may take up to four UTF-8 bytes.
            Encoding.UTF8.GetEncoder().Convert(Description.ToCharArray(), 0, Description.Length > 1000 ? 1000 : Description.Length, tmp, 0, tmp.Length, true, out _, out _, out _);
            writer.Write(tmp, 0, 2000);
        }

        /// <summary>
        /// Deserializes Metadata class
        /// </summary>
        /// <param name="reader"></param>
        public void Deserialize(BinaryReader reader)
        {
            Version = reader.ReadInt32();
            NumSegments = reader.ReadInt32();
            uint timestamp = reader.ReadUInt32();
            byte[] tmpName = reader.ReadBytes(256);
            byte[] tmpHash = reader.ReadBytes(32);
            byte[] tmpDesc = reader.ReadBytes(2000);

            UploadDate = new DateTime(1970, 1, 1).AddSeconds(timestamp);

            // Strings end at the first zero byte, or use the full field when none is present.
            int i = Array.IndexOf<byte>(tmpName, 0);
            OriginalName = Encoding.UTF8.GetString(tmpName, 0, i == -1 ? 256 : i);

            Hash = tmpHash;

            i = Array.IndexOf<byte>(tmpDesc, 0);
            Description = Encoding.UTF8.GetString(tmpDesc, 0, i == -1 ? 2000 : i);
        }
    }
}
