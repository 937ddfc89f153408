// Stand-in for the OopFactory.X12 library (not served by any registry): a small ANSI X12 EDI
// parser written from its callers (src/X12.cs, X12Element.cs, X12ToXml.cs) and the X12 envelope
// format. It splits text into ISA…IEA interchanges, GS…GE groups and ST…SE transactions, reports
// control-number and count mismatches through ParserWarning, streams transactions one at a time
// for large files, and serializes an interchange to XML (one element a segment, elements named
// segment id + two-digit position, composite parts + two more digits).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using OopFactory.X12.Parsing.Model;

namespace OopFactory.X12.Parsing
{
    public class X12ParserWarningEventArgs : EventArgs
    {
        public X12ParserWarningEventArgs(string message) { Message = message; }
        public string Message { get; private set; }
    }

    public class X12Parser
    {
        public delegate void X12ParserWarningEventHandler(object sender, X12ParserWarningEventArgs args);
        public event X12ParserWarningEventHandler ParserWarning;
        readonly bool throwOnErrors;

        public X12Parser(bool throwExceptionOnSyntaxErrors) { throwOnErrors = throwExceptionOnSyntaxErrors; }

        public List<Interchange> ParseMultiple(Stream stream, Encoding encoding)
        {
            return ParseMultiple(new StreamReader(stream, encoding).ReadToEnd());
        }

        public List<Interchange> ParseMultiple(string x12)
        {
            var ret = new List<Interchange>();
            string text = x12.TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
            if (!text.StartsWith("ISA") || text.Length < 106)
                throw new ArgumentException("The X12 text must begin with a 106-character ISA segment.");
            var d = new Delimiters(text);
            Interchange ic = null;
            FunctionGroup fg = null;
            Transaction tr = null;
            foreach (string raw in text.Split(d.Segment))
            {
                string s = raw.Trim('\r', '\n');
                s = s.TrimStart();
                if (s.Length == 0) continue;
                string[] el = s.Split(d.Element);
                string id = el[0];
                switch (id)
                {
                    case "ISA":
                        if (ic != null && ic.Trailer == null) Warn("Interchange " + ic.Header.El(13) + " has no IEA segment.");
                        ic = new Interchange(d, new Segment(el));
                        ret.Add(ic);
                        fg = null; tr = null;
                        break;
                    case "IEA":
                        if (ic == null) { Warn("IEA segment without ISA."); break; }
                        ic.Trailer = new Segment(el);
                        if (ic.Trailer.El(1) != ic.Groups.Count.ToString())
                            Warn("IEA01 " + ic.Trailer.El(1) + " does not match the " + ic.Groups.Count + " function groups.");
                        if (ic.Trailer.El(2) != ic.Header.El(13))
                            Warn("IEA02 " + ic.Trailer.El(2) + " does not match ISA13 " + ic.Header.El(13) + ".");
                        break;
                    case "GS":
                        if (ic == null) { Warn("GS segment outside an interchange."); break; }
                        fg = new FunctionGroup { Header = new Segment(el) };
                        ic.Groups.Add(fg);
                        tr = null;
                        break;
                    case "GE":
                        if (fg == null) { Warn("GE segment without GS."); break; }
                        fg.Trailer = new Segment(el);
                        if (fg.Trailer.El(1) != fg.Transactions.Count.ToString())
                            Warn("GE01 " + fg.Trailer.El(1) + " does not match the " + fg.Transactions.Count + " transactions.");
                        if (fg.Trailer.El(2) != fg.Header.El(6))
                            Warn("GE02 " + fg.Trailer.El(2) + " does not match GS06 " + fg.Header.El(6) + ".");
                        fg = null;
                        break;
                    case "ST":
                        if (fg == null) { Warn("ST segment outside a function group."); break; }
                        tr = new Transaction();
                        tr.Segments.Add(new Segment(el));
                        fg.Transactions.Add(tr);
                        break;
                    case "SE":
                        if (tr == null) { Warn("SE segment without ST."); break; }
                        tr.Segments.Add(new Segment(el));
                        if (el.Length < 2 || el[1] != tr.Segments.Count.ToString())
                            Warn("SE01 " + (el.Length > 1 ? el[1] : "") + " does not match the " + tr.Segments.Count + " segments of transaction " + tr.Segments[0].El(2) + ".");
                        if (el.Length < 3 || el[2] != tr.Segments[0].El(2))
                            Warn("SE02 does not match ST02 " + tr.Segments[0].El(2) + ".");
                        tr = null;
                        break;
                    default:
                        if (tr == null) { Warn("Segment " + id + " outside a transaction was skipped."); break; }
                        tr.Segments.Add(new Segment(el));
                        break;
                }
            }
            if (ic != null && ic.Trailer == null) Warn("Interchange " + ic.Header.El(13) + " has no IEA segment.");
            return ret;
        }

