// Stand-in for the Todo server, which cannot be had here.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;

namespace US.Todo.TodoServer
{
    /// <summary>
    /// Pictures and sounds made in code: identicons as PNG, a beep as WAV.
    /// </summary>
    public static class Media
    {
        /// <summary>
        /// A random picture of 5x5 cells, mirrored left to right, as PNG.
        /// </summary>
        public static byte[] Identicon(Random random)
        {
            const int CELL = 12, SIZE = CELL * 7;
            bool[,] on = new bool[5, 5];
            for (int y = 0; y < 5; y++)
            {
                for (int x = 0; x < 3; x++)
                {
                    on[x, y] = on[4 - x, y] = random.Next(2) == 1;
                }
            }
            byte[] color = { (byte)random.Next(30, 200), (byte)random.Next(30, 200), (byte)random.Next(30, 200) };
            byte[] background = { 240, 240, 240 };

            MemoryStream pixels = new MemoryStream();
            using (ZLibStream zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            {
                for (int y = 0; y < SIZE; y++)
                {
                    zlib.WriteByte(0);
                    for (int x = 0; x < SIZE; x++)
                    {
                        int cx = x / CELL - 1, cy = y / CELL - 1;
                        bool fill = cx >= 0 && cx < 5 && cy >= 0 && cy < 5 && on[cx, cy];
                        zlib.Write(fill ? color : background);
                    }
                }
            }

            byte[] header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, SIZE);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), SIZE);
            header[8] = 8;
            header[9] = 2;

            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            byte[] chunk = new byte[data.Length + 12];
            BinaryPrimitives.WriteInt32BigEndian(chunk, data.Length);
            for (int i = 0; i < 4; i++)
            {
                chunk[4 + i] = (byte)type[i];
            }
            data.CopyTo(chunk, 8);

            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < data.Length + 8; i++)
            {
                crc ^= chunk[i];
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            BinaryPrimitives.WriteUInt32BigEndian(chunk.AsSpan(data.Length + 8), ~crc);
            png.Write(chunk);
        }

        /// <summary>
        /// A quarter-second fading sine beep, 16-bit mono WAV.
        /// </summary>
        public static byte[] Beep()
        {
            const int RATE = 22050, COUNT = RATE / 4;
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write("RIFF"u8);
            bw.Write(36 + COUNT * 2);
            bw.Write("WAVEfmt "u8);
            bw.Write(16);
            bw.Write((short)1);
            bw.Write((short)1);
            bw.Write(RATE);
            bw.Write(RATE * 2);
            bw.Write((short)2);
            bw.Write((short)16);
            bw.Write("data"u8);
            bw.Write(COUNT * 2);
            for (int i = 0; i < COUNT; i++)
            {
                bw.Write((short)(Math.Sin(2 * Math.PI * 880 * i / RATE) * 8000 * (COUNT - i) / COUNT));
            }
            return ms.ToArray();
        }
    }
}
