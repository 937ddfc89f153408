using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace dBASE.NET
{
    /// <summary>
    /// Reads and writes one table per .dbf file. Column names are cut to the dBASE name limit,
    /// widths come from the longest value, and types come from the table schema.
    /// </summary>
    public class DbfNet : IWriter
    {
        private Manager m;
        System.Text.StringBuilder log;
        Gen g;
        /// <summary>
        /// Only names longer than this are cut.
        /// </summary>
        const int maxName = 11;
        /// <summary>
        /// 254 is the widest Character field that dBASE allows.
        /// </summary>
        const byte max = 254;
        public DbfNet(Manager man)
        {
            log = new System.Text.StringBuilder();
            m = man;
            g = new Gen();
        }
        public bool SupportManyTablesInOneFile { get { return false; } }
        public bool OkToSaveAllInOneFile(Dset data)
        {
            return true;
        }
        private List<Dictionary<string, string>> MakeSureHeadersAreLessThanMax(List<Dictionary<string, string>> table)
        {
            List<Dictionary<string, string>> data = new List<Dictionary<string, string>>();
            Dictionary<string, string> mapHeaders = new Dictionary<string, string>();
            int uniqueId = 0;
            foreach (Dictionary<string, string> row in table)
            {
                int n = 0;
                foreach (string k in row.Keys)
                {
                    // A key keeps the name it got at its first appearance. n is its position in
                    // the row where it first appeared, not a column index shared across rows.
                    if (mapHeaders.ContainsKey(k) == false)
                    {
                        string s = g.MakeValName(n, k, "Col");
                        // Only names longer than 11 characters are cut, and the counter advances
                        // only when a name is cut.
                        if (k.Length > maxName)
                        {
                            int ln = $"{uniqueId}".Length;
                            // A cut name is the first 10 - d characters of the key plus the
                            // counter, where d is the counter's digit count, so it is always 10
                            // characters and differs from every other cut name. Example:
                            // "CustomerAccountName" with counter 0 becomes "CustomerA0", and with
                            // counter 12 it becomes "Customer12".
                            s = k.Substring(0, maxName - 1 - ln) + uniqueId;
                            uniqueId++;
                        }
                        mapHeaders[k] = s;
                    }
                    n++;
                }
            }
            // Each output row holds every key of the table, renamed and in the same order. Keys
            // the row lacks are filled with blanks.
            foreach (Dictionary<string, string> row in table)
            {
                Dictionary<string, string> row2 = new Dictionary<string, string>();
                foreach (string k in mapHeaders.Keys)
                {
                    string s = mapHeaders[k];
                    row2[s] = row.ContainsKey(k) ? row[k] : "";
                }
                data.Add(row2);
            }
            return data;
        }
        public void WriteData(string filename, Tbl t)
        {
            m.RunSafe(() =>
            {
                List<Dictionary<string, string>> table = t.data;
                List<Dictionary<string, string>> data = MakeSureHeadersAreLessThanMax(table);
                Assertions.IsTrue(data.Count > 0, "No data converted from input files.");
                DbfFile dbf = new DbfFile(Encoding.UTF8);
                List<string> cols = new List<string>();
                Dictionary<string, int> mx = g.MaxLen(data);
                // Field names and their order come from the first row only. cols records that
                // order so that field index i and cols[i] always name the same column.
                foreach (string k in data[0].Keys)
                {
                    // A column whose values are all empty still gets width 1, so no field is
                    // declared with width 0.
                    int v = mx[k] > 0 ? mx[k] : 1;
                    dbf.Fields.Add(CreateColumn(k, t, v));
                    cols.Add(k);
                }
                foreach (var row in data)
                {
                    DbfRecord orec = dbf.CreateRecord();
                    for (int i = 0; i < row.Count; i++)
                    {
                        string v = row[cols[i]];
                        v = g.StripUnicode(v);
                        if (v.Length > max) { v = v.Substring(0, max); }
                        AddValue(orec, dbf, i, v);
                    }
                }

                dbf.Write(filename, DbfVersion.VisualFoxPro);
            });
        }
        /// <summary>
        /// Convert value to proper type string
        /// </summary>
        /// <param name="orec"></param>
        /// <param name="odbf"></param>
        /// <param name="i"></param>
        /// <param name="v"></param>
        private void AddValue(DbfRecord orec, DbfFile odbf, int i, string v)
        {
            // Stores v in column i as the object type that column's encoder unboxes: float for
            // Currency, int for Integer, bool for Logical. When parsing fails the cell is not
            // assigned and keeps whatever CreateRecord put there. Numbers and dates are parsed
            // with the current culture.
            float ff;
            DateTime dt = new DateTime();
            m.RunSafe(() =>
            {
                DbfFieldType t = odbf.Fields[i].Type;
                
                switch (t)
                {
                    case DbfFieldType.Character:
                        orec.Data[i] = v;
                        break;
                    case DbfFieldType.Currency:
                        if (float.TryParse(v, out ff))
                        {
                            orec.Data[i] = ff;
                        }
                        break;
                    case DbfFieldType.Numeric:
                        // Numeric fields made by CreateColumn always carry 2 decimals, so they
                        // take the double branch.
                        if (odbf.Fields[i].Precision > 0)
                        {
                            if (double.TryParse(v, out double d))
                            {
                                orec.Data[i] = d;
                            }
                        }
                        else
                        {
                            if (int.TryParse(v, out int dd))
                            {
                                orec.Data[i] = dd;
                            }
                        }
                        break;
                    case DbfFieldType.Float:
                        if (float.TryParse(v, out ff))
                        {
                            orec.Data[i] = ff;
                        }
                        break;
                    case DbfFieldType.Date:
                        if (DateTime.TryParse(v, out dt))
                        {
                            orec.Data[i] = dt;
                        }
                        break;
                    case DbfFieldType.DateTime:
                        if (DateTime.TryParse(v, out dt))
                        {
                            orec.Data[i] = dt;
                        }
                        break;
                    case DbfFieldType.Double:
                        if (float.TryParse(v, out ff))
                        {
                            orec.Data[i] = ff;
                        }
                        break;
                    case DbfFieldType.Integer:
                        if (int.TryParse(v, out int ii))
                        {
                            orec.Data[i] = ii;
                        }
                        break;
                    case DbfFieldType.Logical:
                        // bool.TryParse accepts only "True" or "False" in any letter case, so
                        // values such as "Y", "T" or "1" leave the cell unassigned.
                        if (Boolean.TryParse(v, out bool bb))
                        {
                            orec.Data[i] = bb;
                        }
                        break;
                    case DbfFieldType.NullFlags:
                    case DbfFieldType.General:
                    case DbfFieldType.Memo:
                    case DbfFieldType.Picture:
                        Logger.LogWeb(10, $"Cannot identify column:{t}");
                        break;
                    default:
                        Logger.LogWeb(10, $"Cannot identify column:{t}");
                        break;
                }
            });
        }
        public DbfField CreateColumn(string name, Tbl t, int ln)
        {
            // Every column starts as a Character field as wide as its longest value, capped at
            // 254. The schema below may replace it. Example: a longest value of 300 characters
            // gives width 254.
            DbfField ret = new DbfField(name, DbfFieldType.Character, ln > max ? max : (byte)ln, 0);
            m.RunSafe(() =>
            {
                // A column missing from the schema, or typed as Object, DBNull or Empty, keeps the
                // Character field.
                if (t.Schema.ContainsKey(name))
                {
                    ColumnSchema sc = t.Schema[name];
                    switch (Type.GetTypeCode(sc.DataType))
                    {
                        case TypeCode.Empty:
                        case TypeCode.Object:
                        case TypeCode.DBNull:
                            break;
                        case TypeCode.Boolean:
                            ret = new DbfField(name, DbfFieldType.Logical, 1, 0);
                            break;
                        case TypeCode.Char:
                            ret = new DbfField(name, DbfFieldType.Character, 1, 0);
                            break;
                        case TypeCode.SByte:
                        case TypeCode.Byte:
                        case TypeCode.Int16:
                        case TypeCode.UInt16:
                        case TypeCode.Int32:
                        case TypeCode.UInt32:
                        case TypeCode.Int64:
                        case TypeCode.UInt64:
                        case TypeCode.Single:
                            // Every integer type and float become Numeric, 12 wide with 2
                            // decimals. AddValue therefore writes them as doubles, and
                            // NumericEncoder writes 5 as "5.00".
                            ret = new DbfField(name, DbfFieldType.Numeric, 12, 2);
                            break;
                        case TypeCode.Double:
                        case TypeCode.Decimal:
                            ret = new DbfField(name, DbfFieldType.Numeric, 12, 2);
                            break;
                        case TypeCode.DateTime:
                            // dBase dates are the 8 characters of yyyyMMdd.
                            ret = new DbfField(name, DbfFieldType.Date, 8, 0);
                            break;
                        case TypeCode.String:
                            ret = new DbfField(name, DbfFieldType.Character, ln > max ? max : (byte)ln, 0);
                            break;
                        default:
                            Logger.LogWeb(5,"Dbf::CreateColumn::not recognised type:"+sc.ToString());
                            break;
                    }
                }
            });
            return ret;
        }
        public List<Dictionary<string, string>> ReadData(string fs)
        {
            return ReadTable(fs).data;
        }
        public Tbl ReadTable(string fs)
        {
            Tbl ret = new Tbl(Path.GetFileNameWithoutExtension(fs));
            DbfFile dbf = new DbfFile(Encoding.UTF8);
            dbf.Read(fs);
            List<string> cols = new List<string>();
            for (int n = 0; n < dbf.Fields.Count; n++)
            {
                string k = dbf.Fields[n].Name;
                if (dbf.Fields[n].Type != DbfFieldType.Memo)
                {
                    cols.Add(k);
                }
                else
                {
                    // The Memo field is still added so that cols stays aligned with dbf.Fields,
                    // which the record loop indexes by position. Only the warning is logged.
                    cols.Add(k);
                    log.AppendLine($"WARNING: Excluding Binary/Memo field '{k}'");
                }
                ret.Schema[k] = new ColumnSchema(k, "".GetType(), 0);
                // Integer and Float map to decimal, Numeric to int, Date to DateTime and Logical
                // to bool. Every other type keeps the string schema set just above.
                switch (dbf.Fields[n].Type)
                {
                    case DbfFieldType.Character: continue;
                    case DbfFieldType.Memo: continue;
                    case DbfFieldType.Integer: ret.Schema[k] = new ColumnSchema(k, decimal.Zero.GetType(), 0); continue;
                    case DbfFieldType.Logical: ret.Schema[k] = new ColumnSchema(k, false.GetType(), 0); continue;
                    case DbfFieldType.Date: ret.Schema[k] = new ColumnSchema(k, DateTime.UtcNow.GetType(), 0); continue;
                    case DbfFieldType.Numeric: ret.Schema[k] = new ColumnSchema(k, 0.GetType(), 0); continue;
                    case DbfFieldType.Float: ret.Schema[k] = new ColumnSchema(k, decimal.Zero.GetType(), 0); continue;
                }
                ret.Schema[k] = new ColumnSchema(k, "".GetType(), 0);
            }
            foreach (var row in dbf.Records)
            {
                Dictionary<string, string> ds = new Dictionary<string, string>();
                for (int i = 0; i < dbf.Fields.Count; i++)
                {
                    string value = string.Empty;
                    // A null value formats as an empty string. Numbers and dates are formatted
                    // with the current culture.
                    value = string.Format("{0}", row[i]).Trim();
                    // Dictionary.Add throws if two fields share a name.
                    ds.Add(cols[i], value);
                }
                ret.data.Add(ds);
            }
            return ret;
        }
        /// <summary>
        /// Currency and Double are not counted as numeric.
        /// </summary>
        public bool IsNumeric(DbfFieldType t)
        {
            return t == DbfFieldType.Integer || t == DbfFieldType.Float || t == DbfFieldType.Numeric;
        }

        public string Log()
        {
            return log.ToString();
        }
        /// <summary>
        /// Strips redundant zeros from a number held as text. Without a decimal point only leading
        /// zeros go: "007" becomes "7", "100" stays "100" and "000" becomes "0". With a point both
        /// ends are trimmed: "00.500" becomes "0.5", "12.00" becomes "12" and "0.0" becomes "0".
        /// Null or empty input gives an empty string.
        /// </summary>
        public static string FormatNumber(string sNumber)
        {
            if (sNumber == null || sNumber == "")
                return "";

            // Without a point, trailing zeros are significant, so only the start is trimmed.
            // Surrounding whitespace is not removed on this path.
            if (sNumber.IndexOf('.') == -1)
            {
                sNumber = sNumber.TrimStart("0".ToCharArray());
                if (sNumber == "")
                    sNumber = "0";
                return sNumber;
            }

            // trim all leading and trailing zeros
            string sTrimmed = sNumber;
            // Trimming stops at the point, so the zeros of an integer part survive: "100.0"
            // becomes "100." and then "100".
            sTrimmed = sTrimmed.Trim().Trim("0".ToCharArray());

            // chop trailing decimal point
            if (sTrimmed != "" && sTrimmed[sTrimmed.Length - 1] == '.')
                sTrimmed = sTrimmed.Substring(0, sTrimmed.Length - 1);

            // add lead zero
            if (sTrimmed.Length > 0 && sTrimmed[0] == '.')
                sTrimmed = "0" + sTrimmed;
            if (sTrimmed == "")
            {
                sTrimmed = "0";
            }

            return sTrimmed;
        }
        /// <summary>
        /// With a single table, or with AllAsOneFile set, only ds.tables[0] is written, to
        /// wp.filename. Otherwise each non-empty table goes to its own file in wp.foldername, named
        /// after the table plus "_" + g.tag + ".dbf".
        /// </summary>
        public string Save(Dset ds, WriterOptions wp)
        {
            Assertions.IsTrue(ds.tables.Count > 0, "No data converted from input files.");
            string s = string.Empty;
            if (wp.AllAsOneFile || ds.tables.Count == 1)
            {
                // The single-file branch requires the first table to have rows. The folder branch
                // skips empty tables and reports them.
                Assertions.IsTrue(ds.tables[0].data.Count > 0, "No data converted from input files.");
                WriteData(wp.filename, ds.tables[0]);
                s = "\r\nSaved into " + wp.filename;
            }
            else
            {
                Assertions.NonEmptyString(wp.foldername, "Please select output folder for result files.");
                Gen g = new Gen();
                string tag = "_" + g.tag + ".dbf";
                s += "\r\nFiles saved into " + wp.foldername;
                foreach (Tbl t in ds.tables)
                {
                    if (t.data.Count > 0)
                    {
                        WriteData(wp.foldername + "\\" + t.name + tag, t);
                        s += "\r\nCreated " + t.name + tag;
                    }
                    else
                    {
                        s += "\r\nSkipped empty table  " + t.name;
                    }
                }
            }
            return s;
        }

    }
}
namespace dBASE.NET.Encoders
{
    /// <summary>
    /// Defines the contract of encoding and decoding a specific type of value.
    /// </summary>
    internal class CharacterEncoder : IEncoder
    {
        private static CharacterEncoder instance;

