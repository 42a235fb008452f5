
/*
 * Extends BinaryWriter and BinaryReader with null-tolerant string and byte array writing and with
 * DateTime and nullable DateTime round trips. Each nullable value is written as a bool flag
 * followed by the value.
 */
namespace System.IO
{
    public static class BinaryExtensions
    {
        public static void WriteString(this BinaryWriter bw, string value)
        {
            // A null string is written as the empty string, so it reads back as empty.
            bw.Write(value ?? String.Empty);
        }

        public static void WriteBytes(this BinaryWriter bw, byte[] value)
        {
            if (value == null)
            {
                // A null array is written as length 0, the same as an empty array.
                bw.Write(0);
                return;
            }
            bw.Write(value.Length);
            bw.Write(value);
        }

        public static void Write(this BinaryWriter bw, DateTime value)
        {
            bw.Write(value.ToBinary());
        }

        public static DateTime ReadDateTime(this BinaryReader br)
        {
            return DateTime.FromBinary(br.ReadInt64());
        }

        public static void Write(this BinaryWriter bw, DateTime? value)
        {
            bw.Write(value.HasValue);
            if (value.HasValue)
            {
                bw.Write(value.Value);
            }
        }

        public static DateTime? ReadNullableDateTime(this BinaryReader br)
        {
            if (br.ReadBoolean())
            {
                return br.ReadDateTime();
            }
            return null;
        }
    }
}
