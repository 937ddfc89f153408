/*
 * Re-indents an XML file. The text is loaded into an XmlDocument with no XmlResolver, so external
 * resources are not fetched, and is written back with two-space indents, CRLF line breaks and no
 * declaration.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;

public class FormatXml : BaseFileOps, ITextConvert
{
    public FileSet Convert(string file)
    {
        string name = Path.GetFileNameWithoutExtension(file);

        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        
        doc.LoadXml(readFileBody(file));

        return new FileSet(Beautify(doc), name);   
    }

    public string Beautify(XmlDocument doc)
    {
        StringBuilder sb = new StringBuilder();
        XmlWriterSettings settings = new XmlWriterSettings
        {
            Indent = true,
            IndentChars = "  ",
            NewLineChars = "\r\n",
            NewLineHandling = NewLineHandling.Replace,
            OmitXmlDeclaration = true
        };
        // The writer must be disposed before sb is read, so that its buffered output is flushed.
        using (XmlWriter writer = XmlWriter.Create(sb, settings))
        {
            doc.Save(writer);
        }
        return sb.ToString();
    }
}
