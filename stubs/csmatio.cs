// Stand-in for the csmatio library (not served by any registry): a small reader of MATLAB
// Level-5 MAT-files written from its caller (src/MatLabParser.cs) and the MAT-file format: the
// 128-byte header with its endian indicator, zlib-compressed elements (miCOMPRESSED) and arrays
// (miMATRIX: flags, dimensions, name, real and imaginary parts) of the numeric classes double to
// uint64, logical, char, cell and struct. Read problems are raised as IOException.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using csmatio.types;

namespace csmatio.types
{
    /// <summary>A MATLAB array: name, class and dimensions (column-major storage).</summary>
    public class MLArray
    {
        public const int mxCELL_CLASS = 1, mxSTRUCT_CLASS = 2, mxOBJECT_CLASS = 3, mxCHAR_CLASS = 4,
            mxSPARSE_CLASS = 5, mxDOUBLE_CLASS = 6, mxSINGLE_CLASS = 7, mxINT8_CLASS = 8, mxUINT8_CLASS = 9,
            mxINT16_CLASS = 10, mxUINT16_CLASS = 11, mxINT32_CLASS = 12, mxUINT32_CLASS = 13,
            mxINT64_CLASS = 14, mxUINT64_CLASS = 15;

        public MLArray(string name, int[] dims, int type) { Name = name; Dimensions = dims; Type = type; }
        public string Name { get; private set; }
        public int[] Dimensions { get; private set; }
        public int Type { get; private set; }
        public bool IsLogical { get; internal set; }
        public bool IsComplex { get; internal set; }
        /// <summary>Rows: the first dimension.</summary>
        public int M { get { return Dimensions.Length > 0 ? Dimensions[0] : 0; } }
        /// <summary>Columns: the product of the other dimensions.</summary>
        public int N
        {
            get { int n = Dimensions.Length > 1 ? 1 : 0; for (int i = 1; i < Dimensions.Length; i++) n *= Dimensions[i]; return n; }
        }
        public int Size { get { return M * N; } }
        /// <summary>Column-major index of (m, n).</summary>
        public int Index(int m, int n) { return m + n * M; }
        public string TypeName
        {
            get
            {
                string[] names = { "unknown", "cell", "struct", "object", "char", "sparse", "double", "single",
                    "int8", "uint8", "int16", "uint16", "int32", "uint32", "int64", "uint64" };
                return IsLogical ? "logical" : Type < names.Length ? names[Type] : "unknown";
            }
        }
    }

    /// <summary>Numeric or logical array; Real and Imag hold the class's element type.</summary>
    public class MLNumericArray : MLArray
    {
        /// <summary>
        /// Real and Imag are untyped arrays in this stub, filled by MatFileReader.ToClass for every
        /// numeric class. csmatio itself uses the generic MLNumericArray&lt;T&gt;, with subclasses
        /// such as MLDouble.
        /// </summary>
        public MLNumericArray(string name, int[] dims, int type) : base(name, dims, type) { }
        public Array Real { get; internal set; }
        public Array Imag { get; internal set; }
    }

    public class MLChar : MLArray
    {
        public MLChar(string name, int[] dims, char[] chars) : base(name, dims, mxCHAR_CLASS) { Chars = chars; }
        char[] Chars;
        /// <summary>Row m of the char matrix as a string.</summary>
        public string GetString(int m)
        {
            var sb = new StringBuilder();
            for (int n = 0; n < N; n++) sb.Append(Chars[Index(m, n)]);
            return sb.ToString();
        }
    }

    public class MLCell : MLArray
    {
        public MLCell(string name, int[] dims) : base(name, dims, mxCELL_CLASS) { Cells = new MLArray[Size]; }
        public MLArray[] Cells { get; private set; }
    }

    public class MLStructure : MLArray
    {
        public MLStructure(string name, int[] dims, string[] fields) : base(name, dims, mxSTRUCT_CLASS)
        {
            FieldNames = fields;
            Values = new MLArray[Size * fields.Length];
        }
        public string[] FieldNames { get; private set; }
        internal MLArray[] Values;
        /// <summary>Field value of element index (column-major).</summary>
        public MLArray this[string field, int index] { get { return Values[index * FieldNames.Length + Array.IndexOf(FieldNames, field)]; } }
    }
}

namespace csmatio.io
{
    public class MatFileReader
    {
        const int miINT8 = 1, miUINT8 = 2, miINT16 = 3, miUINT16 = 4, miINT32 = 5, miUINT32 = 6, miSINGLE = 7,
            miDOUBLE = 9, miINT64 = 12, miUINT64 = 13, miMATRIX = 14, miCOMPRESSED = 15, miUTF8 = 16, miUTF16 = 17, miUTF32 = 18;

