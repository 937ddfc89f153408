// Stand-in for the Sgml library (SgmlReader; not served by any registry): an XmlReader over OFX
// SGML. It rewrites the SGML text into well-formed XML (tags that OFX leaves open are closed: a
// leaf value runs to the next '<' or end of line, an aggregate ends at its own end tag or at the
// end tag of an enclosing aggregate) and hands every XmlReader member to a reader over that XML.
// Written for this project from the OFX file format; only the members its callers use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Sgml
{
    public class SgmlReader : XmlReader
    {
        /// <summary>The SGML text to read (the header before the first tag already removed).</summary>
        public TextReader InputStream { get; set; }
        /// <summary>Name of the document type ("OFX"); the tag rules are the OFX ones whatever it is.</summary>
        public string DocType { get; set; }

        XmlReader inner;
        XmlReader Inner
        {
            get
            {
                if (inner == null)
                {
                    string xml = ToXml(InputStream == null ? "" : InputStream.ReadToEnd());
                    inner = XmlReader.Create(new StringReader(xml),
                        new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment, DtdProcessing = DtdProcessing.Ignore });
                }
                return inner;
            }
        }

        static readonly Regex tagRx = new Regex(@"<(/?)([^\s<>/]+)[^<>]*?(/?)>", RegexOptions.Compiled);
        static readonly Regex ampRx = new Regex(@"&(?!(?:[A-Za-z]+|#[0-9]+|#x[0-9A-Fa-f]+);)", RegexOptions.Compiled);

        /// <summary>
        /// SGML (or already closed XML) → well-formed XML. Processing instructions, declarations and
        /// comments are dropped; attributes are not kept.
        /// </summary>
        static string ToXml(string sgml)
        {
            sgml = Regex.Replace(sgml, @"<\?.*?\?>|<!--.*?-->|<![^>]*>", "", RegexOptions.Singleline);
            var sb = new StringBuilder();
            var open = new List<string>();
            Match m = tagRx.Match(sgml);
            while (m.Success)
            {
                string name = m.Groups[2].Value;
                if (m.Groups[1].Value == "/")
                {
                    // an end tag closes every element left open inside it; a stray one is ignored
                    int i = open.LastIndexOf(name);
                    if (i >= 0)
                    {
                        for (int k = open.Count - 1; k >= i; k--)
                            sb.Append("</").Append(open[k]).Append('>');
                        open.RemoveRange(i, open.Count - i);
                    }
                    m = m.NextMatch();
                    continue;
                }
                if (m.Groups[3].Value == "/")
                {
                    sb.Append('<').Append(name).Append("/>");
                    m = m.NextMatch();
                    continue;
                }
                int start = m.Index + m.Length;
                Match next = m.NextMatch();
                int end = next.Success ? next.Index : sgml.Length;
                string text = sgml.Substring(start, end - start);
                int nl = text.IndexOfAny(new[] { '\r', '\n' });
                string value = (nl >= 0 && text.Substring(0, nl).Trim().Length > 0 ? text.Substring(0, nl) : text).Trim();
                if (value.Length > 0)
                {
                    // a leaf: its value, then its optional end tag
                    sb.Append('<').Append(name).Append('>').Append(Escape(value)).Append("</").Append(name).Append('>');
                    if (next.Success && next.Groups[1].Value == "/" && next.Groups[2].Value == name)
                        next = next.NextMatch();
                }
                else
                {
                    sb.Append('<').Append(name).Append('>');
                    open.Add(name);
                }
                m = next;
            }
            for (int k = open.Count - 1; k >= 0; k--)
                sb.Append("</").Append(open[k]).Append('>');
            return sb.ToString();
        }

        static string Escape(string v)
        {
            return ampRx.Replace(v, "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        public override int AttributeCount => Inner.AttributeCount;
        public override string BaseURI => Inner.BaseURI;
        public override int Depth => Inner.Depth;
        public override bool EOF => Inner.EOF;
        public override bool IsEmptyElement => Inner.IsEmptyElement;
        public override string LocalName => Inner.LocalName;
        public override string NamespaceURI => Inner.NamespaceURI;
        public override XmlNameTable NameTable => Inner.NameTable;
        public override XmlNodeType NodeType => Inner.NodeType;
        public override string Prefix => Inner.Prefix;
        public override ReadState ReadState => inner == null ? ReadState.Initial : inner.ReadState;
        public override string Value => Inner.Value;
        public override string GetAttribute(int i) => Inner.GetAttribute(i);
        public override string GetAttribute(string name) => Inner.GetAttribute(name);
        public override string GetAttribute(string name, string namespaceURI) => Inner.GetAttribute(name, namespaceURI);
        public override string LookupNamespace(string prefix) => Inner.LookupNamespace(prefix);
        public override bool MoveToAttribute(string name) => Inner.MoveToAttribute(name);
        public override bool MoveToAttribute(string name, string ns) => Inner.MoveToAttribute(name, ns);
        public override bool MoveToElement() => Inner.MoveToElement();
        public override bool MoveToFirstAttribute() => Inner.MoveToFirstAttribute();
        public override bool MoveToNextAttribute() => Inner.MoveToNextAttribute();
        public override bool Read() => Inner.Read();
        public override bool ReadAttributeValue() => Inner.ReadAttributeValue();
        public override void ResolveEntity() => Inner.ResolveEntity();
        public override void Close() { if (inner != null) inner.Close(); }
    }
}