        private CharacterEncoder() { }

        /// <summary>
        /// Gets the singleton instance of the <see cref="CharacterEncoder"/> class.
        /// </summary>
        public static CharacterEncoder Instance
        {
            get { return CharacterEncoder.instance ?? (CharacterEncoder.instance = new CharacterEncoder()); }
        }

        /// <summary>
        /// Encode a specific object as <see cref="System.String"/>.
        /// </summary>
        /// <param name="field">The current <see cref="DbfField"/>.</param>
        /// <param name="data">Data that should be encoded.</param>
        /// <param name="encoding">The encoding of the DBF file.</param>
        /// <returns>The <see cref="System.String"/> representation of the data.</returns>
        public byte[] Encode(DbfField field, object data, Encoding encoding)
        {
            string value = data != null ? data.ToString() : null;

            if (string.IsNullOrEmpty(value))
            {
                value = field.DefaultValue;
            }
            else
            {
                // Text is cut or right-padded to exactly field.Length characters. With length 5,
                // "ab" becomes "ab   " and "abcdefg" becomes "abcde". Null or empty input writes
                // field.DefaultValue without padding.
                value = value.Length > field.Length
                    ? value.Substring(0, field.Length)
                    : value.PadRight(field.Length, ' ');
            }

            // The length counts characters, so the byte count equals field.Length only when each
            // character encodes to a single byte.
            return encoding.GetBytes(value);
        }

