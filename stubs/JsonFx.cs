// Stand-in for the JsonFx library (not served by any registry): only JsonFx.Xml.XmlWriter.Write,
// as YamlToXml calls it. It writes the object tree that YamlDotNet deserializes (dictionaries,
// lists, scalars) as XML: one root element, dictionary keys as child element names, list items
// as repeated elements, scalars as text.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Xml;

namespace JsonFx.Xml
{
    public class XmlWriter
    {
        const string RootName = "root";
        const string ItemName = "item";

        public string Write(object data)
        {
            var sw = new StringWriter();
            using (var w = System.Xml.XmlWriter.Create(sw, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                WriteElement(w, RootName, data);
            }
            return sw.ToString();
        }

        void WriteElement(System.Xml.XmlWriter w, string name, object value)
        {
            w.WriteStartElement(name);
            WriteContent(w, value);
            w.WriteEndElement();
        }

        void WriteContent(System.Xml.XmlWriter w, object value)
        {
            if (value == null) return;
            if (value is IDictionary map)
            {
                foreach (DictionaryEntry e in map)
                {
                    string name = XmlConvert.EncodeLocalName(Convert.ToString(e.Key, CultureInfo.InvariantCulture));
                    // A list under a key repeats the key's element once per item.
                    if (e.Value is IList items) foreach (var v in items) WriteElement(w, name, v);
                    else WriteElement(w, name, e.Value);
                }
            }
            else if (value is IList list)
            {
                foreach (var v in list) WriteElement(w, ItemName, v);
            }
            else w.WriteString(Convert.ToString(value, CultureInfo.InvariantCulture));
        }
    }
}
