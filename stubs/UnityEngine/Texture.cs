// Stand-in for the engine (UnityEngine): textures hold their pixels in memory (row 0 at the bottom, as in the
// engine). EncodeToPNG writes a real PNG (8-bit RGBA) and LoadImage reads 8-bit PNGs of every colour type with
// every row filter; other data gives false. ReadPixels copies the screen, which shows nothing: black.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Texture2D : Texture
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        Color32[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        Texture2D() : this(2, 2) { }

        public Color[] GetPixels() { return System.Array.ConvertAll(pixels, c => (Color)c); }
        /// <summary>
        /// Any length is taken here; Unity rejects an array with fewer than width*height colours.
        /// </summary>
        public void SetPixels(Color[] colors) { pixels = System.Array.ConvertAll(colors, c => (Color32)c); }
        public bool Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
            return true;
        }

        /// <summary>Sends the pixels to the graphics card: nothing to do here.</summary>
        public void Apply() { }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    if (destX + x < width && destY + y < height) pixels[(destY + y) * width + destX + x] = new Color32(0, 0, 0, 255);
        }

        public byte[] EncodeToPNG()
        {
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                for (int y = height - 1; y >= 0; y--)
                {
                    z.WriteByte(0);
                    for (int x = 0; x < width; x++)
                    {
                        Color32 c = pixels[y * width + x];
                        z.Write(new[] { c.r, c.g, c.b, c.a });
                    }
                }
            byte[] header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, width);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
            header[8] = 8;
            header[9] = 6;
            MemoryStream png = new MemoryStream();
            png.Write(Signature);
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] head = new byte[8];
            BinaryPrimitives.WriteInt32BigEndian(head, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            byte[] crc = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(crc, ~Crc(Crc(0xFFFFFFFF, head.AsSpan(4)), data));
            s.Write(head);
            s.Write(data);
            s.Write(crc);
        }

        static uint Crc(uint crc, ReadOnlySpan<byte> bytes)
        {
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return crc;
        }

        /// <summary>Reads a PNG into the texture, taking its size; false (the texture unchanged) for other data.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only PNG data is read here; Unity's LoadImage also reads JPG.
            if (data == null || data.Length < 8 || !data.AsSpan(0, 8).SequenceEqual(Signature)) return false;
            int w = 0, h = 0, depth = 0, type = 0, interlace = 0;
            byte[] palette = null;
            MemoryStream idat = new MemoryStream();
            for (int pos = 8; pos + 12 <= data.Length;)
            {
                int len = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(pos));
                if (len < 0 || pos + 12 + len > data.Length) return false;
                string kind = Encoding.ASCII.GetString(data, pos + 4, 4);
                ReadOnlySpan<byte> body = data.AsSpan(pos + 8, len);
                if (kind == "IHDR" && len >= 13)
                {
                    w = BinaryPrimitives.ReadInt32BigEndian(body);
                    h = BinaryPrimitives.ReadInt32BigEndian(body.Slice(4));
                    depth = body[8];
                    type = body[9];
                    interlace = body[12];
                }
                else if (kind == "PLTE") palette = body.ToArray();
                else if (kind == "IDAT") idat.Write(body);
                else if (kind == "IEND") break;
                pos += 12 + len;
            }
            int channels = type == 0 || type == 3 ? 1 : type == 4 ? 2 : type == 2 ? 3 : type == 6 ? 4 : 0;
            if (w <= 0 || h <= 0 || (long)w * h > 1 << 26 || depth != 8 || channels == 0 || interlace != 0 || (type == 3 && palette == null))
                return false;
            int stride = w * channels;
            byte[] raw = new byte[(stride + 1) * h];
            idat.Position = 0;
            try
            {
                using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress)) z.ReadExactly(raw);
            }
            catch (Exception e) when (e is InvalidDataException || e is EndOfStreamException) { return false; }
            Color32[] read = new Color32[w * h];
            byte[] prev = new byte[stride], row = new byte[stride];
            for (int y = 0; y < h; y++)
            {
                int filter = raw[y * (stride + 1)];
                if (filter > 4) return false;
                Array.Copy(raw, y * (stride + 1) + 1, row, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? row[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                    int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                    int paeth = pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
                    row[i] = (byte)(row[i] + (filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? paeth : 0));
                }
                for (int x = 0; x < w; x++)
                {
                    int i = x * channels;
                    Color32 c;
                    if (type == 3)
                    {
                        int e = row[i] * 3;
                        c = e + 2 < palette.Length ? new Color32(palette[e], palette[e + 1], palette[e + 2], 255) : new Color32(0, 0, 0, 255);
                    }
                    else if (channels <= 2) c = new Color32(row[i], row[i], row[i], channels == 2 ? row[i + 1] : (byte)255);
                    else c = new Color32(row[i], row[i + 1], row[i + 2], channels == 4 ? row[i + 3] : (byte)255);
                    read[(h - 1 - y) * w + x] = c;
                }
                byte[] t = prev; prev = row; row = t;
            }
            width = w;
            height = h;
            pixels = read;
            return true;
        }
    }

    public class Sprite : Object
    {
        internal Texture2D texture;
        internal Rect rect;

        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, name = texture == null ? "" : texture.name };
        }
    }

    public class TextAsset : Object
    {
        TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text; }

        public string text { get; private set; }
    }
}