        /// <summary>
        /// Decode a specific object from a <see cref="System.String" />.
        /// </summary>
        /// <param name="buffer">The raw DBF data.</param>
        /// <param name="memoData">This argument is not used for the decoder.</param>
        /// <param name="encoding">The encoding of the DBF file.</param>
        /// <returns>
        /// A <see cref="System.String" /> that represents the decoded value. 
        /// </returns>
        public object Decode(byte[] buffer, byte[] memoData, Encoding encoding)
        {
            string value = encoding.GetString(buffer).Trim();

            // A blank or all-space field reads back as null, not as an empty string.
            return value.Length == 0 ? null : value;
        }
    }
}
namespace dBASE.NET.Encoders
{
    /// <summary>
    /// Defines the contract of encoding and decoding a specific type of value.
    /// </summary>
    internal class CurrencyEncoder : IEncoder
    {
        private static CurrencyEncoder instance;

        private CurrencyEncoder() { }

        /// <summary>
        /// Gets the singleton instance of the <see cref="CurrencyEncoder"/> class.
        /// </summary>
        public static CurrencyEncoder Instance
        {
            get { return CurrencyEncoder.instance ?? (CurrencyEncoder.instance = new CurrencyEncoder()); }
        }

        /// <summary>
        /// Encode a specific object of type <see cref="float"/>.
        /// </summary>
        /// <param name="field">The current <see cref="DbfField"/>.</param>
        /// <param name="data">Data that should be encoded.</param>
        /// <param name="encoding">The encoding of the DBF file.</param>
        /// <returns>The <see cref="System.Byte"/> array representation of a floating point number.</returns>
        public byte[] Encode(DbfField field, object data, Encoding encoding)
        {
            float value = 0f;

            // data must be a boxed float, because unboxing any other numeric type throws
            // InvalidCastException. Null writes 0.
            if (data != null)
                value = (float)data;

            // The value takes four bytes in the machine's byte order.
            return BitConverter.GetBytes(value);
        }

