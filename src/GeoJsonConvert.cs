/*
 * Turns XML into GeoJSON text through GeoJsonRootObject.ConvertFrom, taking the XML from a file
 * path, a string or an already loaded XmlDocument. Every entry point hands exceptions to the
 * manager's HandleException and returns an empty string instead of throwing.
 */
using BilSimser.GeoJson;
using BilSimser.GeoJson.GeoJson;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

public class GeoJsonConvert : ITextConvert
{
    Manager m;

    public GeoJsonConvert(Manager man)
    {
        m = man;
    }

    public string ConvertFile(string path)
    {
        string res = "";
        try
        {
           XmlDocument doc = new XmlDocument();
           // With no resolver, loading fetches no external DTDs or entities named in the XML.
           doc.XmlResolver = null;
           doc.Load(path);
           res = DoConvert(doc);
        }
        catch (Exception e)
        {
            m.HandleException(e);
        }
        return res;
    }

    public string OwnConvert(string input)
    {
        string res = "";
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(input);
            res = DoConvert(doc);
        }
        catch (Exception e)
        {
            m.HandleException(e);
        }
        return res;
    }

    public string Convert(XmlDocument doc)
    {
        string res = "";
        try
        {
            res = DoConvert(doc);
        }
        catch (Exception e)
        {
            m.HandleException(e);
        }
        return res;
    }

    private string DoConvert(XmlDocument doc)
    {
        GeoJsonRootObject r = new GeoJsonRootObject();
        return r.ConvertFrom(doc);
    }


    /// <summary>
    /// Pairs the converted text with the file's name minus its extension; a failed conversion
    /// yields empty text.
    /// </summary>
    public FileSet Convert(string file)
    {
        return new FileSet(ConvertFile(file), Path.GetFileNameWithoutExtension(file));
    }
}
