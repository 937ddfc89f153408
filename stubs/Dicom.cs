// Stand-in for the fo-dicom library's Dicom.Imaging (not served by any registry): reads a DICOM
// Part-10 file (preamble, "DICM", explicit-VR meta group, then an implicit or explicit VR little
// endian data set) and renders the first frame of uncompressed MONOCHROME1/MONOCHROME2 (8 or 16 bit,
// signed or unsigned, rescale and window/level) or RGB pixel data into a System.Drawing.Bitmap.
// Compressed transfer syntaxes, other encodings and files without pixel data throw
// DicomImagingException. Only the members that src/DalreRa/Dcm.cs calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Dicom.Imaging
{
    public class DicomImagingException : Exception
    {
        public DicomImagingException(string message) : base(message) { }
    }

    /// <summary>The rendered frame: 32-bit ARGB pixels, row by row.</summary>
    public class RenderedImage
    {
        public int Width, Height;
        public int[] Pixels;
    }

    public static class RenderedImageExtensions
    {
        public static Bitmap AsClonedBitmap(this RenderedImage image)
        {
            var bmp = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
            var data = bmp.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < image.Height; y++)
                Marshal.Copy(image.Pixels, y * image.Width, data.Scan0 + y * data.Stride, image.Width);
            bmp.UnlockBits(data);
            return bmp;
        }
    }

    public class DicomImage
    {
        private const string ImplicitLE = "1.2.840.10008.1.2", ExplicitLE = "1.2.840.10008.1.2.1";
        private static readonly HashSet<string> LongVRs = new HashSet<string> { "OB", "OD", "OF", "OL", "OV", "OW", "SQ", "SV", "UC", "UN", "UR", "UT", "UV" };

        private readonly Dictionary<uint, byte[]> tags = new Dictionary<uint, byte[]>();

        public DicomImage(string fileName)
        {
            byte[] b = File.ReadAllBytes(fileName);
            if (b.Length < 132 || Encoding.ASCII.GetString(b, 128, 4) != "DICM")
                throw new DicomImagingException("Not a DICOM Part-10 file: " + fileName);
            int pos = 132;
            string ts = null;
            // File meta information: group 0002, always explicit VR little endian.
            while (pos + 8 <= b.Length && BitConverter.ToUInt16(b, pos) == 2)
            {
                uint tag = ReadElement(b, ref pos, true, out byte[] value);
                if (tag == 0x00020010) ts = Text(value);
            }
            // Only implicit and explicit VR little endian are accepted in this stub. fo-dicom also
            // parses explicit VR big endian and decodes compressed transfer syntaxes through its
            // codecs instead of throwing.
            if (ts != ImplicitLE && ts != ExplicitLE)
                throw new DicomImagingException("Unsupported transfer syntax " + ts + ": only uncompressed little endian pixel data can be read.");
            bool expl = ts == ExplicitLE;
            while (pos + 8 <= b.Length)
            {
                uint tag = ReadElement(b, ref pos, expl, out byte[] value);
                if (value != null) tags[tag] = value;
            }
        }

        // Reads one element at pos; value is null for sequences, items and undefined lengths
        // (encapsulated pixel data), which are skipped.
        private static uint ReadElement(byte[] b, ref int pos, bool expl, out byte[] value)
        {
            uint tag = ((uint)BitConverter.ToUInt16(b, pos) << 16) | BitConverter.ToUInt16(b, pos + 2);
            pos += 4;
            uint len;
            string vr = null;
            if (expl && (tag >> 16) != 0xFFFE)
            {
                vr = Encoding.ASCII.GetString(b, pos, 2);
                if (LongVRs.Contains(vr)) { len = BitConverter.ToUInt32(b, pos + 4); pos += 8; }
                else { len = BitConverter.ToUInt16(b, pos + 2); pos += 4; }
            }
            else { len = BitConverter.ToUInt32(b, pos); pos += 4; }
            value = null;
            if (len == 0xFFFFFFFF)
            {
                if (tag == 0x7FE00010)
                    throw new DicomImagingException("Encapsulated (compressed) pixel data is not supported.");
                SkipUndefined(b, ref pos, expl);
                return tag;
            }
            if (pos + len > b.Length)
                throw new DicomImagingException("Truncated DICOM element " + tag.ToString("X8") + ".");
            if (vr != "SQ" && (tag >> 16) != 0xFFFE)
            {
                value = new byte[len];
                Array.Copy(b, pos, value, 0, len);
            }
            pos += (int)len;
            return tag;
        }

        // Skips a sequence or item of undefined length up to its delimiter.
        private static void SkipUndefined(byte[] b, ref int pos, bool expl)
        {
            while (pos + 8 <= b.Length)
            {
                uint tag = ReadElement(b, ref pos, expl, out _);
                if (tag == 0xFFFEE0DD || tag == 0xFFFEE00D) return;
            }
        }

        private static string Text(byte[] v)
        {
            return v == null ? null : Encoding.ASCII.GetString(v).TrimEnd('\0', ' ');
        }

        private int US(uint tag, int def)
        {
            return tags.TryGetValue(tag, out var v) && v.Length >= 2 ? BitConverter.ToUInt16(v, 0) : def;
        }

        private double? DS(uint tag)
        {
            string s = tags.TryGetValue(tag, out var v) ? Text(v) : null;
            if (string.IsNullOrWhiteSpace(s)) return null;
            return double.Parse(s.Split('\\')[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// This stub takes no frame argument and always renders the first frame. fo-dicom's
        /// RenderImage takes a frame index (default 0) and can render any frame of a multi-frame
        /// image.
        /// </summary>
        public RenderedImage RenderImage()
        {
            if (!tags.TryGetValue(0x7FE00010, out var px) || px.Length == 0)
                throw new DicomImagingException("The file has no pixel data.");
            int rows = US(0x00280010, 0), cols = US(0x00280011, 0), spp = US(0x00280002, 1);
            int alloc = US(0x00280100, 8), stored = US(0x00280101, alloc), high = US(0x00280102, stored - 1);
            bool signed = US(0x00280103, 0) == 1, planar = US(0x00280006, 0) == 1;
            string pi = Text(tags.TryGetValue(0x00280004, out var piv) ? piv : null) ?? "MONOCHROME2";
            if (rows == 0 || cols == 0)
                throw new DicomImagingException("The image has no rows or columns.");
            if (alloc != 8 && alloc != 16)
                throw new DicomImagingException("Unsupported Bits Allocated: " + alloc + ".");
            int n = rows * cols, bytes = alloc / 8;
            if (px.Length < n * spp * bytes)
                throw new DicomImagingException("The pixel data is shorter than one frame.");
            var img = new RenderedImage { Width = cols, Height = rows, Pixels = new int[n] };
            if (pi == "RGB" && spp == 3 && alloc == 8)
            {
                for (int i = 0; i < n; i++)
                {
                    int r = planar ? px[i] : px[3 * i], g = planar ? px[n + i] : px[3 * i + 1], bl = planar ? px[2 * n + i] : px[3 * i + 2];
                    img.Pixels[i] = unchecked((int)0xFF000000) | (r << 16) | (g << 8) | bl;
                }
                return img;
            }
            if ((pi != "MONOCHROME1" && pi != "MONOCHROME2") || spp != 1)
                throw new DicomImagingException("Unsupported photometric interpretation: " + pi + ".");
            double slope = DS(0x00281053) ?? 1, intercept = DS(0x00281052) ?? 0;
            var val = new double[n];
            int shift = high + 1 - stored;
            for (int i = 0; i < n; i++)
            {
                int raw = bytes == 1 ? px[i] : BitConverter.ToUInt16(px, 2 * i);
                int v = (raw >> shift) & ((1 << stored) - 1);
                if (signed && (v & (1 << (stored - 1))) != 0) v -= 1 << stored;
                val[i] = v * slope + intercept;
            }
            double? wc = DS(0x00281050), ww = DS(0x00281051);
            double c, w;
            if (wc.HasValue && ww.HasValue && ww.Value >= 1) { c = wc.Value; w = ww.Value; }
            else
            {
                double min = double.MaxValue, max = double.MinValue;
                foreach (var v in val) { min = Math.Min(min, v); max = Math.Max(max, v); }
                w = max - min + 1; c = min + (max - min) / 2 + 0.5;
            }
            for (int i = 0; i < n; i++)
            {
                // Linear VOI LUT of the DICOM standard (PS3.3 C.11.2.1.2).
                double x = val[i], y;
                if (w <= 1) y = x > c - 0.5 ? 255 : 0;
                else if (x <= c - 0.5 - (w - 1) / 2) y = 0;
                else if (x > c - 0.5 + (w - 1) / 2) y = 255;
                else y = ((x - (c - 0.5)) / (w - 1) + 0.5) * 255;
                int gray = (int)Math.Round(y);
                if (pi == "MONOCHROME1") gray = 255 - gray;
                img.Pixels[i] = unchecked((int)0xFF000000) | (gray << 16) | (gray << 8) | gray;
            }
            return img;
        }
    }
}