        /// <summary>
        /// Decode a specific object as <see cref="System.Single"/>.
        /// </summary>
        /// <param name="buffer">The raw DBF data.</param>
        /// <param name="memoData">This argument is not used for the decoder.</param>
        /// <param name="encoding">The encoding, which was specified in the DBF file.</param>
        /// <returns>
        /// A <see cref="System.Single"/> that represents the decoded value.
        /// </returns>
        public object Decode(byte[] buffer, byte[] memoData, Encoding encoding)
        {
            return BitConverter.ToSingle(buffer, 0);
        }
    }
}
namespace dBASE.NET.Encoders
{
    /// <summary>
    /// Defines the contract of encoding and decoding a specific type of value.
    /// </summary>
    internal class DateEncoder : IEncoder
    {
        private const string format = "yyyyMMdd";
        private static DateEncoder instance;

        private DateEncoder() { }

        /// <summary>
        /// Gets the singleton instance of the <see cref="DateEncoder"/> class.
        /// </summary>
        public static DateEncoder Instance
        {
            get { return DateEncoder.instance ?? (DateEncoder.instance = new DateEncoder()); }
        }

        /// <summary>
        /// Encode a specific object of type <see cref="System.DateTime"/>.
        /// </summary>
        /// <param name="field">The current <see cref="DbfField"/>.</param>
        /// <param name="data">Data that should be encoded.</param>
        /// <param name="encoding">The encoding of the DBF file.</param>
        /// <returns>The <see cref="System.String"/> representation of the date.</returns>
        public byte[] Encode(DbfField field, object data, Encoding encoding)
        {
            string value;
            // Anything other than a DateTime, null included, writes field.DefaultValue.
            if (data is DateTime)
            {
                value = ((DateTime)data).ToString(DateEncoder.format).PadLeft(field.Length, ' ');
            }
            else
            {
                value = field.DefaultValue;
            }

            return encoding.GetBytes(value);
        }

        /// <summary>
        /// Decode a specific object from a <see cref="System.String"/> representation of a date.
        /// </summary>
        /// <param name="buffer">The raw DBF data.</param>
        /// <param name="memoData">This argument is not used for the decoder.</param>
        /// <param name="encoding">The encoding, which was specified in the DBF file.</param>
        /// <returns>
        /// A <see cref="System.DateTime"/> that represents the decoded date.
        /// </returns>
        public object Decode(byte[] buffer, byte[] memoData, Encoding encoding)
        {
            string value = encoding.GetString(buffer).Trim();

            if (value.Length == 0)
            {
                return null;
            }

            // Decoding accepts only eight digits in yyyyMMdd order, and any other non-blank text
            // throws FormatException.
            return DateTime.ParseExact(value, DateEncoder.format, CultureInfo.InvariantCulture);
        }
    }
}
namespace dBASE.NET.Encoders
{
    /// <summary>
    /// Factory for creating instances of <see cref="IEncoder"/> based on a specific dBASE type.
    /// </summary>
    internal class EncoderFactory
    {
        /// <summary>
        /// Get an instance of <see cref="IEncoder"/> based on the specified dBASE type.
        /// </summary>
        /// <param name="type">The dBASE type.</param>
        /// <returns>An instance of <see cref="IEncoder"/>.</returns>
        public static IEncoder GetEncoder(DbfFieldType type)
        {
            switch (type)
            {
                case DbfFieldType.Character:
                    return CharacterEncoder.Instance;
                case DbfFieldType.Currency:
                    return CurrencyEncoder.Instance;
                case DbfFieldType.Date:
                    return DateEncoder.Instance;
                case DbfFieldType.DateTime:
                    return DateTimeEncoder.Instance;
                case DbfFieldType.Float:
                    return FloatEncoder.Instance;
                case DbfFieldType.Integer:
                    return IntegerEncoder.Instance;
                case DbfFieldType.Logical:
                    return LogicalEncoder.Instance;
                case DbfFieldType.Memo:
                    return MemoEncoder.Instance;
                case DbfFieldType.NullFlags:
                    return NullFlagsEncoder.Instance;
                case DbfFieldType.Numeric:
                    return NumericEncoder.Instance;
                default:
                    throw new ArgumentException("No encoder found for dBASE type " + type);
            }
        }
    }
}
namespace dBASE.NET.Encoders
{
    /// <summary>
    /// Defines the contract of encoding and decoding a specific type of value.
    /// </summary>
    internal class FloatEncoder : IEncoder
    {
        private static FloatEncoder instance;

