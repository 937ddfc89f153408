/*
 * Converts a QFX file's SGML body to XML with SgmlReader, writes that XML to a temporary file and
 * reads it back with XmlParser, adding the tables it returns to a new Dset. StripHeader drops
 * everything before the first '<' so the plain-text header does not reach the SGML reader.
 * SGMLToXML then removes every line break from the output.
 */
using Valdafen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;


    public class QfxGeneric : IParser
    {
        Manager m;
        public QfxGeneric(Manager m)
        {
            this.m = m;
            this.fop = new BaseFileOps(m);
        }
        BaseFileOps fop;
        public Dset GetData(string qfxpath)
        {
            var ret = new Dset(qfxpath);
            var converted = SGMLToXML(fop.readFileBody(qfxpath));
            var tempf = System.IO.Path.GetTempFileName();
            fop.WriteToFile(tempf, converted);
            XmlParser xp = new XmlParser(m);
            ret.Add(xp.GetData(tempf));
            return ret;
        }

        public void AddIfNotEmpty(Tbl t, Dictionary<string, string> rec, string name, object val)
        {
            if (val == null)
                return;
            rec[name] = string.Format("{0}", val);
            if (!t.Schema.ContainsKey(name))
                t.Schema.Add(name, new ColumnSchema(name, val.GetType()));
        }

        string SGMLToXML(string file)
        {
            Sgml.SgmlReader sgmlReader = new Sgml.SgmlReader();
            var ret = StripHeader(file);
            sgmlReader.InputStream = new System.IO.StringReader(ret);
            sgmlReader.DocType = "OFX";

            var sw = new System.IO.StringWriter();
            XmlTextWriter xw = new XmlTextWriter(sw);

            while (!sgmlReader.EOF)
                xw.WriteNode(sgmlReader, true);
            xw.Flush();
            xw.Close();

            var ft = sw.ToString().TrimStart();
            var split = ft.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

            // Joining the pieces with no separator removes all line breaks: "<A>\n<B>" becomes
            // "<A><B>", and text spanning lines is glued together without a space.
            return string.Join("", split);
        }

        string StripHeader(string file)
        {
            // Keeps the text from the first '<' onward, then trims it.
            return file.Substring(file.IndexOf('<')).Trim();
        }
    }