        void Warn(string message)
        {
            if (throwOnErrors) throw new InvalidOperationException(message);
            ParserWarning?.Invoke(this, new X12ParserWarningEventArgs(message));
        }
    }

    /// <summary>Separators read from the fixed-width ISA segment.</summary>
    internal class Delimiters
    {
        internal char Element, SubElement, Segment;
        internal Delimiters(string isa) { Element = isa[3]; SubElement = isa[104]; Segment = isa[105]; }
    }

    public class X12FlatTransaction
    {
        readonly Delimiters d;
        internal X12FlatTransaction(string isa, string gs, string transaction)
        {
            IsaSegment = isa; GsSegment = gs;
            Transactions = new List<string> { transaction };
            if (isa.Length >= 106) d = new Delimiters(isa);
        }
        public string IsaSegment { get; private set; }
        public string GsSegment { get; private set; }
        public List<string> Transactions { get; private set; }

        public int GetSize()
        {
            return IsaSegment.Length + GsSegment.Length + Transactions.Sum(t => t.Length);
        }

        public override string ToString()
        {
            var sb = new StringBuilder(IsaSegment).Append(GsSegment);
            Transactions.ForEach(t => sb.Append(t));
            string[] gs = GsSegment.TrimEnd(d.Segment).Split(d.Element);
            string[] isa = IsaSegment.TrimEnd(d.Segment).Split(d.Element);
            sb.Append("GE").Append(d.Element).Append(Transactions.Count).Append(d.Element)
              .Append(gs.Length > 6 ? gs[6] : "").Append(d.Segment);
            sb.Append("IEA").Append(d.Element).Append('1').Append(d.Element).Append(isa[13]).Append(d.Segment);
            return sb.ToString();
        }
    }

    public class X12StreamReader
    {
        readonly TextReader reader;
        readonly Delimiters d;
        string isa, gs = "";

        public X12StreamReader(Stream stream, Encoding encoding)
        {
            reader = new StreamReader(stream, encoding);
            var buf = new char[106];
            int n = 0, c;
            while ((c = reader.Peek()) >= 0 && char.IsWhiteSpace((char)c)) reader.Read();
            while (n < 106 && (c = reader.Read(buf, n, 106 - n)) > 0) n += c;
            if (n < 106 || !new string(buf, 0, 3).Equals("ISA"))
                throw new ArgumentException("The X12 stream must begin with a 106-character ISA segment.");
            isa = new string(buf);
            d = new Delimiters(isa);
        }

        /// <summary>The next ST…SE transaction with the ISA and GS around it; "" at the end.</summary>
        public X12FlatTransaction ReadNextTransaction()
        {
            var tr = new StringBuilder();
            string seg;
            while ((seg = ReadSegment()) != null)
            {
                string id = seg.Split(d.Element)[0];
                if (id == "ISA") isa = seg;
                else if (id == "GS") gs = seg;
                else if (id == "GE" || id == "IEA") continue;
                else
                {
                    tr.Append(seg);
                    if (id == "SE") return new X12FlatTransaction(isa, gs, tr.ToString());
                }
            }
            // A transaction cut off by the end of the stream is still returned.
            return new X12FlatTransaction(isa, gs, tr.ToString());
        }

