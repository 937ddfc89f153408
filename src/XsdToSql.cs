/*
 * Turns an XSD file into SQL text by running the Assets/xsd2sql XSLT stylesheet over it.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.Schema;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

public class XsdToSql : BaseFileOps, ITextConvert
{
public FileSet Convert(string file)
{
    string name = Path.GetFileNameWithoutExtension(file);
    BaseFileOps bop = new BaseFileOps();
    var xsd = bop.ReadXDocument(file);
    XslCompiledTransform xslt = new XslCompiledTransform();
    // XsltSettings(true, true) enables the document() function and embedded script, and
    // XmlUrlResolver lets the stylesheet load the files it references.
    XsltSettings setting = new XsltSettings(true, true);
    xslt.Load(AppDomain.CurrentDomain.BaseDirectory + @"/Assets/xsd2sql", setting, new XmlUrlResolver());
    string sqlData = String.Empty;
    using (StringWriter swriter = new StringWriter())
    {
        // The stylesheet's own output settings decide how the text is written.
        using (XmlWriter xwriter = XmlWriter.Create(swriter, xslt.OutputSettings))
        {
            xslt.Transform(xsd.CreateReader(), xwriter);
            sqlData = swriter.ToString();
        }
    }

    return new FileSet( sqlData, name);
            
}

}