        private FloatEncoder() { }

        /// <summary>
        /// Gets the singleton instance of the <see cref="FloatEncoder"/> class.
        /// </summary>
        public static FloatEncoder Instance
        {
            get { return FloatEncoder.instance ?? (FloatEncoder.instance = new FloatEncoder()); }
        }

        /// <summary>
        /// Encode a specific object of type <see cref="float"/>.
        /// </summary>
        /// <param name="field">The current <see cref="DbfField"/>.</param>
        /// <param name="data">Data that should be encoded.</param>
        /// <param name="encoding">The encoding of the DBF file.</param>
        /// <returns>The <see cref="System.String"/> representation of the floating point number.</returns>
        public byte[] Encode(DbfField field, object data, Encoding encoding)
        {
            // The invariant culture keeps the point as decimal separator, and null converts to an
            // empty string, which writes all spaces. Text longer than the field keeps its leftmost
            // characters: length 5 and 3.14159 give "3.141".
            string value = Convert.ToString(data, CultureInfo.InvariantCulture).PadLeft(field.Length, ' ');

            if (value.Length > field.Length)
                value = value.Substring(0, field.Length);

            return encoding.GetBytes(value);
        }

        /// <summary>
        /// Decode a specific object from a <see cref="System.String" />.
        /// </summary>
        /// <param name="buffer">The raw DBF data.</param>
        /// <param name="memoData">This argument is not used for the decoder.</param>
        /// <param name="encoding">The encoding, which was specified in the DBF file.</param>
        /// <returns>
        /// A <see cref="System.Single"/> that represents the decoded value.
        /// </returns>
        public object Decode(byte[] buffer, byte[] memoData, Encoding encoding)
        {
            string value = encoding.GetString(buffer).Trim();

            if (value.Length == 0)
            {
                return null;
            }

            // Non-blank text that is not a number throws here.
            return Convert.ToSingle(value, CultureInfo.InvariantCulture);
        }
    }
}
namespace dBASE.NET.Encoders
{
    /// <summary>
    /// Defines the contract of encoding and decoding a specific type of value.
    /// </summary>
    public class IntegerEncoder : IEncoder
    {
        private static IntegerEncoder instance;

        private IntegerEncoder() { }

        /// <summary>
        /// Gets the singleton instance of the <see cref="IntegerEncoder"/> class.
        /// </summary>
        public static IntegerEncoder Instance
        {
            get { return IntegerEncoder.instance ?? (IntegerEncoder.instance = new IntegerEncoder()); }
        }

        /// <summary>
        /// Encode a specific object of type <see cref="int"/>.
        /// </summary>
        /// <param name="field">The current <see cref="DbfField"/>.</param>
        /// <param name="data">Data that should be encoded.</param>
        /// <param name="encoding">The encoding of the DBF file.</param>
        /// <returns>The <see cref="System.Byte"/> array representation of an integer number.</returns>
        public byte[] Encode(DbfField field, object data, Encoding encoding)
        {
            int value = 0;

            // data must be a boxed int, because unboxing any other type throws
            // InvalidCastException. Null writes 0.
            if (data != null)
                value = (int)data;

            return BitConverter.GetBytes(value);
        }

        /// <summary>
        /// Decode a specific object from a <see cref="System.Int32" />.
        /// </summary>
        /// <param name="buffer">The raw DBF data.</param>
        /// <param name="memoData">This argument is not used for the decoder.</param>
        /// <param name="encoding">The encoding, which was specified in the DBF file.</param>
        /// <returns>
        /// A <see cref="System.Int32" /> that represents the decoded value.
        /// </returns>
        public object Decode(byte[] buffer, byte[] memoData, Encoding encoding)
        {
            // Reads the first four bytes in the machine's byte order.
            return BitConverter.ToInt32(buffer, 0);
        }
    }
}
namespace dBASE.NET.Encoders
{
    /// <summary>
    /// Defines the contract of encoding and decoding a specific type of value.
    /// </summary>
    internal class LogicalEncoder : IEncoder
    {
        private static LogicalEncoder instance;

        private LogicalEncoder() { }

        /// <summary>
        /// Gets the singleton instance of the <see cref="LogicalEncoder"/> class.
        /// </summary>
        public static LogicalEncoder Instance
        {
            get { return LogicalEncoder.instance ?? (LogicalEncoder.instance = new LogicalEncoder()); }
        }

        /// <summary>
        /// Encode a specific object of type <see cref="System.Boolean"/> as <see cref="System.String"/>.
        /// </summary>
        /// <param name="field">The current <see cref="DbfField"/>.</param>
        /// <param name="data">Data that should be encoded.</param>
        /// <param name="encoding">The encoding of the DBF file.</param>
        /// <returns>The <see cref="System.String"/> representation of the boolean value.</returns>
        public byte[] Encode(DbfField field, object data, Encoding encoding)
        {
            // Null writes "?", the unknown marker, which Decode turns back into null.
            string value = "?";

            if (data != null)
            {
                value = (bool)data ? "Y" : "N";
            }

            value = value.PadLeft(field.Length, ' ');

            return encoding.GetBytes(value);
        }

        /// <summary>
        /// Decode a specific object from a <see cref="System.String"/>.
        /// </summary>
        /// <param name="buffer">The raw DBF data.</param>
        /// <param name="memoData">This argument is not used for the decoder.</param>
        /// <param name="encoding">The encoding, which was specified in the DBF file.</param>
        /// <returns>
        /// A <see cref="System.Boolean"/> that represents the decoded string value.
        /// </returns>
        public object Decode(byte[] buffer, byte[] memoData, Encoding encoding)
        {
            string value = encoding.GetString(buffer).Trim().ToUpper();

