using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace Valdafen
{
    public class XmlParser : IParser, IStrimReader
    {
        private Manager m;
        BaseFileOps bp;

        public XmlParser(Manager m)
        {
            this.m = m;
            bp = new BaseFileOps(m);
        }

        public Dset GetData(string file)
        {
            var localFile = file;
            if (file.StartsWith("http://") || file.StartsWith("https://"))
            {
                localFile = bp.downloadFile(file);
            }

            var dset = new Dset(Path.GetFileNameWithoutExtension(localFile));

            var xp = new XmlIntoFlatData(m);
            var tb = new Tbl(localFile, xp.GetXmlData(localFile));

            dset.Add(tb, false, false);
            return dset;
        }

        DStrim IStrimReader.GetData(string file)
        {
            var localFile = file;
            if (file.StartsWith("http://") || file.StartsWith("https://"))
            {
                localFile = bp.downloadFile(file);
            }

            this.openedFile = localFile;
            var fs = new FileStrim(localFile);
            var t = new TblStrim(Path.GetFileNameWithoutExtension(localFile), localFile, fs, this);
            fs.tables.Add(t);
            var ds = new DStrim(m, null);
            ds.files.Add(fs);

            reader = System.Xml.XmlReader.Create(bp.ReadStream(openedFile));
            // MoveToContent skips the declaration and any leading whitespace or comments, leaving
            // the reader on the root element.
            reader.MoveToContent();

            return ds;
        }

        private string openedFile = null;
        private XmlReader reader;

        public object Current()
        {
            var line = new StrimRecord();
            line.body = new Dictionary<string, string>();
            if (reader.NodeType == XmlNodeType.Element) {
                // ReadFrom consumes the whole element and leaves the reader on the node after it;
                // a non-element node gives a record with an empty body and no element.
                var o = XNode.ReadFrom(reader) as XElement;
                if (o != null) { line.xelem = o; }
                consumed = true;
            }
            return line;
        }

        // Set when Current has read a whole element: the reader already stands on the next node.
        private bool consumed;

        public bool MoveNext()
        {
            // After ReadFrom the reader already stands on the next node, so Read is skipped to
            // avoid passing over a sibling.
            if (consumed) { consumed = false; return !reader.EOF; }
            //move to next records since its positioned at the beginning.
            return reader.Read();
        }

        public void Reset()
        {
            consumed = false;
            // Reset reopens the stream from openedFile and starts again at the root element.
            reader = System.Xml.XmlReader.Create(bp.ReadStream(openedFile));
            reader.MoveToContent();
        }
    }
}
