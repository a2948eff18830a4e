using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace IxvoVex.AVI
{
    /// <summary>
    /// Writes a RIFF AVI file with one video stream. Frames are stored as uncompressed bottom-up
    /// DIBs (24 or 32 bit, after PixelFormat) or, with WriteCompressed, as JPEG images (Motion
    /// JPEG). Close writes the index (idx1) and the final headers.
    /// </summary>
    public class Recorder
    {
        private const int headerSize = 224;          // RIFF, hdrl with avih/strl/strh/strf, and the movi list header
        private const int AVIF_HASINDEX = 0x10;
        private const int AVIIF_KEYFRAME = 0x10;

        private readonly object sync = new object();
        private FileStream stream;
        private BinaryWriter writer;
        private readonly List<KeyValuePair<int, int>> index = new List<KeyValuePair<int, int>>();   // chunk offset from "movi", chunk size
        private int maxChunkSize;
        private bool compressed;
        private int bitCount;

        /// <summary>
        /// Frames per second; set before Open.
        /// </summary>
        public double FrameRate { get; set; } = 30;

        /// <summary>
        /// Frame width in pixels. With 0 at Open, the first frame's width is taken.
        /// Frames of another size are scaled to FrameWidth x FrameHeight.
        /// </summary>
        public int FrameWidth { get; set; }

        /// <summary>
        /// Frame height in pixels. With 0 at Open, the first frame's height is taken.
        /// </summary>
        public int FrameHeight { get; set; }

        /// <summary>
        /// Pixel format of the stored frames: Format24bppRgb (default), Format32bppRgb or
        /// Format32bppArgb. Compressed frames are always 24 bit.
        /// </summary>
        public PixelFormat PixelFormat { get; set; } = PixelFormat.Format24bppRgb;

        /// <summary>
        /// True to store the frames as JPEG (Motion JPEG), false for uncompressed DIBs; set before Open.
        /// </summary>
        public bool WriteCompressed { get; set; }

        /// <summary>
        /// Creates (or overwrites) the file and writes provisional headers.
        /// </summary>
        public void Open(string fileName)
        {
            lock (sync)
            {
                if (stream != null)
                    throw new InvalidOperationException("A movie file is already open.");
                if (!(FrameRate > 0))
                    throw new ArgumentOutOfRangeException(nameof(FrameRate), FrameRate, "The frame rate must be positive.");
                if (PixelFormat == PixelFormat.Format24bppRgb)
                    bitCount = 24;
                else if (PixelFormat == PixelFormat.Format32bppRgb || PixelFormat == PixelFormat.Format32bppArgb)
                    bitCount = 32;
                else
                    throw new ArgumentException("Only 24 and 32 bit RGB frames can be written.", nameof(PixelFormat));

                compressed = WriteCompressed;
                if (compressed)
                    bitCount = 24;
                index.Clear();
                maxChunkSize = 0;
                stream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);
                writer = new BinaryWriter(stream);
                WriteHeaders(0, 0);
            }
        }

        /// <summary>
        /// Appends one frame. The bitmap is scaled to the frame size when it differs.
        /// </summary>
        public void AddFrame(Bitmap bm)
        {
            lock (sync)
            {
                if (stream == null)
                    throw new InvalidOperationException("No movie file is open.");
                if (FrameWidth <= 0 || FrameHeight <= 0)
                {
                    FrameWidth = bm.Width;
                    FrameHeight = bm.Height;
                }

                PixelFormat format = bitCount == 24 ? PixelFormat.Format24bppRgb : PixelFormat;
                Bitmap frame = bm;
                if (bm.Width != FrameWidth || bm.Height != FrameHeight || bm.PixelFormat != format)
                {
                    frame = new Bitmap(FrameWidth, FrameHeight, format);
                    using (Graphics g = Graphics.FromImage(frame))
                        g.DrawImage(bm, 0, 0, FrameWidth, FrameHeight);
                }

                try
                {
                    byte[] data = compressed ? EncodeJpeg(frame) : EncodeDib(frame, format);
                    WriteChunk(compressed ? "00dc" : "00db", data);
                }
                finally
                {
                    if (!ReferenceEquals(frame, bm))
                        frame.Dispose();
                }
            }
        }

        /// <summary>
        /// Writes the index and the final headers and closes the file. Does nothing when no file is open.
        /// </summary>
        public void Close()
        {
            lock (sync)
            {
                if (stream == null)
                    return;

                long idx1Pos = stream.Position;
                WriteFourCC("idx1");
                writer.Write(index.Count * 16);
                string chunkId = compressed ? "00dc" : "00db";
                foreach (KeyValuePair<int, int> entry in index)
                {
                    WriteFourCC(chunkId);
                    writer.Write(AVIIF_KEYFRAME);
                    writer.Write(entry.Key);
                    writer.Write(entry.Value);
                }

                long fileLength = stream.Position;
                stream.Position = 0;
                WriteHeaders((int)(fileLength - 8), (int)(idx1Pos - (headerSize - 4)));

                writer.Flush();
                writer.Dispose();
                stream = null;
                writer = null;
            }
        }

        private void WriteChunk(string id, byte[] data)
        {
            // Offsets in idx1 count from the "movi" four-character code.
            index.Add(new KeyValuePair<int, int>((int)(stream.Position - (headerSize - 4)), data.Length));
            maxChunkSize = Math.Max(maxChunkSize, data.Length);
            WriteFourCC(id);
            writer.Write(data.Length);
            writer.Write(data);
            if (data.Length % 2 == 1)
                writer.Write((byte)0); // RIFF chunks are padded to an even size
        }

        /// <summary>
        /// Writes RIFF header, hdrl list and the movi list header at the current position (0).
        /// </summary>
        private void WriteHeaders(int riffSize, int moviSize)
        {
            int frames = index.Count;
            int width = Math.Max(0, FrameWidth);
            int height = Math.Max(0, FrameHeight);
            int stride = (width * bitCount / 8 + 3) & ~3;
            int imageSize = compressed ? width * height * 3 : stride * height;
            int bufferSize = Math.Max(maxChunkSize, imageSize);

            // The rate as rate/scale: 29.97 fps gives 29970/1000.
            int scale = 1000;
            int rate = (int)Math.Round(FrameRate * scale);
            int gcd = Gcd(rate, scale);
            rate /= gcd;
            scale /= gcd;

            WriteFourCC("RIFF");
            writer.Write(riffSize);
            WriteFourCC("AVI ");

            WriteFourCC("LIST");
            writer.Write(192);
            WriteFourCC("hdrl");

            WriteFourCC("avih");
            writer.Write(56);
            writer.Write((int)Math.Round(1000000.0 / FrameRate)); // µs per frame
            writer.Write((int)Math.Min(int.MaxValue, bufferSize * FrameRate)); // max bytes per second
            writer.Write(0);                  // padding granularity
            writer.Write(AVIF_HASINDEX);
            writer.Write(frames);
            writer.Write(0);                  // initial frames
            writer.Write(1);                  // streams
            writer.Write(bufferSize);
            writer.Write(width);
            writer.Write(height);
            writer.Write(new byte[16]);       // reserved

            WriteFourCC("LIST");
            writer.Write(116);
            WriteFourCC("strl");

            WriteFourCC("strh");
            writer.Write(56);
            WriteFourCC("vids");
            WriteFourCC(compressed ? "MJPG" : "DIB ");
            writer.Write(0);                  // flags
            writer.Write((short)0);           // priority
            writer.Write((short)0);           // language
            writer.Write(0);                  // initial frames
            writer.Write(scale);
            writer.Write(rate);
            writer.Write(0);                  // start
            writer.Write(frames);             // length in frames
            writer.Write(bufferSize);
            writer.Write(-1);                 // quality: default
            writer.Write(0);                  // sample size: varies
            writer.Write((short)0);           // rcFrame left, top, right, bottom
            writer.Write((short)0);
            writer.Write((short)width);
            writer.Write((short)height);

            WriteFourCC("strf");
            writer.Write(40);
            writer.Write(40);                 // BITMAPINFOHEADER size
            writer.Write(width);
            writer.Write(height);             // positive: bottom-up rows
            writer.Write((short)1);           // planes
            writer.Write((short)bitCount);
            if (compressed)
                WriteFourCC("MJPG");
            else
                writer.Write(0);              // BI_RGB
            writer.Write(imageSize);
            writer.Write(0);                  // x pixels per metre
            writer.Write(0);                  // y pixels per metre
            writer.Write(0);                  // colours used
            writer.Write(0);                  // important colours

            WriteFourCC("LIST");
            writer.Write(moviSize);
            WriteFourCC("movi");
        }

        /// <summary>
        /// Rows bottom-up, each padded to a multiple of 4 bytes, in BGR(A) order as GDI+ stores them.
        /// </summary>
        private static byte[] EncodeDib(Bitmap frame, PixelFormat format)
        {
            int bytesPerRow = frame.Width * Image.GetPixelFormatSize(format) / 8;
            int stride = (bytesPerRow + 3) & ~3;
            byte[] data = new byte[stride * frame.Height];
            BitmapData bits = frame.LockBits(new Rectangle(0, 0, frame.Width, frame.Height), ImageLockMode.ReadOnly, format);
            try
            {
                for (int row = 0; row < frame.Height; row++)
                {
                    IntPtr source = new IntPtr(bits.Scan0.ToInt64() + (long)row * bits.Stride);
                    Marshal.Copy(source, data, (frame.Height - 1 - row) * stride, bytesPerRow);
                }
            }
            finally
            {
                frame.UnlockBits(bits);
            }
            return data;
        }

        private static byte[] EncodeJpeg(Bitmap frame)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                frame.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }

        private void WriteFourCC(string code)
        {
            writer.Write(Encoding.ASCII.GetBytes(code));
        }

        private static int Gcd(int a, int b)
        {
            while (b != 0)
            {
                int t = a % b;
                a = b;
                b = t;
            }
            return Math.Max(1, a);
        }
    }
}
