using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

/// <summary>
/// The header of a dBase III table: version, date of last update, record count, header and record
/// lengths, and one 32-byte descriptor per column, closed by 0x0D.
/// </summary>
public class DbfHeader
{
    private List<DbfColumn> _fields = new List<DbfColumn>();
    // Raw field widths as stored in the file; they can differ from DbfColumn.Length, which fixes
    // the width of some types (a FoxPro memo pointer is 4 bytes, DbfColumn says 10).
    private List<int> _widths = new List<int>();
    internal Encoding Encoding;
    internal byte Version = 0x03;
    internal int RecordCount;
    internal int HeaderLength { get { return _headerLength > 0 ? _headerLength : 32 + 32 * _fields.Count + 1; } }
    internal int RecordLength { get { return _recordLength; } }
    private int _headerLength, _recordLength = 1; // the deletion flag takes the first byte

    internal DbfHeader(Encoding enc) { Encoding = enc; }

    public int ColumnCount { get { return _fields.Count; } }

    public DbfColumn this[int i] { get { return _fields[i]; } }

    internal int Width(int i) { return _widths[i]; }

    public void AddColumn(DbfColumn c)
    {
        c._dataAddress = _recordLength;
        _fields.Add(c);
        _widths.Add(c.Length);
        _recordLength += c.Length;
    }

    internal void Write(Stream s)
    {
        byte[] h = new byte[HeaderLength];
        DateTime now = DateTime.Now;
        h[0] = Version;
        h[1] = (byte)(now.Year - 1900); h[2] = (byte)now.Month; h[3] = (byte)now.Day;
        BitConverter.GetBytes(RecordCount).CopyTo(h, 4);
        BitConverter.GetBytes((ushort)HeaderLength).CopyTo(h, 8);
        BitConverter.GetBytes((ushort)RecordLength).CopyTo(h, 10);
        for (int i = 0; i < _fields.Count; i++)
        {
            int p = 32 + 32 * i;
            DbfColumn c = _fields[i];
            Encoding.ASCII.GetBytes(c.Name).CopyTo(h, p);
            h[p + 11] = (byte)c.ColumnTypeChar;
            BitConverter.GetBytes(c.DataAddress).CopyTo(h, p + 12);
            h[p + 16] = (byte)(c.Length & 0xFF);
            // Character fields wider than 255 keep the high byte of the width in the decimal count.
            h[p + 17] = (byte)(c.ColumnType == DbfColumn.DbfColumnType.Character ? c.Length >> 8 : c.DecimalCount);
        }
        h[32 + 32 * _fields.Count] = 0x0D;
        s.Seek(0, SeekOrigin.Begin);
        s.Write(h, 0, h.Length);
    }

    internal static DbfHeader Read(Stream s, Encoding enc)
    {
        DbfHeader h = new DbfHeader(enc);
        byte[] b = new byte[32];
        s.Seek(0, SeekOrigin.Begin);
        if (s.Read(b, 0, 32) < 32) { throw new InvalidDataException("Not a dBase file: the header is shorter than 32 bytes."); }
        h.Version = b[0];
        h.RecordCount = BitConverter.ToInt32(b, 4);
        h._headerLength = BitConverter.ToUInt16(b, 8);
        int recordLength = BitConverter.ToUInt16(b, 10);
        while (s.Read(b, 0, 1) == 1 && b[0] != 0x0D)
        {
            if (s.Read(b, 1, 31) < 31) { break; }
            string name = Encoding.ASCII.GetString(b, 0, 11);
            int z = name.IndexOf('\0');
            if (z >= 0) { name = name.Substring(0, z); }
            int width = b[16], dec = b[17];
            char type = (char)b[11];
            if (type == 'C') { width += dec << 8; dec = 0; }
            int addr = h._recordLength;
            h._fields.Add(new DbfColumn(name.Trim(), DbfColumn.GetDbaseType(type), width, dec, addr));
            h._widths.Add(width);
            h._recordLength += width;
        }
        h._recordLength = recordLength;
        return h;
    }
}

/// <summary>
/// One record of a dBase table: the deletion flag and the fixed-width text of every column, as
/// stored in the file. Values are read and set as strings.
/// </summary>
public class DbfRecord
{
    private DbfHeader _header;
    internal byte[] Data;

    public DbfRecord(DbfHeader header)
    {
        _header = header;
        Data = new byte[header.RecordLength];
        for (int i = 0; i < Data.Length; i++) { Data[i] = (byte)' '; }
    }

    /// <summary>
    /// When false, a number with more decimals than its column holds throws
    /// DbfDataTruncateException; when true the extra decimals are cut off.
    /// </summary>
    public bool AllowDecimalTruncate { get; set; }

    public bool IsDeleted { get { return Data[0] == (byte)'*'; } }

    public int ColumnCount { get { return _header.ColumnCount; } }