            if (value == "?")
            {
                return null;
            }

            // "Y" or "T" in any letter case reads as true. Anything else, a blank field included,
            // reads as false.
            return value == "Y" || value == "T";
        }
    }
}
namespace dBASE.NET.Encoders
{
    /// <summary>
    /// Defines the contract of encoding and decoding a specific type of value.
    /// </summary>
    internal class MemoEncoder : IEncoder
    {
        private static MemoEncoder instance;

        private MemoEncoder() { }

        /// <summary>
        /// Gets the singleton instance of the <see cref="MemoEncoder"/> class.
        /// </summary>
        public static MemoEncoder Instance
        {
            get { return MemoEncoder.instance ?? (MemoEncoder.instance = new MemoEncoder()); }
        }

        /// <summary>
        /// Encode a specific object of type <see cref="System.String"/>.
        /// </summary>
        /// <param name="field">The current <see cref="DbfField"/>.</param>
        /// <param name="data">Data that should be encoded.</param>
        /// <param name="encoding">The encoding of the DBF file.</param>
        public byte[] Encode(DbfField field, object data, Encoding encoding)
        {
            return null;
        }

        /// <summary>
        /// Decode a specific object from a <see cref="System.String" />.
        /// </summary>
        /// <param name="buffer">The raw DBF data.</param>
        /// <param name="memoData">This argument is not used for the decoder.</param>
        /// <param name="encoding">The encoding, which was specified in the DBF file.</param>
        /// <returns>
        /// A <see cref="System.String" /> that represents the decoded value.
        /// </returns>
        public object Decode(byte[] buffer, byte[] memoData, Encoding encoding)
        {
            int index = 0;

            // DBase IV: 10 chars, +4 for the memo header
            if (buffer.Length > 4)
            {
                string value = encoding.GetString(buffer).Trim();

                if (value.Length == 0)
                {
                    return null;
                }

                // A block number stored as text must be a plain integer, or Convert.ToInt32 throws
                // a FormatException. A blank field means the record has no memo.
                index = Convert.ToInt32(value);
            }
            else // dBase III: 4 chars
            {
                // A 4-byte field holds the block number in binary, and zero means the record has
                // no memo.
                index = BitConverter.ToInt32(buffer, 0);

                if (index == 0)
                {
                    return null;
                }
            }

            return MemoEncoder.findMemo(index, memoData, encoding);
        }

        /// <summary>
        /// Gets the memo src -"<seealso cref="System.String"/>" at the index specified.
        /// </summary>
        /// <param name="index">The index to lookup.</param>
        /// <param name="memoData">The src of the memo header.</param>
        /// <param name="encoding">The encoding, which was specified in the DBF file.</param>
        /// <returns>The <see cref="System.String"/>.</returns>
        private static string findMemo(int index, byte[] memoData, Encoding encoding)
        {
            // At least the 8-byte header must be present, and a negative block number is rejected
            // before it can produce a negative offset.
            if (memoData == null || memoData.Length < 8 || index < 0)
            {
                throw new InvalidDataException("Memo data is missing or too short.");
            }

            // The memo header keeps the block size in bytes 6 and 7, most significant first.
            // Feeding them to BitConverter in reverse order reads that big-endian value on a
            // little-endian machine.
            ushort block = BitConverter.ToUInt16(new byte[] { memoData[7], memoData[6] }, 0);
            // The product is taken as long so that a large block number times the block size
            // cannot wrap around int. Example: a block size of 64 and index 3 give offset 192, and
            // the memo text then starts at 200.
            long offset = (long)index * block;
            if (offset + 8 > memoData.Length)
            {
                throw new InvalidDataException("Memo block index " + index + " is outside the memo data.");
            }

            int pos = (int)offset;
            // Bytes 4 to 7 of the block hold the text length, again most significant first, so
            // they are reversed before conversion.
            uint rawLen = BitConverter.ToUInt32(new byte[] { memoData[pos + 4 + 3], memoData[pos + 4 + 2], memoData[pos + 4 + 1], memoData[pos + 4] }, 0);
            // The length is compared as an unsigned value before the cast to int, so a stored
            // length with the top bit set is rejected instead of turning negative.
            if (rawLen > (uint)(memoData.Length - (pos + 8)))
            {
                throw new InvalidDataException("Memo length at block " + index + " exceeds the memo data.");
            }

            int len = (int)rawLen;
            byte[] data = new byte[len];
            int start = pos + 8;

            for (int i = start; i < start + len; i++)
            {
                data[i - start] = memoData[i];
            }

            return encoding.GetString(data).Trim();
        }
    }
}
namespace dBASE.NET.Encoders
{
    /// <summary>
    /// Defines the contract of encoding and decoding a specific type of value.
    /// </summary>
    internal class NullFlagsEncoder : IEncoder
    {
        private static NullFlagsEncoder instance;

        private NullFlagsEncoder() { }

        /// <summary>
        /// Gets the singleton instance of the <see cref="NullFlagsEncoder"/> class.
        /// </summary>
        public static NullFlagsEncoder Instance
        {
            get { return NullFlagsEncoder.instance ?? (NullFlagsEncoder.instance = new NullFlagsEncoder()); }
        }

        /// <summary>
        /// Encode a specific object of type <see cref="System.Byte"/>.
        /// </summary>
        /// <param name="field">The current <see cref="DbfField"/>.</param>
        /// <param name="data">Data that should be encoded.</param>
        /// <param name="encoding">The encoding of the DBF file.</param>
        /// <returns>The encoded nullflags.</returns>
        public byte[] Encode(DbfField field, object data, Encoding encoding)
        {
            // NOTE: Only decoding NullFlags, but not encoding
            return new byte[] { 0 };
        }

