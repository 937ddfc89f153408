/*
 * Reads a TDMS file segment by segment into text values per channel, then builds one table per
 * group, with the group taken from the first name in each channel path. Each 28-byte lead-in holds
 * the "TDSm" tag, a flag word, the version, the segment length and the metadata length. The
 * metadata updates the object list and each object's raw data index, and these carry over into
 * later segments. The raw data is then cut into chunks and read value by value. All readers share
 * the byte array b, the cursor p and the byte-order flag big, so every read moves p forward.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

/// <summary>
/// Reads a National Instruments TDMS file: one table a group, one column a channel, row i holding
/// the i-th value of every channel. The file is a run of segments, each a 28-byte lead-in, the
/// metadata (objects with their raw data index and properties) and the raw data chunks.
/// </summary>
public class Tdms : IParser
{
    Manager m;
    public Tdms(Manager m) { this.m = m; }

    /// <summary>
    /// Bits of the segment's flag word, each tested with a bitwise and.
    /// </summary>
    const uint TocMetaData = 1 << 1, TocNewObjList = 1 << 2, TocRawData = 1 << 3, TocInterleaved = 1 << 5, TocBigEndian = 1 << 6;

    // Raw data index of a channel in a segment: data type, values and bytes per chunk.
    class RawIndex { public uint Type; public long Count; public long Bytes; }

    /// <summary>
    /// The whole file is read at once; p is the read cursor that U32, U64, Str and Value advance,
    /// and big sets their byte order for the current segment.
    /// </summary>
    byte[] b;
    int p;
    bool big;

    public Dset GetData(string f)
    {
        Dset ret = new Dset(Path.GetFileNameWithoutExtension(f));
        b = File.ReadAllBytes(f);
        var values = new Dictionary<string, List<string>>();   // channel path → values, in order
        var objects = new List<string>();                       // the object list, carried across segments
        var index = new Dictionary<string, RawIndex>();         // its raw data index in the current segment
        var last = new Dictionary<string, RawIndex>();          // the last index each object had
        long seg = 0;
        // A trailing piece shorter than a lead-in is ignored.
        while (seg + 28 <= b.Length)
        {
            Assertions.IsTrue(Encoding.ASCII.GetString(b, (int)seg, 4) == "TDSm", "Invalid TDMS file! Please select a valid NI TDMS file.");
            p = (int)seg + 4;
            // The lead-in is always read little-endian; the segment's own byte order takes effect
            // only at 237, after the lead-in.
            big = false;
            uint toc = U32();
            p += 4; // version
            ulong next = U64(), rawOffset = U64();
            // rawOffset is the metadata length, so the raw data follows the lead-in and the
            // metadata; with seg 0 and rawOffset 100, dataStart is 128.
            long dataStart = seg + 28 + (long)rawOffset;
            // A length of all ones marks an unfinished segment, which is read to the end of the
            // file; any other end is clamped to the file length.
            long end = next == ulong.MaxValue ? b.Length : Math.Min(b.Length, seg + 28 + (long)next);
            big = (toc & TocBigEndian) != 0;
            if ((toc & TocMetaData) != 0)
            {
                if ((toc & TocNewObjList) != 0)
                {
                    // Without this flag, the segment's objects are merged into the list carried
                    // from earlier segments.
                    objects.Clear();
                    index.Clear();
                }
                uint count = U32();
                for (uint o = 0; o < count; o++)
                {
                    string path = Str();
                    uint ri = U32();
                    RawIndex idx = null;
                    // An index of 0 reuses the object's last index, and 0xFFFFFFFF leaves idx
                    // null, so the object gets no data in this segment.
                    if (ri == 0)
                        last.TryGetValue(path, out idx);
                    else if (ri == 0x69120000 || ri == 0x69130000)
                        Assertions.Throw("DAQmx raw data in TDMS files is not supported.");
                    else if (ri != 0xFFFFFFFF)
                    {
                        idx = new RawIndex { Type = U32() };
                        p += 4; // array dimension, always 1
                        idx.Count = (long)U64();
                        // Strings carry their byte total in the index; other types use Count times
                        // the type size, so 1000 values of type 10 take 8000 bytes.
                        idx.Bytes = idx.Type == 0x20 ? (long)U64() : idx.Count * Size(idx.Type);
                    }
                    if (!objects.Contains(path))
                        objects.Add(path);
                    // A null entry is stored too, so an object listed without data is left out of
                    // the chunk at 279.
                    index[path] = idx;
                    if (idx != null)
                        last[path] = idx;
                    // Only objects that had raw data at some point get a value list, so only they
                    // become columns.
                    if (idx != null && !values.ContainsKey(path))
                        values[path] = new List<string>();
                    // Properties are parsed only to move p past them, and their names and values
                    // are discarded.
                    uint props = U32();
                    for (uint k = 0; k < props; k++)
                    {
                        Str();
                        Value(U32());
                    }
                }
            }
            if ((toc & TocRawData) != 0)
            {
                // The order of the object list gives the order of the channels inside a chunk.
                var chans = objects.Where(o => index.ContainsKey(o) && index[o] != null).ToList();
                long chunk = chans.Sum(c => index[c].Bytes);
                p = (int)dataStart;
                // This is a whole number of chunks, so 16000 bytes with 8000-byte chunks gives 2
                // chunks; leftover bytes are skipped, and a zero-byte chunk reads nothing.
                for (long n = chunk == 0 ? 0 : (end - dataStart) / chunk; n > 0; n--)
                {
                    if ((toc & TocInterleaved) != 0)
                    {
                        // In interleaved data the channels take turns value by value, with the
                        // value count taken from the first channel.
                        for (long i = 0; i < index[chans[0]].Count; i++)
                            foreach (string c in chans)
                                values[c].Add(Value(index[c].Type));
                        continue;
                    }
                    foreach (string c in chans)
                    {
                        RawIndex idx = index[c];
                        if (idx.Type != 0x20)
                        {
                            for (long i = 0; i < idx.Count; i++)
                                values[c].Add(Value(idx.Type));
                            continue;
                        }
                        // Strings: the end offsets of every string, then the strings one after another.
                        int offsets = p, text = p + (int)idx.Count * 4, start = 0;
                        for (int i = 0; i < idx.Count; i++)
                        {
                            // Each offset is a cumulative end within the text, so offsets 3 and 5
                            // over "abcde" give "abc" and "de".
                            p = offsets + i * 4;
                            int stop = (int)U32();
                            values[c].Add(Encoding.UTF8.GetString(b, text + start, stop - start));
                            start = stop;
                        }
                        // This leaves p after the last string, where the next channel's data
                        // begins.
                        p = text + start;
                    }
                }
            }
            // The next segment starts at end, whatever position the raw reading reached.
            seg = end;
        }

        foreach (var group in values.Keys.GroupBy(c => Parts(c)[0]))
        {
            Tbl t = new Tbl(group.Key);
            // Shorter channels are padded with "" up to the longest channel.
            int rows = group.Max(c => values[c].Count);
            for (int i = 0; i < rows; i++)
            {
                var row = t.newRecord();
                foreach (string c in group)
                    row[Parts(c)[1]] = i < values[c].Count ? values[c][i] : "";
            }
            ret.Add(t, false, false);
        }
        return ret;
    }

    // The names in an object path such as /'Group'/'Chan''nel' (a doubled quote is a quote).
    static List<string> Parts(string path)
    {
        var ret = new List<string>();
        for (int i = 0; i < path.Length; i++)
        {
            if (path[i] != '\'')
                continue;
            var name = new StringBuilder();
            for (i++; i < path.Length && !(path[i] == '\'' && (i + 1 == path.Length || path[i + 1] != '\'')); i++)
            {
                name.Append(path[i]);
                if (path[i] == '\'')
                    i++;
            }
            ret.Add(name.ToString());
        }
        return ret;
    }

    /// <summary>
    /// An unknown type throws; type 0x20 is not in this table, because string sizes come from the
    /// raw data index.
    /// </summary>
    static int Size(uint type)
    {
        switch (type)
        {
            case 1: case 5: case 0x21: return 1;
            case 2: case 6: return 2;
            case 3: case 7: case 9: case 0x19: return 4;
            case 4: case 8: case 10: case 0x1A: return 8;
            case 0x44: return 16;
            default: Assertions.Throw("TDMS data type " + type + " is not supported."); return 0;
        }
    }

    // One value of a data type as text; strings are read with their length in front (properties).
    string Value(uint type)
    {
        if (type == 0x20)
            return Str();
        int size = Size(type), at = p;
        byte[] v = new byte[size];
        Array.Copy(b, at, v, 0, size);
        // Reversing puts big-endian bytes into the order the BitConverter calls read; the
        // timestamp is excluded because its halves are read again through U64, which handles byte
        // order itself.
        if (big && type != 0x44)
            Array.Reverse(v);
        p += size;
        switch (type)
        {
            case 1: return ((sbyte)v[0]).ToString();
            case 2: return BitConverter.ToInt16(v, 0).ToString();
            case 3: return BitConverter.ToInt32(v, 0).ToString();
            case 4: return BitConverter.ToInt64(v, 0).ToString();
            case 5: return v[0].ToString();
            case 6: return BitConverter.ToUInt16(v, 0).ToString();
            case 7: return BitConverter.ToUInt32(v, 0).ToString();
            case 8: return BitConverter.ToUInt64(v, 0).ToString();
            case 9: case 0x19: return BitConverter.ToSingle(v, 0).ToString(CultureInfo.InvariantCulture);
            case 10: case 0x1A: return BitConverter.ToDouble(v, 0).ToString(CultureInfo.InvariantCulture);
            case 0x21: return v[0] != 0 ? "True" : "False";
            default:
                // Timestamp: 2^-64 fractions of a second, then whole seconds since 1904-01-01 UTC.
                p = at;
                ulong frac = U64();
                long secs = (long)U64();
                // In big-endian order the seconds come first, so the two halves are swapped.
                if (big) { long s = (long)frac; frac = (ulong)secs; secs = s; }
                // frac as a share of ulong.MaxValue gives a fraction of a second, so 2^63 adds
                // about 5,000,000 ticks, or half a second.
                return new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(secs)
                    .AddTicks((long)(frac / (double)ulong.MaxValue * TimeSpan.TicksPerSecond))
                    .ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
        }
    }

    string Str()
    {
        // The 4-byte length is followed by that many UTF-8 bytes; p moves past them before
        // decoding.
        int len = (int)U32();
        p += len;
        return Encoding.UTF8.GetString(b, p - len, len);
    }

    uint U32()
    {
        p += 4;
        // Big-endian puts the most significant byte first; otherwise BitConverter reads the four
        // bytes.
        return big ? (uint)(b[p - 4] << 24 | b[p - 3] << 16 | b[p - 2] << 8 | b[p - 1]) : BitConverter.ToUInt32(b, p - 4);
    }

    ulong U64()
    {
        ulong x = U32(), y = U32();
        // The two 32-bit halves come low-first in little-endian and high-first in big-endian.
        return big ? x << 32 | y : y << 32 | x;
    }
}