        public List<MLArray> Data { get; private set; }
        bool bigEndian;

        public MatFileReader(string fileName)
        {
            Data = new List<MLArray>();
            byte[] file = File.ReadAllBytes(fileName);
            try { Read(file); }
            catch (IOException) { throw; }
            catch (Exception e) { throw new IOException("Cannot read MAT-file " + fileName + ": " + e.Message, e); }
        }

        void Read(byte[] file)
        {
            if (file.Length < 128) throw new IOException("The MAT-file header is shorter than 128 bytes.");
            if (file[126] == 'I' && file[127] == 'M') bigEndian = false;
            else if (file[126] == 'M' && file[127] == 'I') bigEndian = true;
            else throw new IOException("No MAT-file endian indicator: not a Level 5 MAT-file.");
            int version = U16(file, 124);
            if (version != 0x0100) throw new IOException("MAT-file version " + version.ToString("x4") + " is not supported (only Level 5).");
            ulong subsys = U64(file, 116);  // subsystem data (object internals) is not a variable
            int pos = 128;
            while (pos + 8 <= file.Length && (subsys == 0 || subsys == 0x2020202020202020 || (ulong)pos != subsys))
            {
                int type = (int)U32(file, pos), size = (int)U32(file, pos + 4);
                pos += 8;
                if (pos + size > file.Length) throw new IOException("A MAT-file element runs past the end of the file.");
                if (type == miCOMPRESSED)
                {
                    byte[] inner;
                    using (var z = new ZLibStream(new MemoryStream(file, pos, size), CompressionMode.Decompress))
                    using (var ms = new MemoryStream()) { z.CopyTo(ms); inner = ms.ToArray(); }
                    int p = 0;
                    ReadTopElement(inner, ref p);
                    pos += size;
                }
                else
                {
                    pos -= 8;
                    ReadTopElement(file, ref pos);
                }
            }
        }

        void ReadTopElement(byte[] b, ref int pos)
        {
            int type, size, start;
            Tag(b, ref pos, out type, out size, out start);
            if (type == miMATRIX && size > 0) Data.Add(ReadMatrix(b, start, size));
        }

        // Reads an element tag (normal or small format); pos moves past the padded element.
        void Tag(byte[] b, ref int pos, out int type, out int size, out int start)
        {
            uint first = U32(b, pos);
            if ((first >> 16) != 0)
            {
                size = (int)(first >> 16); type = (int)(first & 0xFFFF);
                start = pos + 4; pos += 8;
            }
            else
            {
                type = (int)first; size = (int)U32(b, pos + 4);
                start = pos + 8; pos = start + ((size + 7) & ~7);
            }
            if (start + size > b.Length || size < 0) throw new IOException("A MAT-file element runs past its end.");
        }

        MLArray ReadMatrix(byte[] b, int pos, int length)
        {
            int end = pos + length, type, size, start;
            Tag(b, ref pos, out type, out size, out start);
            uint flags = U32(b, start);
            int cls = (int)(flags & 0xFF);
            bool complex = (flags & 0x800) != 0, logical = (flags & 0x200) != 0;
            Tag(b, ref pos, out type, out size, out start);
            int[] dims = Array.ConvertAll(Numbers(b, type, start, size), o => Convert.ToInt32(o));
            Tag(b, ref pos, out type, out size, out start);
            string name = Encoding.UTF8.GetString(b, start, size);

            switch (cls)
            {
                case MLArray.mxCHAR_CLASS:
                    Tag(b, ref pos, out type, out size, out start);
                    return new MLChar(name, dims, Chars(b, type, start, size));
                case MLArray.mxCELL_CLASS:
                    var cell = new MLCell(name, dims);
                    for (int i = 0; i < cell.Cells.Length; i++) cell.Cells[i] = ReadSub(b, ref pos);
                    return cell;
                case MLArray.mxSTRUCT_CLASS:
                    Tag(b, ref pos, out type, out size, out start);
                    int nameLen = Convert.ToInt32(Numbers(b, type, start, size)[0]);
                    Tag(b, ref pos, out type, out size, out start);
                    var fields = new string[nameLen == 0 ? 0 : size / nameLen];
                    for (int f = 0; f < fields.Length; f++)
                        fields[f] = Encoding.UTF8.GetString(b, start + f * nameLen, nameLen).TrimEnd('\0');
                    var st = new MLStructure(name, dims, fields);
                    for (int i = 0; i < st.Values.Length; i++) st.Values[i] = ReadSub(b, ref pos);
                    return st;
                default:
                    // Sparse and object arrays keep only their name, class and dimensions in this
                    // stub, with no data. csmatio reads sparse arrays into an MLSparse that
                    // carries their values.
                    if (cls < MLArray.mxDOUBLE_CLASS || cls > MLArray.mxUINT64_CLASS)
                        return new MLArray(name, dims, cls);  // sparse, object: name and size only
                    var num = new MLNumericArray(name, dims, cls) { IsLogical = logical, IsComplex = complex };
                    Tag(b, ref pos, out type, out size, out start);
                    num.Real = ToClass(Numbers(b, type, start, size), cls);
                    if (complex && pos < end)
                    {
                        Tag(b, ref pos, out type, out size, out start);
                        num.Imag = ToClass(Numbers(b, type, start, size), cls);
                    }
                    return num;
            }
        }

