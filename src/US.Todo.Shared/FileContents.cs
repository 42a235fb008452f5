/*
 * Holds a named file's bytes for binary transfer. Only FileName and Bytes go through SerializeIn
 * and SerializeOut; Path is never written or read.
 */
using System;
using System.IO;

namespace US.Todo
{
    public class FileContents : BaseObject
    {
        public string FileName { get; set; }
        public byte[] Bytes { get; set; }
        public string Path { get; set; }

        public FileContents()
		{
		}

        #region Serialization
        public override void SerializeIn(BinaryReader br)
        {
            this.FileName = br.ReadString();
            // Expects the name, then an Int32 byte count, then that many bytes.
            int length = br.ReadInt32();
            this.Bytes = ReadBytes(br, length);
        }

        /// <summary>
        /// Reads in chunks of at most 81920 bytes, so memory grows only as data actually arrives;
        /// for example, 200000 is read as 81920, 81920 and 36160. A length of zero gives an empty
        /// array, and a stream that ends early throws.
        /// </summary>
        private static byte[] ReadBytes(BinaryReader br, int length)
        {
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException("length");
            }

            using (MemoryStream ms = new MemoryStream())
            {
                int remaining = length;
                while (remaining > 0)
                {
                    byte[] chunk = br.ReadBytes(Math.Min(remaining, 81920));
                    if (chunk.Length == 0)
                    {
                        throw new EndOfStreamException();
                    }
                    ms.Write(chunk, 0, chunk.Length);
                    remaining -= chunk.Length;
                }
                return ms.ToArray();
            }
        }

        public override void SerializeOut(BinaryWriter bw)
        {
            bw.WriteString(this.FileName);
            bw.WriteBytes(this.Bytes);
        }
        #endregion
    }
}