        /// <summary>
        /// Decode a specific object from the first byte of the raw field data.
        /// </summary>
        /// <param name="buffer">The raw DBF data.</param>
        /// <param name="memoData">This argument is not used for the decoder.</param>
        /// <param name="encoding">The encoding, which was specified in the DBF file.</param>
        /// <returns>
        /// A <see cref="System.Byte" /> that represents the decoded nullflags.
        /// </returns>
        public object Decode(byte[] buffer, byte[] memoData, Encoding encoding)
        {
            // NOTE: Only decoding NullFlags, but not encoding
            return buffer[0];
        }
    }
}
namespace dBASE.NET.Encoders
{
    /// <summary>
    /// Defines the contract of encoding and decoding a specific type of value.
    /// </summary>
    internal class NumericEncoder : IEncoder
    {
        private static NumericEncoder instance;

        private NumericEncoder() { }

        /// <summary>
        /// Gets the singleton instance of the <see cref="NumericEncoder"/> class.
        /// </summary>
        public static NumericEncoder Instance
        {
            get { return NumericEncoder.instance ?? (NumericEncoder.instance = new NumericEncoder()); }
        }

        /// <summary>
        /// Encode a specific object as <see cref="System.String"/>.
        /// </summary>
        /// <param name="field">The current <see cref="DbfField"/>.</param>
        /// <param name="data">Data that should be encoded.</param>
        /// <param name="encoding">The encoding of the DBF file.</param>
        /// <returns>The <see cref="System.String"/> representation of the data.</returns>
        public byte[] Encode(DbfField field, object data, Encoding encoding)
        {
            // Null converts to an empty string and so takes the DefaultValue path.
            string value = Convert.ToString(data, CultureInfo.InvariantCulture);

            if (string.IsNullOrEmpty(value))
            {
                value = field.DefaultValue;
            }
            else
            {
                string[] splitChops = value.Split('.');  // -> 266.221094

                if (splitChops.Length == 2) // if the string has two parts e.g. "1.150000" split on the '.'
                {
                    if (splitChops[1].Length > field.Precision) // greater than the set field precision we need to truncate the string
                    {
                        splitChops[1] = splitChops[1].Substring(0, field.Precision); // get precision number of digits found after the '.' point
                    }
                    else // else add 0s till precision is met
                    {
                        splitChops[1] = splitChops[1].PadRight(field.Precision, '0');
                    }
                }
                else if (field.Precision > 0) // else append zeros instead of spaces (legacy reasons)
                {
                    splitChops = new[] { splitChops[0], new string('0', field.Precision) };
                }

                // With Precision 2 and Length 12, "266.221094" becomes "266.22" and then "
                // 266.22", and "5" becomes "5.00". Digits beyond the precision are dropped, not
                // rounded: 1.999 gives "1.99".
                value = string.Join(".", splitChops);

                // Text longer than the field keeps its leftmost characters, so fraction digits are
                // lost first.
                value = value.Length > field.Length
                 ? value.Substring(0, field.Length)
                 : value.PadLeft(field.Length, ' ');
            }

            return encoding.GetBytes(value);
        }

        /// <summary>
        /// Decode a specific object from a <see cref="System.String" />.
        /// </summary>
        /// <param name="buffer">The raw DBF data.</param>
        /// <param name="memoData">This argument is not used for the decoder.</param>
        /// <param name="encoding">The encoding, which was specified in the DBF file.</param>
        /// <returns>
        /// A <see cref="System.Double" /> that represents the decoded value. 
        /// </returns>
        public object Decode(byte[] buffer, byte[] memoData, Encoding encoding)
        {
            string value = encoding.GetString(buffer).Trim();