        // A nested miMATRIX element (cell or struct field).
        MLArray ReadSub(byte[] b, ref int pos)
        {
            int type, size, start;
            Tag(b, ref pos, out type, out size, out start);
            if (type != miMATRIX) throw new IOException("Expected a miMATRIX element inside a cell or struct.");
            return size == 0 ? new MLNumericArray("", new[] { 0, 0 }, MLArray.mxDOUBLE_CLASS) { Real = new double[0] } : ReadMatrix(b, start, size);
        }

        static Array ToClass(object[] v, int cls)
        {
            Type[] types = { typeof(double), typeof(float), typeof(sbyte), typeof(byte), typeof(short), typeof(ushort),
                typeof(int), typeof(uint), typeof(long), typeof(ulong) };
            Type t = types[cls - MLArray.mxDOUBLE_CLASS];
            Array a = Array.CreateInstance(t, v.Length);
            for (int i = 0; i < v.Length; i++) a.SetValue(Convert.ChangeType(v[i], t), i);
            return a;
        }

        object[] Numbers(byte[] b, int type, int start, int size)
        {
            int w;
            switch (type)
            {
                case miINT8: case miUINT8: w = 1; break;
                case miINT16: case miUINT16: w = 2; break;
                case miINT32: case miUINT32: case miSINGLE: w = 4; break;
                case miDOUBLE: case miINT64: case miUINT64: w = 8; break;
                default: throw new IOException("Data type " + type + " is not numeric.");
            }
            var ret = new object[size / w];
            for (int i = 0; i < ret.Length; i++)
            {
                int p = start + i * w;
                switch (type)
                {
                    case miINT8: ret[i] = (sbyte)b[p]; break;
                    case miUINT8: ret[i] = b[p]; break;
                    case miINT16: ret[i] = (short)U16(b, p); break;
                    case miUINT16: ret[i] = (ushort)U16(b, p); break;
                    case miINT32: ret[i] = (int)U32(b, p); break;
                    case miUINT32: ret[i] = U32(b, p); break;
                    case miSINGLE: ret[i] = BitConverter.Int32BitsToSingle((int)U32(b, p)); break;
                    case miDOUBLE: ret[i] = BitConverter.Int64BitsToDouble((long)U64(b, p)); break;
                    case miINT64: ret[i] = (long)U64(b, p); break;
                    case miUINT64: ret[i] = U64(b, p); break;
                }
            }
            return ret;
        }

        char[] Chars(byte[] b, int type, int start, int size)
        {
            switch (type)
            {
                case miUTF8: case miINT8: case miUINT8: return Encoding.UTF8.GetString(b, start, size).ToCharArray();
                case miUTF16: case miUINT16: case miINT16:
                    return (bigEndian ? Encoding.BigEndianUnicode : Encoding.Unicode).GetString(b, start, size).ToCharArray();
                case miUTF32:
                    return new UTF32Encoding(bigEndian, false).GetString(b, start, size).ToCharArray();
                default: throw new IOException("Data type " + type + " cannot hold characters.");
            }
        }

        int U16(byte[] b, int p) { return bigEndian ? b[p] << 8 | b[p + 1] : b[p] | b[p + 1] << 8; }
        uint U32(byte[] b, int p) { return bigEndian ? (uint)(U16(b, p) << 16 | U16(b, p + 2)) : (uint)(U16(b, p) | U16(b, p + 2) << 16); }
        ulong U64(byte[] b, int p) { return bigEndian ? (ulong)U32(b, p) << 32 | U32(b, p + 4) : U32(b, p) | (ulong)U32(b, p + 4) << 32; }
    }
}
