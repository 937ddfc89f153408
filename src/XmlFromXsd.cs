using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using Microsoft.Xml.XMLGen;

/// <summary>
/// Generates sample XML documents from the XSD files listed in the manager's input items.
/// </summary>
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
        // The document loads schema text without resolving external references. The schema set
        // below does get a URL resolver, so includes and imports between schemas can still be
        // followed.
        doc.XmlResolver = null;
        try
        {
           
            #region xmlschema
            schemas.XmlResolver = new XmlUrlResolver();
            // Every input file goes into one schema set, so types split across several XSD files
            // resolve together. The same document object is reloaded on each pass.
            foreach (string s in m.InputItems)
            {
                

                doc.LoadXml(readFileBody(s));
                XmlReader xmlData = new XmlNodeReader(doc);
                schemas.Add(null, xmlData);
            }

            #endregion
            // An empty root name leaves the choice of root element to the generator.
            System.Xml.XmlQualifiedName rootElement = XmlQualifiedName.Empty;
            int maxList = 50;
            int maxdepth = 50;
            UnicodeEncoding encoding = new UnicodeEncoding();
            System.IO.StringWriter sw = new System.IO.StringWriter();
            XmlTextWriter writer = new XmlTextWriter(sw);
            writer.Formatting = Formatting.Indented;
            XmlSampleGenerator xsg = new XmlSampleGenerator(schemas, rootElement);
            // Both limits are 50; the checks for a positive value mean zero leaves the generator's
            // defaults in place.
            if (maxList > 0) xsg.MaxThreshold = maxList;
            if (maxdepth > 0) xsg.ListLength = maxdepth;

            xsg.WriteXml(writer);

            string sout = sw.ToString();
            // Empty output raises an assertion failure, which is reported without the extra
            // message the general catch shows.
            Assertions.NonEmptyString(sout, "No data was generated from incoming XSD.\r\n" +
           "Schema could be stored into multiple XSD files.\r\n" +
           "Please make sure they all specified in step 1. "); ;
            result.files.Add(new FileItem{body= g.FormatXml(sout), name=shortname + "_sample" });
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
        // If anything failed, the set comes back with no files.
        return result;
    }

    public string TargetScheme(XmlDocument doc) { 
    
        string ret = String.Empty;
        // A schema without targetNamespace makes Value throw. RunSafe absorbs that, and the result
        // stays empty.
        m.RunSafe(delegate{
            var research = doc.DocumentElement.Attributes["targetNamespace"].Value;
            if (string.IsNullOrWhiteSpace(research) == false) ret = research;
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
            // Root candidates come from this one file, while types still resolve against all input
            // items.
            var x = this.ReadXmlDocument(file);
            string targetScheme = TargetScheme(x);

            #region xmlschema
            schemas.XmlResolver = new XmlUrlResolver();
            foreach (string s in m.InputItems)
            {


                doc.LoadXml(readFileBody(s));
                XmlReader xmlData = new XmlNodeReader(doc);
                schemas.Add(null, xmlData);
            }

            #endregion

            XmlElement info = x.DocumentElement;
            string scheme = info.LocalName;
            bool nothing = true;
            foreach (XmlNode n in info.ChildNodes)
            {

                // Only top-level "element" declarations, matched by local name under any prefix,
                // become sample roots. An element without a name attribute throws, and the catch
                // then ends the whole loop.
                if (n.LocalName == "element" && !string.IsNullOrWhiteSpace(n.Attributes["name"].Value))
                {
                    var name = n.Attributes["name"].Value;
                    XmlQualifiedName rootElement = new XmlQualifiedName(name);
                    int maxList = 50;
                    int maxdepth = 50;
                    // Roots must carry the target namespace, or the generator will not find them
                    // in the schema set.
                    if (targetScheme != string.Empty) rootElement = new XmlQualifiedName(name,targetScheme);

                    UnicodeEncoding encoding = new UnicodeEncoding();
                    System.IO.StringWriter sw = new System.IO.StringWriter();
                    XmlTextWriter writer = new XmlTextWriter(sw);
                    writer.Formatting = Formatting.Indented;
                    XmlSampleGenerator xsg = new XmlSampleGenerator(schemas, rootElement);
                    if (maxList > 0) xsg.MaxThreshold = maxList;
                    if (maxdepth > 0) xsg.ListLength = maxdepth;
                    xsg.WriteXml(writer);
                    string sout = sw.ToString();
                  
                    // Empty results are skipped. Each remaining root gets its own file; for
                    // "orders.xsd" with element "item" the name is "orders_item_sample".
                    if (!string.IsNullOrWhiteSpace(sout))
                    {
                        result.files.Add(new FileItem { body = g.FormatXml(sout), name = shortname + "_" + name + "_sample" });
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