    public DbfColumn Column(int i) { return _header[i]; }

    /// <summary>
    /// The raw field text (Character values keep their padding); an Integer column gives its
    /// 4-byte binary value as decimal text.
    /// </summary>
    public string this[int i]
    {
        get
        {
            DbfColumn c = _header[i];
            if (c.ColumnType == DbfColumn.DbfColumnType.Integer)
            {
                return BitConverter.ToInt32(Data, c.DataAddress).ToString(CultureInfo.InvariantCulture);
            }
            return _header.Encoding.GetString(Data, c.DataAddress, _header.Width(i));
        }
        set
        {
            DbfColumn c = _header[i];
            int width = _header.Width(i);
            string v = value ?? "";
            if (c.ColumnType == DbfColumn.DbfColumnType.Integer)
            {
                int n = v.Trim().Length == 0 ? 0 : int.Parse(v.Trim(), CultureInfo.InvariantCulture);
                BitConverter.GetBytes(n).CopyTo(Data, c.DataAddress);
                return;
            }
            bool number = c.ColumnType == DbfColumn.DbfColumnType.Number || c.ColumnType == DbfColumn.DbfColumnType.Float;
            if (number)
            {
                v = v.Trim();
                int dot = v.IndexOf('.');
                if (dot >= 0 && v.Length - dot - 1 > c.DecimalCount)
                {
                    if (!AllowDecimalTruncate)
                    {
                        throw new DbfDataTruncateException("Value not set. Decimal places of '" + v + "' exceed the " + c.DecimalCount + " allowed in column " + c.Name + ".");
                    }
                    v = v.Substring(0, c.DecimalCount > 0 ? dot + 1 + c.DecimalCount : dot);
                }
            }
            byte[] b = _header.Encoding.GetBytes(v);
            if (b.Length > width)
            {
                throw new DbfDataTruncateException("Value not set. '" + v + "' does not fit the " + width + " bytes of column " + c.Name + ".");
            }
            // Numbers are right-aligned, everything else left-aligned, padded with spaces.
            int start = number ? width - b.Length : 0;
            for (int k = 0; k < width; k++) { Data[c.DataAddress + k] = (byte)' '; }
            Array.Copy(b, 0, Data, c.DataAddress + start, b.Length);
        }
    }

    /// <summary>A Date column holds yyyyMMdd.</summary>
    public DateTime GetDateValue(int i)
    {
        return DateTime.ParseExact(this[i], "yyyyMMdd", CultureInfo.InvariantCulture);
    }
}

/// <summary>
/// A dBase III (.dbf) table file: Open reads the header of an existing file (FileMode.Open) or
/// starts a new table (any other mode); records are appended with Write and read in order with
/// ReadNext. Close writes the final header and the end-of-file mark.
/// </summary>
public class DbfFile
{
    private Encoding _enc;
    private Stream _stream;
    private int _readIndex;
    private DbfHeader _header;

    public DbfFile(Encoding enc)
    {
        _enc = enc;
        _header = new DbfHeader(enc);
    }

    public DbfHeader Header { get { return _header; } }

    public void Open(string path, FileMode mode)
    {
        _stream = new FileStream(path, mode, mode == FileMode.Open ? FileAccess.Read : FileAccess.ReadWrite);
        _readIndex = 0;
        if (mode == FileMode.Open) { _header = DbfHeader.Read(_stream, _enc); }
        else { _stream.SetLength(0); }
    }

    /// <summary>Appends the record after the last one.</summary>
    public void Write(DbfRecord rec)
    {
        if (_header.RecordCount == 0) { WriteHeader(); }
        _stream.Seek(_header.HeaderLength + (long)_header.RecordCount * _header.RecordLength, SeekOrigin.Begin);
        _stream.Write(rec.Data, 0, rec.Data.Length);
        _header.RecordCount++;
    }

    public void WriteHeader()
    {
        _header.Write(_stream);
    }

    public bool ReadNext(DbfRecord rec)
    {
        if (_readIndex >= _header.RecordCount) { return false; }
        _stream.Seek(_header.HeaderLength + (long)_readIndex * _header.RecordLength, SeekOrigin.Begin);
        int n = 0, got;
        while (n < rec.Data.Length && (got = _stream.Read(rec.Data, n, rec.Data.Length - n)) > 0) { n += got; }
        if (n < rec.Data.Length || rec.Data[0] == 0x1A) { return false; }
        _readIndex++;
        return true;
    }

    public void Close()
    {
        if (_stream == null) { return; }
        if (_stream.CanWrite)
        {
            WriteHeader();
            _stream.Seek(_header.HeaderLength + (long)_header.RecordCount * _header.RecordLength, SeekOrigin.Begin);
            _stream.WriteByte(0x1A);
            _stream.SetLength(_stream.Position);
        }
        _stream.Dispose();
        _stream = null;
    }
}
