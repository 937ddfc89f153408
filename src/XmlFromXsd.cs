/*
 * Builds sample XML documents from XSD schemas and returns them as a FileSet of named items.
 * Convert goes through ConvertMany. Both ConvertMany and ConvertOne first add every path in
 * m.InputItems to one XmlSchemaSet, so that types split across several schema files can be found.
 * They then drive XmlSampleGenerator into a string. ConvertOne makes one sample with no root name
 * given, while ConvertMany makes one sample per global element of the converted file. Errors go to
 * m.HandleException, and any files already added are still returned.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using Microsoft.Xml.XMLGen;

public class XmlFromXsd : BaseFileOps, ITextConvert
{
    private Gen g;
    private Manager m;

    public XmlFromXsd(Manager man)
    {
        this.g = new Gen();
        this.m = man;
    }

    public FileSet Convert(string file)
    {
        return ConvertMany(file);
    }

    public FileSet ConvertOne(string file)
    {
        string shortname = System.IO.Path.GetFileNameWithoutExtension(file);
        FileSet result = new FileSet();

        XmlSchemaSet schemas = new XmlSchemaSet();
        XmlDocument doc = new XmlDocument();
        // Loading schema text into this document resolves no external resources such as a DTD, and
        // the same document is reloaded for each input path.
        doc.XmlResolver = null;
        try
        {
           
            #region xmlschema
            // The schema set does use a URL resolver, so include and import locations named in the
            // schemas can be fetched as they are added.
            schemas.XmlResolver = new XmlUrlResolver();
            foreach (string s in m.InputItems)
            {
                

                doc.LoadXml(readFileBody(s));
                XmlReader xmlData = new XmlNodeReader(doc);
                schemas.Add(null, xmlData);
            }

            #endregion
            // No root name is passed, so the generator chooses the root element.
            System.Xml.XmlQualifiedName rootElement = XmlQualifiedName.Empty;
            int maxThreshold = 50;
            int listLength = 50;
            System.IO.StringWriter sw = new System.IO.StringWriter();
            XmlTextWriter writer = new XmlTextWriter(sw);
            writer.Formatting = Formatting.Indented;
            XmlSampleGenerator generator = new XmlSampleGenerator(schemas, rootElement);
            // Both limits are fixed at 50, so these guards always hold.
            if (maxThreshold > 0) generator.MaxThreshold = maxThreshold;
            if (listLength > 0) generator.ListLength = listLength;

            generator.WriteXml(writer);

            string sample = sw.ToString();
            // An empty sample fails this check, and its AssertionException goes only to
            // HandleException; any other exception first shows the same hint through PlayEffect.
            Assertions.NonEmptyString(sample, "No data was generated from incoming XSD.\r\n" +
           "Schema could be stored into multiple XSD files.\r\n" +
           "Please make sure they all specified in step 1. "); ;
            result.files.Add(new FileItem{body= g.FormatXml(sample), name=shortname + "_sample" });
        }
        catch (AssertionException e)
        {
            m.HandleException(e);
        }
        catch (Exception e)
        {
            m.PlayEffect("msg", "No data was generated from incoming XSD.\r\n"+
           "Schema could be stored into multiple XSD files.\r\n" +
          "Please make sure they all specified in step 1. ");
            m.HandleException(e);
        }
        return result;
    }

    /// <summary>
    /// Reads the targetNamespace of the schema root inside m.RunSafe and returns an empty string
    /// unless a non-blank value was read.
    /// </summary>
    public string TargetNamespace(XmlDocument doc) { 
    
        string ret = String.Empty;
        m.RunSafe(delegate{
            var value = doc.DocumentElement.Attributes["targetNamespace"].Value;
            if (string.IsNullOrWhiteSpace(value) == false) ret = value;
        });

        return ret;
    }
    
    public FileSet ConvertMany(string file)
    {
        string shortname = System.IO.Path.GetFileNameWithoutExtension(file);
        FileSet result = new FileSet();

        XmlSchemaSet schemas = new XmlSchemaSet();
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        try
        {
            // The converted file is read on its own to find its namespace and top-level elements,
            // while samples use the schemas of all input paths.
            var xsd = this.ReadXmlDocument(file);
            string targetNamespace = TargetNamespace(xsd);

            #region xmlschema
            schemas.XmlResolver = new XmlUrlResolver();
            foreach (string s in m.InputItems)
            {


                doc.LoadXml(readFileBody(s));
                XmlReader xmlData = new XmlNodeReader(doc);
                schemas.Add(null, xmlData);
            }

            #endregion

            XmlElement info = xsd.DocumentElement;
            bool nothing = true;
            foreach (XmlNode n in info.ChildNodes)
            {

                // Only direct children of the schema root whose local name is element are taken,
                // so global declarations match whatever prefix the schema uses.
                if (n.LocalName == "element" && !string.IsNullOrWhiteSpace(n.Attributes["name"].Value))
                {
                    var name = n.Attributes["name"].Value;
                    XmlQualifiedName rootElement = new XmlQualifiedName(name);
                    int maxThreshold = 50;
                    int listLength = 50;
                    // Example: element order in schema urn:shop becomes {urn:shop}order, and for
                    // the file shop.xsd its sample is named shop_order_sample.
                    if (targetNamespace != string.Empty) rootElement = new XmlQualifiedName(name,targetNamespace);

                    System.IO.StringWriter sw = new System.IO.StringWriter();
                    XmlTextWriter writer = new XmlTextWriter(sw);
                    writer.Formatting = Formatting.Indented;
                    XmlSampleGenerator generator = new XmlSampleGenerator(schemas, rootElement);
                    if (maxThreshold > 0) generator.MaxThreshold = maxThreshold;
                    if (listLength > 0) generator.ListLength = listLength;
                    generator.WriteXml(writer);
                    string sample = sw.ToString();
                  
                    // Blank output adds no file, so nothing stays true if no named global element
                    // produced text.
                    if (!string.IsNullOrWhiteSpace(sample))
                    {
                        result.files.Add(new FileItem { body = g.FormatXml(sample), name = shortname + "_" + name + "_sample" });
                        nothing = false;
                    }

                }

              

                   
                
            }

            if(nothing) m.AppendResultFormat("No data generated from {0}.", System.IO.Path.GetFileName(file));

        }
        catch (AssertionException e)
        {
            m.HandleException(e);
        }
        catch (Exception e)
        {
            m.HandleException(e);
        }
        return result;
    }

}
