/*
 * Loads and saves dBase/FoxPro .dbf tables held wholly in memory. DbfFile keeps the field list and
 * the record list. Read clears both and parses the header and field descriptors. It then decodes
 * each live record field by field through the encoder EncoderFactory gives for the field's type,
 * passing the whole memo file along. Write derives the header and record lengths from Fields and
 * asks the same encoders for each field's bytes; DateTimeEncoder is one such encoder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using dBASE.NET.Encoders;

namespace dBASE.NET
{
    /// <summary>
    /// Encodes one value into the bytes of a field, and decodes it back.
    /// </summary>
    public interface IEncoder
    {
        /// <summary>
        /// Gets the field so it can size its output to Length and Precision; Write space-pads a
        /// short or null result and cuts a long one to Length.
        /// </summary>
        byte[] Encode(DbfField field, object data, Encoding encoding);
        /// <summary>
        /// buffer holds one field's bytes; memoData is the whole memo file, null when Read found
        /// none beside the table.
        /// </summary>
        object Decode(byte[] buffer, byte[] memoData, Encoding encoding);
    }

    /// <summary>
    /// The field types, valued by the xBase type letter stored in the field descriptor.
    /// </summary>
    public enum DbfFieldType
    {
        Character = 'C', Currency = 'Y', Numeric = 'N', Float = 'F', Date = 'D', DateTime = 'T', Double = 'B',
        Integer = 'I', Logical = 'L', NullFlags = '0', General = 'G', Memo = 'M', Picture = 'P'
    }

    /// <summary>
    /// The version byte that starts a .dbf file.
    /// </summary>
    public enum DbfVersion
    {
        FoxBaseDBase3NoMemo = 0x03, VisualFoxPro = 0x30, VisualFoxProWithAutoIncrement = 0x31,
        FoxBaseDBase3WithMemo = 0x83, FoxPro2WithMemo = 0xF5
    }

    public class DbfField
    {
        public DbfField(string name, DbfFieldType type, byte length, byte precision)
        {
            Name = name;
            Type = type;
            Length = length;
            Precision = precision;
        }

        public string Name { get; }
        public DbfFieldType Type { get; }
        public byte Length { get; }
        public byte Precision { get; }
        /// <summary>A blank field: Length spaces.</summary>
        public string DefaultValue { get { return new string(' ', Length); } }
    }

    public class DbfRecord
    {
        /// <summary>
        /// Holds one null per field present at construction; a field added to the table later gets
        /// no slot in this record.
        /// </summary>
        internal DbfRecord(List<DbfField> fields)
        {
            Data = new List<object>();
            foreach (DbfField f in fields) { Data.Add(null); }
        }

        /// <summary>One value per field, decoded by the field type's encoder.</summary>
        public List<object> Data { get; }

        public object this[int index] { get { return Data[index]; } }
    }

    /// <summary>
    /// A whole .dbf table in memory: Read loads the header, the field descriptors, the records that
    /// are not marked deleted, and the .dbt/.fpt memo file beside it if there is one; Write saves
    /// the table in the given version.
    /// </summary>
    public class DbfFile
    {
        private Encoding encoding;

        public DbfFile(Encoding encoding)
        {
            this.encoding = encoding;
            Fields = new List<DbfField>();
            Records = new List<DbfRecord>();
        }

        public List<DbfField> Fields { get; }
        public List<DbfRecord> Records { get; }

        public DbfRecord CreateRecord()
        {
            // Define all Fields first: Write indexes rec.Data for every current field, so a record
            // made with fewer fields throws when written.
            DbfRecord r = new DbfRecord(Fields);
            Records.Add(r);
            return r;
        }

        public void Read(string path)
        {
            Fields.Clear();
            Records.Clear();
            byte[] memo = null;
            // The first memo file that exists with the table's name is read whole; on a
            // case-insensitive file system the lower-case extensions match first.
            foreach (string ext in new[] { ".dbt", ".fpt", ".DBT", ".FPT" })
            {
                string mp = Path.ChangeExtension(path, ext);
                if (File.Exists(mp)) { memo = File.ReadAllBytes(mp); break; }
            }
            using (BinaryReader r = new BinaryReader(File.OpenRead(path)))
            {
                // The fixed 32-byte header gives the record count at offset 4, the header length
                // at 8 and the record length at 10.
                byte[] h = r.ReadBytes(32);
                if (h.Length < 32) { throw new InvalidDataException("Not a dBase file: the header is shorter than 32 bytes."); }
                int count = BitConverter.ToInt32(h, 4);
                int headerLength = BitConverter.ToUInt16(h, 8);
                int recordLength = BitConverter.ToUInt16(h, 10);
                byte[] d;
                // Descriptors are read as one byte and then 31, so the 0x0D byte that ends the
                // list is seen before a descriptor is taken; end of file or a short descriptor
                // also stops the loop.
                while ((d = r.ReadBytes(1)).Length == 1 && d[0] != 0x0D)
                {
                    byte[] fd = r.ReadBytes(31);
                    if (fd.Length < 31) { break; }
                    // The name is descriptor bytes 0-10 (d[0] plus fd[0..9]), cut at the first
                    // zero byte and trimmed; fd is one byte behind, so fd[10] is the type, fd[15]
                    // the length and fd[16] the precision.
                    string name = (char)d[0] + Encoding.ASCII.GetString(fd, 0, 10);
                    int z = name.IndexOf('\0');
                    if (z >= 0) { name = name.Substring(0, z); }
                    Fields.Add(new DbfField(name.Trim(), (DbfFieldType)fd[10], fd[15], fd[16]));
                }
                // Seeking to headerLength skips anything after the descriptors, such as the
                // 263-byte block Write adds for Visual FoxPro.
                r.BaseStream.Seek(headerLength, SeekOrigin.Begin);
                // At most count records are read; a short read or a 0x1A first byte ends the table
                // early.
                for (int n = 0; n < count; n++)
                {
                    byte[] rec = r.ReadBytes(recordLength);
                    if (rec.Length < recordLength || rec[0] == 0x1A) { break; }
                    // Skipped rows leave no entry, so an index in Records can be lower than the
                    // row's place in the file.
                    if (rec[0] == (byte)'*') { continue; }
                    DbfRecord record = new DbfRecord(Fields);
                    // Field data start after the flag byte, in descriptor order; descriptor
                    // lengths that add up to more than recordLength make Array.Copy throw.
                    int pos = 1;
                    for (int i = 0; i < Fields.Count; i++)
                    {
                        byte[] buf = new byte[Fields[i].Length];
                        Array.Copy(rec, pos, buf, 0, buf.Length);
                        pos += buf.Length;
                        record.Data[i] = EncoderFactory.GetEncoder(Fields[i].Type).Decode(buf, memo, encoding);
                    }
                    Records.Add(record);
                }
            }
        }

        public void Write(string path, DbfVersion version)
        {
            // Visual FoxPro headers carry a 263-byte backlink area after the field descriptors.
            bool vfp = version == DbfVersion.VisualFoxPro || version == DbfVersion.VisualFoxProWithAutoIncrement;
            // With three fields: 32 + 96 + 1 = 129 bytes, or 392 for Visual FoxPro; the 1 is the
            // 0x0D byte written after the descriptors.
            int headerLength = 32 + 32 * Fields.Count + 1 + (vfp ? 263 : 0);
            int recordLength = 1;
            foreach (DbfField f in Fields) { recordLength += f.Length; }
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                DateTime now = DateTime.Now;
                // Header: version, year minus 1900, month, day, a 4-byte record count, two 2-byte
                // lengths and 20 zero bytes, 32 bytes in all.
                w.Write((byte)version);
                w.Write((byte)(now.Year - 1900)); w.Write((byte)now.Month); w.Write((byte)now.Day);
                w.Write(Records.Count);
                w.Write((ushort)headerLength);
                w.Write((ushort)recordLength);
                w.Write(new byte[20]);
                int pos = 1;
                foreach (DbfField f in Fields)
                {
                    byte[] name = new byte[11];
                    // Up to 11 ASCII bytes, zero-padded; longer names are cut to 11, and an
                    // 11-character name has no zero byte, which Read accepts.
                    Encoding.ASCII.GetBytes(f.Name, 0, Math.Min(f.Name.Length, 11), name, 0);
                    w.Write(name);
                    w.Write((byte)f.Type);
                    // After name and type come the field's offset in the record (4 bytes), length,
                    // precision and 14 zero bytes, totalling 32; pos starts at 1 to pass the flag
                    // byte.
                    w.Write(pos);
                    w.Write(f.Length);
                    w.Write(f.Precision);
                    w.Write(new byte[14]);
                    pos += f.Length;
                }
                w.Write((byte)0x0D);
                if (vfp) { w.Write(new byte[263]); }
                foreach (DbfRecord rec in Records)
                {
                    // Every record is written with a space flag, never the '*' that Read skips.
                    w.Write((byte)' ');
                    for (int i = 0; i < Fields.Count; i++)
                    {
                        // Each field takes exactly its Length bytes, blank-filled when the encoder
                        // gives fewer.
                        byte[] field = new byte[Fields[i].Length];
                        for (int k = 0; k < field.Length; k++) { field[k] = (byte)' '; }
                        byte[] b = EncoderFactory.GetEncoder(Fields[i].Type).Encode(Fields[i], rec.Data[i], encoding);
                        if (b != null) { Array.Copy(b, field, Math.Min(b.Length, field.Length)); }
                        w.Write(field);
                    }
                }
                w.Write((byte)0x1A);
            }
        }
    }
}

namespace dBASE.NET.Encoders
{
    /// <summary>
    /// Visual FoxPro DateTime: a 4-byte Julian day number and 4 bytes of milliseconds since
    /// midnight, both little-endian.
    /// </summary>
    internal class DateTimeEncoder : IEncoder
    {
        /// <summary>
        /// Julian day of the 1970 base date used below; added to the whole days since that base it
        /// gives the stored day.
        /// </summary>
        private const int JulianDayOf1970 = 2440588;
        private static DateTimeEncoder instance;

        private DateTimeEncoder() { }

        public static DateTimeEncoder Instance
        {
            get { return DateTimeEncoder.instance ?? (DateTimeEncoder.instance = new DateTimeEncoder()); }
        }

        public byte[] Encode(DbfField field, object data, Encoding encoding)
        {
            byte[] ret = new byte[8];
            // Data that is not a DateTime, null included, leaves all 8 bytes zero, which Decode
            // turns back into null.
            if (data is DateTime)
            {
                DateTime dt = (DateTime)data;
                // dt.Date drops the time, so the difference is whole days; the base day itself
                // stores 2440588 and each later day one more.
                int day = (int)(dt.Date - new DateTime(1970, 1, 1)).TotalDays + JulianDayOf1970;
                BitConverter.GetBytes(day).CopyTo(ret, 0);
                // Whole milliseconds since midnight, with fractions cut off: 12:30 gives
                // 45,000,000.
                BitConverter.GetBytes((int)dt.TimeOfDay.TotalMilliseconds).CopyTo(ret, 4);
            }
            return ret;
        }

        public object Decode(byte[] buffer, byte[] memoData, Encoding encoding)
        {
            int day = BitConverter.ToInt32(buffer, 0);
            int ms = BitConverter.ToInt32(buffer, 4);
            // A blank field holds zeros (or spaces in some writers).
            if (day == 0 || day == 0x20202020) { return null; }
            return new DateTime(1970, 1, 1).AddDays(day - JulianDayOf1970).AddMilliseconds(ms);
        }
    }
}
