/*
 * Converts an XML file to compact JSON with Newtonsoft's SerializeXmlNode, loading it with no
 * XmlResolver.
 */
using System;
using System.IO;
using System.Xml;
using Newtonsoft.Json;

public class XmlToJson : BaseFileOps, ITextConvert
{
    public FileSet Convert(string file)
    {
        string name = Path.GetFileNameWithoutExtension(file);
        
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        doc.LoadXml(readFileBody(file));

        return new FileSet(JsonConvert.SerializeXmlNode(doc), name);
    }
}
