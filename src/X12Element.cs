using OopFactory.X12.Parsing;
using OopFactory.X12.Parsing.Model;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;


    /// <summary>
    /// Parses X12 EDI into one flat table. Files up to maximumFilesize are parsed whole, and larger
    /// ones are parsed in batches of transactions.
    /// </summary>
    public class X12Element : IParser
    {
        Manager m;
        XmlIntoFlatData x;
        Gen g;
        public X12Element(Manager man)
        {
            m = man;
            g = new Gen();
        }

        public Dset GetData(string fileName)
        {
            var ret = new Dset(System.IO.Path.GetFileNameWithoutExtension(fileName));
            var t = new Tbl(ret.sourceName);
            ret.Add(t, false, false);

            //Maximum filesize.
            int maximumFilesize = 10241440;
            bool throwExceptionOnSyntaxErrors = false;

            string tempfilepath = System.IO.Path.GetTempFileName();

            // Create a new parser instance.
            X12Parser parser = new X12Parser(throwExceptionOnSyntaxErrors);
            parser.ParserWarning += new X12Parser.X12ParserWarningEventHandler(parser_ParserWarning);


            //First thing to do is to check if the file is in unicode format.
            byte[] bytes = new byte[6];

            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                fs.Read(bytes, 0, 6);
                fs.Close();
            }


            Encoding encoding;
            // Zeros at odd byte offsets in the first six bytes mean UTF-16 little-endian, for
            // example "I\0S\0A\0". Any other file is read as UTF-8. A file shorter than six bytes
            // leaves zero bytes in the buffer.
            if ((bytes[1] == 0) && (bytes[3] == 0) && (bytes[5] == 0))
            {
                encoding = System.Text.Encoding.Unicode;
            }
            else
            {
                encoding = System.Text.Encoding.UTF8;
            }
            //Now that we have determined the encoding we will continue.



            //This is a small enough file that we can fully read and parse the file passed in.
            if (new FileInfo(fileName).Length <= maximumFilesize)
            {

                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    // Perform file-level parsing of the file and assign results to a stream.
                    List<Interchange> interchanges;
                    interchanges = parser.ParseMultiple(fs, encoding);

                    AddInterchangesToTable(t, interchanges);
                }
            }
            else //Since the file was too big we do the next class of processing.
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    X12StreamReader reader = new X12StreamReader(fs, encoding);
                    X12FlatTransaction ft = reader.ReadNextTransaction();
                    X12FlatTransaction nextFt = reader.ReadNextTransaction();
                    // The loop ends when the reader returns a transaction whose first entry is
                    // empty.
                    while (!string.IsNullOrEmpty(nextFt.Transactions.First()))
                    {
                        //We want to glom together the largest bundles possible. Test if adding the transaction would put us over our max size...
                        //Also, we need to make sure that the ISA and GS control numbers are the same for consistency and then we can join the transactions.
                        if ((ft.GetSize() + nextFt.GetSize() < maximumFilesize) && (ft.IsaSegment == nextFt.IsaSegment) && (ft.GsSegment == nextFt.GsSegment))
                        {
                            ft.Transactions.AddRange(nextFt.Transactions);
                        }
                        else
                        {
                            List<Interchange> interchanges = parser.ParseMultiple(ft.ToString());
                            AddInterchangesToTable(t, interchanges);

                            ft = nextFt;
                        }
                        //Read ahead successfully.
                        nextFt = reader.ReadNextTransaction();

                    }
                    //We haven't written our last output yet.
                    using (FileStream writestream = new FileStream(tempfilepath, FileMode.Create))
                    {
                        // This parses the final batch. The file stream opened here only creates or
                        // empties the temporary file, and it is never written.
                        List<Interchange> interchanges = parser.ParseMultiple(ft.ToString());
                        AddInterchangesToTable(t, interchanges);
                    }
                }
            }

            return ret;
        }
        void AddInterchangesToTable(Tbl t, List<Interchange> interchanges)
        {
            foreach (var item in interchanges)
            {
                item.FillRow("SegmentId", item.SegmentId, t);
            }

        }


        void parser_ParserWarning(object sender, X12ParserWarningEventArgs args)
        {
            // Parser warnings are logged and do not stop parsing.
            Logger.LogWeb(5, args.Message);
        }
    }

/// <summary>
/// Rows of one interchange for the flat X12 table.
/// </summary>
public static class X12Extensions
{
    /// <summary>
    /// Adds one row a segment, ISA to IEA, each holding its element values (ISA01, BEG03, CLM0501
    /// for a composite part...). The row of the interchange's own ISA segment gets {name: value};
    /// every other row gets {name: its segment id}.
    /// </summary>
    public static void FillRow(this Interchange interchange, string name, object value, Tbl t)
    {
        var ms = new MemoryStream();
        interchange.Serialize(ms);
        ms.Position = 0;
        XElement root = XDocument.Load(ms).Root;
        string[] containers = { "Interchange", "FunctionGroup", "Transaction" };
        foreach (XElement seg in root.Descendants().Where(e => containers.Contains(e.Parent.Name.LocalName) && !containers.Contains(e.Name.LocalName)))
        {
            var row = t.newRecord();
            row[name] = seg.Parent == root && seg.Name.LocalName == "ISA" ? value + "" : seg.Name.LocalName;
            foreach (XElement el in seg.Descendants().Where(e => !e.HasElements))
                row[el.Name.LocalName] = el.Value;
        }
    }
}
