// Stand-in for the ParadoxReader library (not served by any registry): reads Paradox 3.x-7 table
// files (.DB, with memo and BLOb data from the .MB file beside it) for the Paradox parser in
// src/Paradox.cs. Written from that caller and the Paradox table file format; only the members the
// caller uses.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace ParadoxReader
{
    public enum ParadoxFieldTypes : byte
    {
        Alpha = 0x01, Date = 0x02, Short = 0x03, Long = 0x04, Currency = 0x05, Number = 0x06, Logical = 0x09,
        MemoBLOb = 0x0C, BLOb = 0x0D, FmtMemoBLOb = 0x0E, OLE = 0x0F, Graphic = 0x10,
        Time = 0x14, Timestamp = 0x15, AutoInc = 0x16, BCD = 0x17, Bytes = 0x18
    }

    /// <summary>A Paradox file: its header (little-endian), field descriptors and field names.</summary>
    public class ParadoxFile
    {
        public class FieldInfo
        {
            public ParadoxFieldTypes fType;
            public byte fSize; // bytes in the record; for BCD the declared decimals (the value takes 17 bytes)

            internal int Length { get { return fType == ParadoxFieldTypes.BCD ? 17 : fSize; } }
        }

        static ParadoxFile()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        protected readonly string path;
        protected readonly int recordSize, headerSize, blockSize, recordCount, firstBlock;
        protected readonly byte fileType, version;
        protected readonly Encoding encoding;

        public int FieldCount { get; private set; }
        public string[] FieldNames { get; private set; }
        public FieldInfo[] FieldTypes { get; private set; }

        public ParadoxFile(string path)
        {
            this.path = path;
            byte[] h;
            using (var fs = Open(path))
            {
                h = Read(fs, 0, (int)Math.Min(fs.Length, 0x78));
                if (h.Length >= 0x58)
                {
                    headerSize = BitConverter.ToUInt16(h, 2);
                    if (headerSize >= 0x58 && headerSize <= fs.Length)
                        h = Read(fs, 0, headerSize);
                }
            }
            var bad = new InvalidDataException(path + " is not a Paradox table.");
            if (h.Length < 0x58 || h.Length != headerSize)
                throw bad;
            recordSize = BitConverter.ToUInt16(h, 0);
            fileType = h[4];
            blockSize = h[5] * 1024;
            recordCount = BitConverter.ToInt32(h, 6);
            firstBlock = BitConverter.ToUInt16(h, 0x0E);
            FieldCount = BitConverter.ToUInt16(h, 0x21);
            version = h[0x39];
            if ((fileType != 0 && fileType != 2) || !new[] { 1, 2, 3, 4, 8, 16, 32 }.Contains(h[5])
                || version < 3 || version > 0x0C || FieldCount == 0)
                throw bad;

            // Paradox 4 and later add an extended header holding the DOS code page.
            int pos = version >= 5 ? 0x78 : 0x58;
            int codePage = version >= 5 ? BitConverter.ToUInt16(h, 0x6A) : 437;
            try { encoding = Encoding.GetEncoding(codePage); }
            catch (Exception) { encoding = Encoding.Latin1; }

            if (pos + FieldCount * 2 > h.Length)
                throw bad;
            FieldTypes = new FieldInfo[FieldCount];
            for (int i = 0; i < FieldCount; i++, pos += 2)
                FieldTypes[i] = new FieldInfo { fType = (ParadoxFieldTypes)h[pos], fSize = h[pos + 1] };
            if (FieldTypes.Any(f => !Enum.IsDefined(f.fType) || f.Length == 0) || FieldTypes.Sum(f => f.Length) != recordSize)
                throw bad;

            // Table name pointer and one pointer per field name, then the table name, then the
            // zero-terminated field names.
            pos += 4 + 4 * FieldCount + (version >= 0x0C ? 261 : 79);
            FieldNames = new string[FieldCount];
            for (int i = 0; i < FieldCount; i++)
            {
                int end = pos < h.Length ? Array.IndexOf(h, (byte)0, pos) : -1;
                if (end < 0)
                    throw bad;
                FieldNames[i] = encoding.GetString(h, pos, end - pos);
                pos = end + 1;
            }
        }

        internal static FileStream Open(string path)
        {
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        internal static byte[] Read(FileStream fs, long offset, int count)
        {
            var buf = new byte[count];
            fs.Position = offset;
            fs.ReadExactly(buf, 0, count);
            return buf;
        }
    }

    /// <summary>A Paradox table (.DB): its records in the order of the data block chain.</summary>
    public class ParadoxTable : ParadoxFile
    {
        readonly string blobPath;

        public ParadoxTable(string dbFolder, string tableNameWithoutExt)
            : base(Find(dbFolder, tableNameWithoutExt, ".DB"))
        {
            blobPath = Find(dbFolder, tableNameWithoutExt, ".MB");
        }

        // The file names are matched without regard to case, as on Windows.
        static string Find(string folder, string name, string ext)
        {
            var p = Path.Combine(folder, name + ext);
            if (File.Exists(p) || !Directory.Exists(folder))
                return p;
            return Directory.EnumerateFiles(folder)
                .FirstOrDefault(f => string.Equals(Path.GetFileName(f), name + ext, StringComparison.OrdinalIgnoreCase)) ?? p;
        }

        /// <summary>
        /// Walks the data blocks from the first one along their next-block numbers. Each block starts
        /// with the next and previous block numbers and the offset of its last record (negative when
        /// the block is empty).
        /// </summary>
        public IEnumerable<ParadoxRecord> Enumerate()
        {
            using (var fs = Open(path))
            {
                for (int block = firstBlock; block != 0;)
                {
                    var b = Read(fs, headerSize + (long)(block - 1) * blockSize, blockSize);
                    int last = BitConverter.ToInt16(b, 4);
                    for (int off = 6; off <= 6 + last && off + recordSize <= blockSize; off += recordSize)
                        yield return new ParadoxRecord(Decode(b, off));
                    block = BitConverter.ToUInt16(b, 0);
                }
            }
        }

        object[] Decode(byte[] b, int off)
        {
            var values = new object[FieldCount];
            for (int i = 0; i < FieldCount; off += FieldTypes[i].Length, i++)
            {
                var f = FieldTypes[i];
                var d = new byte[f.Length];
                Array.Copy(b, off, d, 0, d.Length);
                if (d.All(x => x == 0))
                    continue; // an empty field
                values[i] = Value(f, d);
            }
            return values;
        }

        // Numbers are stored big-endian with the sign bit flipped, so that they sort as bytes;
        // negative doubles (and BCD values) have every bit inverted instead.
        object Value(FieldInfo f, byte[] d)
        {
            switch (f.fType)
            {
                case ParadoxFieldTypes.Alpha:
                    int n = Array.IndexOf(d, (byte)0);
                    return encoding.GetString(d, 0, n < 0 ? d.Length : n).Trim();
                case ParadoxFieldTypes.Short:
                    d[0] ^= 0x80;
                    return BinaryPrimitives.ReadInt16BigEndian(d);
                case ParadoxFieldTypes.Long:
                case ParadoxFieldTypes.AutoInc:
                    d[0] ^= 0x80;
                    return BinaryPrimitives.ReadInt32BigEndian(d);
                case ParadoxFieldTypes.Date: // days, 1 = 1 January 0001
                    d[0] ^= 0x80;
                    return DateTime.MinValue.AddDays(BinaryPrimitives.ReadInt32BigEndian(d) - 1);
                case ParadoxFieldTypes.Time: // milliseconds since midnight
                    d[0] ^= 0x80;
                    return TimeSpan.FromMilliseconds(BinaryPrimitives.ReadInt32BigEndian(d));
                case ParadoxFieldTypes.Number:
                    return Double(d);
                case ParadoxFieldTypes.Currency:
                    return (decimal)Double(d);
                case ParadoxFieldTypes.Timestamp: // milliseconds, counted in days as Date is
                    return DateTime.MinValue.AddMilliseconds(Double(d) - 86400000);
                case ParadoxFieldTypes.Logical:
                    return (d[0] & 0x7F) != 0;
                case ParadoxFieldTypes.BCD:
                    return Bcd(d);
                case ParadoxFieldTypes.MemoBLOb:
                case ParadoxFieldTypes.FmtMemoBLOb:
                    return encoding.GetString(Blob(d)).TrimEnd('\0');
                case ParadoxFieldTypes.BLOb:
                case ParadoxFieldTypes.OLE:
                case ParadoxFieldTypes.Graphic:
                    return Blob(d);
                default: // Bytes
                    return d;
            }
        }

        static double Double(byte[] d)
        {
            if ((d[0] & 0x80) != 0)
                d[0] ^= 0x80;
            else
                for (int i = 0; i < d.Length; i++)
                    d[i] = (byte)~d[i];
            return BinaryPrimitives.ReadDoubleBigEndian(d);
        }

        // First byte: sign bit (set when positive) and, in its low six bits, how many of the 32
        // digits that follow (one a nibble) come after the decimal point.
        static decimal Bcd(byte[] d)
        {
            bool negative = (d[0] & 0x80) == 0;
            int point = 32 - Math.Min(d[0] & 0x3F, 32);
            var s = new StringBuilder();
            for (int i = 0; i < 32; i++)
            {
                int nibble = (i % 2 == 0 ? d[1 + i / 2] >> 4 : d[1 + i / 2]) & 0x0F;
                s.Append((char)('0' + (negative ? 15 - nibble : nibble)));
            }
            var digits = s.ToString();
            var text = digits.Substring(0, point) + "." + digits.Substring(point).TrimEnd('0');
            return decimal.Parse((negative ? "-" : "") + text.TrimEnd('.'), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Memo and BLOb fields end in a 10-byte pointer into the .MB file (offset, length,
        /// modification number); the bytes before it hold the start of the data. The low byte of the
        /// offset is 0xFF for a blob that has a block of its own (data after a 9-byte header), or else
        /// the slot in a block shared by small blobs (5-byte slots after a 12-byte header, each slot
        /// starting with the data offset in 16-byte units).
        /// </summary>
        byte[] Blob(byte[] d)
        {
            int lead = d.Length - 10;
            uint offset = BitConverter.ToUInt32(d, lead);
            int length = BitConverter.ToInt32(d, lead + 4);
            if (length <= lead || !File.Exists(blobPath))
                return d.Take(Math.Min(Math.Max(length, 0), lead)).ToArray();
            using (var fs = Open(blobPath))
            {
                long block = offset & 0xFFFFFF00;
                int slot = (int)(offset & 0xFF);
                long start = slot == 0xFF ? block + 9 : block + Read(fs, block + 12 + slot * 5, 1)[0] * 16;
                return Read(fs, start, length);
            }
        }
    }

    public class ParadoxRecord
    {
        internal ParadoxRecord(object[] values)
        {
            DataValues = values;
        }

        /// <summary>One value a field, null for an empty field.</summary>
        public object[] DataValues { get; private set; }
    }
}