        // One segment with its terminator, without surrounding line breaks; null at the end.
        string ReadSegment()
        {
            var sb = new StringBuilder();
            int c;
            while ((c = reader.Read()) >= 0)
            {
                if (c == d.Segment)
                {
                    string s = sb.ToString().Trim('\r', '\n').TrimStart();
                    if (s.Length == 0) { sb.Clear(); continue; }
                    return s + d.Segment;
                }
                sb.Append((char)c);
            }
            string rest = sb.ToString().Trim();
            return rest.Length == 0 ? null : rest + d.Segment;
        }
    }
}

namespace OopFactory.X12.Parsing.Model
{
    internal class Segment
    {
        public Segment(string[] elements) { Elements = elements; }
        public string[] Elements { get; private set; }
        public string SegmentId { get { return Elements[0]; } }
        /// <summary>Element at a 1-based position, "" when missing.</summary>
        public string El(int i) { return i < Elements.Length ? Elements[i] : ""; }

        internal void Write(XmlWriter w, Delimiters d, bool splitComposites)
        {
            w.WriteStartElement(SegmentId);
            for (int i = 1; i < Elements.Length; i++)
            {
                if (Elements[i].Length == 0) continue;
                string name = SegmentId + i.ToString("00");
                string[] parts = splitComposites ? Elements[i].Split(d.SubElement) : new[] { Elements[i] };
                if (parts.Length == 1) { w.WriteElementString(name, Elements[i]); continue; }
                w.WriteStartElement(name);
                for (int j = 0; j < parts.Length; j++)
                    if (parts[j].Length > 0) w.WriteElementString(name + (j + 1).ToString("00"), parts[j]);
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }
    }

    internal class Transaction
    {
        public List<Segment> Segments { get; } = new List<Segment>();
    }

    internal class FunctionGroup
    {
        public Segment Header, Trailer;
        public List<Transaction> Transactions { get; } = new List<Transaction>();
    }

    public class Interchange
    {
        readonly Delimiters d;
        internal Interchange(Delimiters delimiters, Segment isa) { d = delimiters; Header = isa; }
        internal Segment Header { get; private set; }
        internal Segment Trailer { get; set; }
        internal List<FunctionGroup> Groups { get; } = new List<FunctionGroup>();
        public string SegmentId { get { return Header.SegmentId; } }

        /// <summary>Writes the interchange as XML; the stream stays open.</summary>
        public void Serialize(Stream stream)
        {
            var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false), CloseOutput = false };
            using (XmlWriter w = XmlWriter.Create(stream, settings))
            {
                w.WriteStartElement("Interchange");
                w.WriteAttributeString("segment-terminator", d.Segment.ToString());
                w.WriteAttributeString("element-separator", d.Element.ToString());
                w.WriteAttributeString("sub-element-separator", d.SubElement.ToString());
                Header.Write(w, d, false);
                foreach (var g in Groups)
                {
                    w.WriteStartElement("FunctionGroup");
                    g.Header.Write(w, d, true);
                    foreach (var t in g.Transactions)
                    {
                        // Each transaction's segments are written flat, in file order, with no
                        // Loop or HierarchicalLoop elements. OopFactory.X12 instead nests them
                        // into loops according to its transaction specifications.
                        w.WriteStartElement("Transaction");
                        t.Segments.ForEach(s => s.Write(w, d, true));
                        w.WriteEndElement();
                    }
                    g.Trailer?.Write(w, d, true);
                    w.WriteEndElement();
                }
                Trailer?.Write(w, d, true);
                w.WriteEndElement();
            }
        }
    }
}