            // A blank field reads as null, and non-numeric text throws.
            return value.Length == 0 ? null : Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }
    }
}
namespace SwiftMT.Infraestructure.CrossCutting.Helpers
{
    public static class StringExtensions
    {
        public static string ExtractDomainFromDomainAndUserName(this string str)
        {
            if (str != null)
                 str = str.Substring(0, str.IndexOf("\\"));

            return str;
        }
        public static string ExtractUserNameFromDomainAndUserName(this string str)
        {
            if (str != null)
                str = str.Substring(str.IndexOf("\\")+1, (str.Length - str.IndexOf("\\")-1));

            return str;
        }
        /// <summary>
        /// count must lie between 0 and the string length, or ArgumentOutOfRangeException is
        /// thrown. A null string throws NullReferenceException. Right follows the same rules.
        /// </summary>
        public static string Left(this string str, int count)
        { 
            return str.Substring(0, count);
        }
        public static string Right(this string str, int count)
        {
            return str.Substring(str.Length - count, count);
        }
        /// <summary>
        /// Only null and "" map to null, and whitespace is kept as it is.
        /// </summary>
        public static string NullIfEmpty(this string str)
        {
            if (str == "" || str == null)
                return null;
            return str;
        }
    }

}
namespace SwiftMT.Domain.Entities
{
    using System;
    using System.Collections.Generic;
    public class ClientAccount
    {
        public long ClientAccountId { get; set; }
        public string EntityName { get; set; }
        public int FEINNumber { get; set; }
        public decimal AccountNumber { get; set; }
        public string DestinationBIC { get; set; }
        public string CustomerCode { get; set; }
        public Nullable<long> ClientAccountGroupId { get; set; }
        public ClientAccountGroup objClientAccountGroupId { get; set; }
        public string RecordUpdatedBy { get; set; }
        public Nullable<System.DateTime> RecordLastUpdate { get; set; }
    }
}
namespace SwiftMT.Domain.Entities
{
    using System;
    using System.Collections.Generic;
    public class ClientAccountGroup
    {
        public long ClientAccountGroupId { get; set; }
        public string Name { get; set; }
        public string FileNameSufix { get; set; }
        public virtual IEnumerable<ClientAccount> ClientAccounts { get; set; }
        public string RecordUpdatedBy { get; set; }
        public Nullable<System.DateTime> RecordLastUpdate { get; set; }
    }
}
namespace SwiftMT.Domain.Entities
{
    using System;
    using System.Collections.Generic;
    public class DDAAccount
    {
        public decimal AccountNumber { get; set; }
        public Nullable<System.DateTime> DateLastUpdate { get; set; }
    }
}
namespace SwiftMT.Domain.Entities
{
    using System;
    using System.Collections.Generic;
    public class OpeningCloseBalance
    {
        public decimal AccountNumber { get; set; }
        public decimal OpeningAmount { get; set; }
        public decimal ClosingAmount { get; set; }
        public System.DateTime ProcessingDate { get; set; }
    }
}
namespace SwiftMT.Domain.Entities
{
    using System;
    using System.Collections.Generic;
    public class Transaction
    {
        public decimal AccountNumber { get; set; }
        public System.DateTime TransactionDate { get; set; }
        public int InternalTransactionCode { get; set; }
        public decimal Amount { get; set; }
        public decimal TraceNumber { get; set; }
        public System.DateTime PostedDate { get; set; }
        public string Description { get; set; }
        public int DebitCreditIndicator { get; set; }
    }
}
namespace SwiftMT.Domain.Entities
{
    using System;
    using System.Collections.Generic;
    public class TransactionCode
    {
        public long TransactionCodeId { get; set; }
        public string EntityType { get; set; }
        public int TransactionCodeExternal { get; set; }
        public int TransactionCodeInternal { get; set; }
        public string Description { get; set; }
        public string CRDRIndicator { get; set; }
        public string RecordUpdatedBy { get; set; }
        public Nullable<System.DateTime> RecordLastUpdate { get; set; }
    }
}
namespace SwiftMT.Domain.Entities.SwiftFile
{
    using SwiftMT.Infraestructure.CrossCutting.Helpers;

    public class SwiftFile
    {
        public SwiftFile_HeaderBlock HeaderBlock { get; set; } = new SwiftFile_HeaderBlock();
        public SwiftFile_ApplicationHeaderBlock ApplicationBlock { get; set; } = new SwiftFile_ApplicationHeaderBlock();
        public SwiftFile_TextBlock TextBlock { get; set; } = new SwiftFile_TextBlock();
        /// <summary>
        /// output SWIFT file string
        /// </summary>
        public override string ToString()
        {
            // The blocks are joined in ascending block number, which the MT message format
            // requires.
            return HeaderBlock.ToString() + ApplicationBlock.ToString() + TextBlock.ToString();
        }
    }
    /// <summary>
    /// Swift Application Header Block (2)
    /// </summary>
    public class SwiftFile_ApplicationHeaderBlock
    {
        /// <summary>
        /// Output SWIFT string
        /// </summary>
        public override string ToString()
        {
            // Example: MessageType "940" and ReceiverAddress "AAAABBCC", with nothing else set,
            // give "{2:I940AAAABBCCXXXXN2}". A null ObsolescencePeriod adds nothing.
            return "{" + string.Format("{0}:{1}{2}{3}{4}{5}{6}", BlockId, Mode, MessageType, ReceiverAddress, MessagePriority, DeliveryMonitoring, ObsolescencePeriod)  + "}";
        }

        public string BlockId { get { return "2"; } }

        // I = Input message, O = Output message
        private string _mode;
        public string Mode
        {
            // The default applies only until a value is set. Null is rejected like any other value
            // outside the list, so the default cannot be restored.
            get { return _mode == null ? "I" : _mode; } 
            set {
                if (value =="I" || value == "O")
                {
                    _mode = value;
                    return;
                }
                throw new AssertionException("Swift Application Header Block - Invalid Mode value");
            }
        }
        /// <summary>
        /// MessageType and ObsolescencePeriod are written as given, with no checks.
        /// </summary>
        public string MessageType { get; set; }

        private string _receiverAddress;
        public string ReceiverAddress
        {
            // The address is padded with X and cut to exactly 12 characters, and longer values
            // lose their tail. An unset address gives twelve X characters, since concatenating
            // null adds nothing.
            get { return (_receiverAddress + "XXXXXXXXXXXX").Left(12); }
            set {
                // Position 9 (index 8) must be X when the value is that long, and shorter values
                // pass. A null value throws NullReferenceException here.
                if (value.Length >= 9 && value[8] != 'X')
                {
                    throw new AssertionException("Swift Application Header Block - ReceiverAddess - must have X in position 9");
                }
                _receiverAddress = value;
            }
        }
        private string _messagePriority;
        public string MessagePriority
        {
            get { return _messagePriority == null ? "N" : _messagePriority; }
            set {
                if (value == "S" || value == "N" || value == "U")
                {
                    _messagePriority = value;
                    return;
                }
                throw new AssertionException("Swift Application Header Block - Invalid MessagePriority value");
            }
        }

        private string _deliveryMonitoring;
        public string DeliveryMonitoring
        {
            get { return _deliveryMonitoring == null ? "2" : _deliveryMonitoring; }
            set {
                if (value == "1" || value == "2" || value == "3")
                {
                    _deliveryMonitoring = value;
                    return;
                }
                throw new AssertionException("Swift Application Header Block - Invalid DeliveryMonitoring value");
            }
        }

        public string ObsolescencePeriod { get; set; }
    }
}
