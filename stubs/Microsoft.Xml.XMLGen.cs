// Stand-in for Microsoft.Xml.XMLGen (the XmlSampleGenerator, not served by any registry): only
// the members XmlFromXsd calls. It compiles an XmlSchemaSet and writes a sample instance of one
// top-level element: its content model (sequence/choice/all, groups, extension/restriction,
// attributes) with type-correct values (first enumeration value, numeric bounds, lengths, a best
// effort for patterns). Wildcards (xs:any, xs:anyAttribute) are left out.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace Microsoft.Xml.XMLGen
{
    public class XmlSampleGenerator
    {
        const string XsiNs = "http://www.w3.org/2001/XMLSchema-instance";
        readonly XmlSchemaSet schemas;
        readonly XmlQualifiedName rootElement;
        readonly List<XmlSchemaType> path = new List<XmlSchemaType>();
        readonly XmlNamespaceManager nsm = new XmlNamespaceManager(new NameTable());
        int maxThreshold = 10, listLength = 3, idCount;

        /// <summary>The most repeats written for an element or group with maxOccurs above 1
        /// (two are written when allowed; minOccurs always wins).</summary>
        public int MaxThreshold { set { maxThreshold = value; } }

        /// <summary>The most items written in an xs:list value (three when allowed; length facets
        /// win).</summary>
        public int ListLength { set { listLength = value; } }

        /// <summary>An empty root name means the first global element of the set.</summary>
        public XmlSampleGenerator(XmlSchemaSet schemas, XmlQualifiedName rootElement)
        {
            this.schemas = schemas;
            this.rootElement = rootElement ?? XmlQualifiedName.Empty;
            if (!schemas.IsCompiled) schemas.Compile();
        }

        /// <summary>Writes nothing when the root element is not declared in the set.</summary>
        public void WriteXml(XmlWriter writer)
        {
            XmlSchemaElement root = null;
            if (rootElement.IsEmpty)
            {
                foreach (XmlSchema s in schemas.Schemas())
                    foreach (var e in s.Items.OfType<XmlSchemaElement>())
                        if (root == null && !e.IsAbstract) root = schemas.GlobalElements[e.QualifiedName] as XmlSchemaElement;
            }
            else root = schemas.GlobalElements[rootElement] as XmlSchemaElement;
            if (root != null) WriteElement(writer, root);
            writer.Flush();
        }

        void WriteElement(XmlWriter w, XmlSchemaElement e)
        {
            if (!e.RefName.IsEmpty && schemas.GlobalElements[e.RefName] is XmlSchemaElement g) e = g;
            // An abstract head element is replaced by the first member of its substitution group.
            if (e.IsAbstract)
                e = schemas.GlobalElements.Values.OfType<XmlSchemaElement>()
                    .FirstOrDefault(x => !x.IsAbstract && x.SubstitutionGroup == e.QualifiedName);
            if (e == null) return;

            XmlSchemaType type = e.ElementSchemaType;
            w.WriteStartElement(e.QualifiedName.Name, e.QualifiedName.Namespace);
            if (type is XmlSchemaComplexType ct && ct.IsAbstract)
            {
                // An abstract type is written as its first concrete derived type, named by xsi:type.
                var d = schemas.GlobalTypes.Values.OfType<XmlSchemaComplexType>()
                    .FirstOrDefault(x => !x.IsAbstract && XmlSchemaType.IsDerivedFrom(x, ct, XmlSchemaDerivationMethod.Empty));
                if (d != null)
                {
                    w.WriteStartAttribute("xsi", "type", XsiNs);
                    w.WriteQualifiedName(d.QualifiedName.Name, d.QualifiedName.Namespace);
                    w.WriteEndAttribute();
                    type = d;
                }
            }

            path.Add(e.ElementSchemaType);
            if (type is XmlSchemaComplexType c)
            {
                foreach (XmlSchemaAttribute a in c.AttributeUses.Values)
                {
                    if (a.Use == XmlSchemaUse.Prohibited) continue;
                    w.WriteAttributeString(a.QualifiedName.Name, a.QualifiedName.Namespace,
                        a.FixedValue ?? a.DefaultValue ?? Value(a.AttributeSchemaType));
                }
                if (c.ContentType == XmlSchemaContentType.TextOnly)
                    w.WriteString(e.FixedValue ?? e.DefaultValue ?? Value(c));
                else if (c.ContentType != XmlSchemaContentType.Empty)
                    WriteParticle(w, c.ContentTypeParticle);
            }
            else if (type != null) w.WriteString(e.FixedValue ?? e.DefaultValue ?? Value(type));
            path.RemoveAt(path.Count - 1);
            w.WriteEndElement();
        }

        // True for an element whose type is already being written further up: writing it would
        // not end, so it is left out where the schema allows.
        bool Recursive(XmlSchemaParticle p)
        {
            if (!(p is XmlSchemaElement e)) return false;
            if (!e.RefName.IsEmpty && schemas.GlobalElements[e.RefName] is XmlSchemaElement g) e = g;
            return e.ElementSchemaType != null && path.Contains(e.ElementSchemaType);
        }

        void WriteParticle(XmlWriter w, XmlSchemaParticle p)
        {
            if (p == null || (Recursive(p) && (p.MinOccurs == 0 || path.Count > 32))) return;
            decimal n = p.MaxOccurs > 1 ? Math.Min(2, maxThreshold) : 1;
            n = Math.Min(Math.Max(n, p.MinOccurs), p.MaxOccurs);
            for (int i = 0; i < n; i++)
            {
                switch (p)
                {
                    case XmlSchemaElement e: WriteElement(w, e); break;
                    case XmlSchemaGroupRef g: WriteParticle(w, g.Particle); break;
                    case XmlSchemaChoice c:
                        var items = c.Items.OfType<XmlSchemaParticle>().ToList();
                        WriteParticle(w, items.FirstOrDefault(x => !Recursive(x) && !(x is XmlSchemaAny)) ?? items.FirstOrDefault());
                        break;
                    case XmlSchemaGroupBase b:
                        foreach (var x in b.Items.OfType<XmlSchemaParticle>()) WriteParticle(w, x);
                        break;
                }
            }
        }

        // The facets of a type and the types it restricts, the most derived first.
        static List<XmlSchemaFacet> Facets(XmlSchemaType t)
        {
            var r = new List<XmlSchemaFacet>();
            for (; t != null; t = t.BaseXmlSchemaType)
            {
                XmlSchemaObjectCollection f = null;
                if (t is XmlSchemaSimpleType st && st.Content is XmlSchemaSimpleTypeRestriction sr) f = sr.Facets;
                if (t is XmlSchemaComplexType ct && ct.ContentModel?.Content is XmlSchemaSimpleContentRestriction cr) f = cr.Facets;
                if (f != null) r.AddRange(f.OfType<XmlSchemaFacet>());
            }
            return r;
        }

        static T Content<T>(XmlSchemaType t) where T : class
        {
            for (; t != null; t = t.BaseXmlSchemaType)
                if (t is XmlSchemaSimpleType st && st.Content is T c) return c;
            return null;
        }

        bool Valid(XmlSchemaType t, string s)
        {
            try { t.Datatype.ParseValue(s, nsm.NameTable, nsm); return true; }
            catch (Exception) { return false; }
        }

        static int? Int(List<XmlSchemaFacet> f, Type kind)
        {
            var x = f.FirstOrDefault(kind.IsInstanceOfType);
            return x != null && int.TryParse(x.Value, out int v) ? v : (int?)null;
        }

        /// <summary>A sample value of a simple type (or of a complex type with simple content).</summary>
        string Value(XmlSchemaType t)
        {
            if (t?.Datatype == null) return "";
            var f = Facets(t);
            var en = f.OfType<XmlSchemaEnumerationFacet>().FirstOrDefault();
            if (en != null) return en.Value;

            int? len = Int(f, typeof(XmlSchemaLengthFacet)), min = Int(f, typeof(XmlSchemaMinLengthFacet)),
                max = Int(f, typeof(XmlSchemaMaxLengthFacet));
            var cand = new List<string>();
            switch (t.Datatype.Variety)
            {
                case XmlSchemaDatatypeVariety.List:
                    var item = Content<XmlSchemaSimpleTypeList>(t)?.BaseItemType;
                    int n = len ?? Math.Max(min ?? 0, Math.Min(Math.Min(3, listLength), max ?? int.MaxValue));
                    cand.Add(string.Join(" ", Enumerable.Range(0, n).Select(i => item != null ? Value(item) : "item")));
                    break;
                case XmlSchemaDatatypeVariety.Union:
                    var u = Content<XmlSchemaSimpleTypeUnion>(t);
                    if (u?.BaseMemberTypes != null) cand.AddRange(u.BaseMemberTypes.Select(Value));
                    break;
                default:
                    var code = t.Datatype.TypeCode;
                    foreach (var p in f.OfType<XmlSchemaPatternFacet>()) cand.Add(FromPattern(p.Value));
                    string b = Sample(code);
                    cand.Add(b);
                    if (len != null || min != null || max != null)
                    {
                        int want = len ?? Math.Max(min ?? 0, Math.Min(b.Length, max ?? int.MaxValue));
                        if (code == XmlTypeCode.HexBinary) cand.Add(string.Concat(Enumerable.Repeat("0A", want)));
                        else if (code == XmlTypeCode.Base64Binary) cand.Add(System.Convert.ToBase64String(new byte[want]));
                        else cand.Add(Fit(b, want));
                    }
                    cand.AddRange(Bounds(f, code));
                    break;
            }
            return cand.FirstOrDefault(c => Valid(t, c)) ?? cand.FirstOrDefault() ?? "";
        }

        static string Fit(string s, int n)
        {
            var sb = new StringBuilder(s);
            while (sb.Length < n) sb.Append('x');
            return sb.ToString(0, n);
        }

        // Values at or just inside the bounds; the inclusive bounds themselves suit any ordered
        // type (dates too).
        static IEnumerable<string> Bounds(List<XmlSchemaFacet> f, XmlTypeCode code)
        {
            string Get<T>() => f.OfType<T>().Cast<XmlSchemaFacet>().FirstOrDefault()?.Value;
            string minI = Get<XmlSchemaMinInclusiveFacet>(), maxI = Get<XmlSchemaMaxInclusiveFacet>(),
                minE = Get<XmlSchemaMinExclusiveFacet>(), maxE = Get<XmlSchemaMaxExclusiveFacet>();
            var r = new List<string>();
            if (minI != null) r.Add(minI);
            if (maxI != null) r.Add(maxI);
            decimal? Num(string s) => decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : (decimal?)null;
            decimal? lo = Num(minI ?? minE), hi = Num(maxI ?? maxE);
            if (lo != null && hi != null) r.Add(((lo + hi) / 2).Value.ToString(CultureInfo.InvariantCulture));
            if (lo != null) r.Add((lo + 1).Value.ToString(CultureInfo.InvariantCulture));
            if (hi != null) r.Add((hi - 1).Value.ToString(CultureInfo.InvariantCulture));
            if (lo != null && hi != null) r.Add(Math.Floor((lo + hi).Value / 2).ToString(CultureInfo.InvariantCulture));
            return r;
        }

        string Sample(XmlTypeCode code)
        {
            switch (code)
            {
                case XmlTypeCode.Boolean: return "true";
                case XmlTypeCode.Float: case XmlTypeCode.Double: case XmlTypeCode.Decimal: return "1.5";
                case XmlTypeCode.Integer: case XmlTypeCode.NonNegativeInteger: case XmlTypeCode.PositiveInteger:
                case XmlTypeCode.Long: case XmlTypeCode.Int: case XmlTypeCode.Short: case XmlTypeCode.Byte:
                case XmlTypeCode.UnsignedLong: case XmlTypeCode.UnsignedInt: case XmlTypeCode.UnsignedShort:
                case XmlTypeCode.UnsignedByte: return "1";
                case XmlTypeCode.NonPositiveInteger: return "0";
                case XmlTypeCode.NegativeInteger: return "-1";
                case XmlTypeCode.DateTime: return "2024-01-31T12:00:00";
                case XmlTypeCode.Date: return "2024-01-31";
                case XmlTypeCode.Time: return "12:00:00";
                case XmlTypeCode.Duration: return "P1D";
                case XmlTypeCode.GYear: return "2024";
                case XmlTypeCode.GYearMonth: return "2024-01";
                case XmlTypeCode.GMonth: return "--01";
                case XmlTypeCode.GDay: return "---31";
                case XmlTypeCode.GMonthDay: return "--01-31";
                case XmlTypeCode.HexBinary: return "0A0B";
                case XmlTypeCode.Base64Binary: return "AAEC";
                case XmlTypeCode.AnyUri: return "http://example.com/";
                case XmlTypeCode.Language: return "en";
                case XmlTypeCode.Id: return "id" + (++idCount);
                case XmlTypeCode.Idref: return "id1";
                case XmlTypeCode.QName: case XmlTypeCode.Name: case XmlTypeCode.NCName:
                case XmlTypeCode.NmToken: case XmlTypeCode.Entity: return "name";
                default: return "text";
            }
        }

        // A string the pattern matches, best effort: the first branch of each alternation, one
        // repeat for ?, * and +, the lower count of {n,m}, the first character a class allows.
        static string FromPattern(string p)
        {
            int i = 0;
            return Alt(p, ref i);
        }

        static string Alt(string p, ref int i)
        {
            string s = Seq(p, ref i);
            while (i < p.Length && p[i] == '|') { i++; Seq(p, ref i); }
            return s;
        }

        static string Seq(string p, ref int i)
        {
            var sb = new StringBuilder();
            while (i < p.Length && p[i] != '|' && p[i] != ')')
            {
                string atom = Atom(p, ref i);
                int n = 1;
                if (i < p.Length && (p[i] == '?' || p[i] == '*' || p[i] == '+')) i++;
                else if (i < p.Length && p[i] == '{')
                {
                    int end = p.IndexOf('}', i);
                    var q = p.Substring(i + 1, end - i - 1).Split(',');
                    n = int.Parse(q[0], CultureInfo.InvariantCulture);
                    if (n == 0 && q.Length > 1 && q[1] != "0") n = 1;
                    i = end + 1;
                }
                for (int k = 0; k < n; k++) sb.Append(atom);
            }
            return sb.ToString();
        }

        static string Atom(string p, ref int i)
        {
            char c = p[i++];
            if (c == '(')
            {
                string s = Alt(p, ref i);
                i++;
                return s;
            }
            if (c == '[') return Class(p, ref i).ToString();
            if (c == '\\') return Escape(p, ref i).ToString();
            return c == '.' ? "a" : c.ToString();
        }

        // Characters standing for an escape: \d a digit, \s a space, \p{..} a letter, ...
        static char Escape(string p, ref int i)
        {
            char c = p[i++];
            if ((c == 'p' || c == 'P') && i < p.Length && p[i] == '{')
            {
                string cat = p.Substring(i + 1, p.IndexOf('}', i) - i - 1);
                i += cat.Length + 2;
                if (c == 'p') return cat.StartsWith("Lu") ? 'A' : cat.StartsWith("N") ? '1' : 'a';
            }
            switch (c)
            {
                case 'd': return '1';
                case 's': return ' ';
                case 'n': return '\n';
                case 'r': return '\r';
                case 't': return '\t';
                case 'w': case 'i': case 'c': case 'D': case 'S': return 'a';
                case 'W': case 'I': case 'C': case 'P': return '-';
                default: return c;
            }
        }

        static char Char(string p, ref int i)
        {
            if (p[i] != '\\') return p[i++];
            i++;
            return Escape(p, ref i);
        }

        static char Class(string p, ref int i)
        {
            bool neg = i < p.Length && p[i] == '^';
            if (neg) i++;
            var ranges = new List<(char lo, char hi)>();
            while (i < p.Length && p[i] != ']')
            {
                if (p[i] == '-' && i + 1 < p.Length && p[i + 1] == '[')
                {
                    // A subtraction such as [a-z-[aeiou]] is skipped: the first allowed character
                    // is rarely the one subtracted.
                    int depth = 0;
                    do { if (p[i] == '[') depth++; if (p[i] == ']') depth--; i++; } while (depth > 0);
                    continue;
                }
                char lo = Char(p, ref i), hi = lo;
                if (i + 1 < p.Length && p[i] == '-' && p[i + 1] != ']' && p[i + 1] != '[')
                {
                    i++;
                    hi = Char(p, ref i);
                }
                ranges.Add((lo, hi));
            }
            i++;
            if (!neg) return ranges.Count > 0 ? ranges[0].lo : 'a';
            return "aA0x_-. ".FirstOrDefault(ch => !ranges.Any(r => ch >= r.lo && ch <= r.hi));
        }
    }
}
