/*
 * Builds an HTML documentation page from an XSD file. Run loads the schema and, unless the
 * profile's r is 5, renames elements through PokocatiXsd and uses Manager.DemkoDoc as the title.
 * It then applies the Assets/xdoc stylesheet and returns a one-file FileSet, optionally with a Pdf
 * pre-save step. PokocatiXsdWithXMlDocument applies the same renaming through an XPathNavigator.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using System.Linq;
using System.Xml.XPath;


/// <summary>
/// XML Schema documentation utility.  
/// </summary>
/// <remarks >
///  http://stackoverflow.com/questions/2763412/xml-schema-documentation-tools
///  http://www.xmlsoft.org/examples/tree2.c
///  http://xmlsoft.org/examples/index.html
///  http://stackoverflow.com/questions/1008019/c-sharp-iterating-through-directory-tree
/// </remarks>
internal class XsdDoc : BaseFileOps , IRunnable
{
   /// <summary>
   /// g.tag supplies the suffix of the output file name.
   /// </summary>
   Gen g;
    /// <summary>
    /// Set in the constructor; when true, Run attaches a Pdf processor to the output item.
    /// </summary>
    bool inpdf;
    public XsdDoc(Manager man, bool pdf = false)
        :base(man)
    {
        g = new Gen();
        inpdf = pdf;
    }

    public FileSet Run(bool dry, string file)
    {

        BaseFileOps inm_fom_doc = new BaseFileOps();
        XDocument doc = inm_fom_doc.ReadXDocument(file);

        // Exceptions from renaming go to HandleException, and the document is still transformed.
        if (m.Profile.r != 5)
        {
            try
            {
                PokocatiXsd(doc);
            }
            catch (Exception e)
            {
                m.HandleException(e);
            }
        }
        XslCompiledTransform transform = new XslCompiledTransform();
        // The stylesheet is loaded on each Run from a path under the application's base directory.
        transform.Load(AppDomain.CurrentDomain.BaseDirectory + "/Assets/xdoc");

        string html = string.Empty;

        using (StringWriter stringWriter = new StringWriter())
        {
            using (XmlWriter writer = XmlWriter.Create(stringWriter, transform.OutputSettings))
            {
                transform.Transform(doc.CreateReader(), writer);
                html = stringWriter.ToString();
                if (m.Profile.r != 5)
                {
                    // The replacement only takes effect if the stylesheet's output contains that
                    // exact heading text.
                    html = html.Replace("XML Schema Documentation", Manager.DemkoDoc);
                }
                else
                {
                    html = html.Replace("XML Schema Documentation", Path.GetFileNameWithoutExtension(file) + " Schema Documentation");
                }
            }
        }

        FileSet ret = new FileSet();
        FileItem sheet1 = new FileItem();
        sheet1.body = html;
        // An input of orders.xsd gives "orders-" followed by g.tag and ".html".
        sheet1.name = Path.GetFileNameWithoutExtension(file) + "-" + g.tag + ".html";
        if (inpdf)
        {
            sheet1.preSaveProcessor = new Pdf(m, ConvTypes.FlatTable);
        }
        ret.files.Add(sheet1);

        return ret;
    }

    /// <summary>
    /// Walks every element in the XML Schema namespace that has a name attribute. freeCount allows
    /// at most one element to get the fixed name, and a coin flip decides which one. Otherwise
    /// roll(0, 9) returns 0 to 8, so only 7 or 8 (2 in 9) add a marker, placed before or after the
    /// name with an underscore half the time; "Order" may become "Demo_Order" or "OrderOnlyDemo".
    /// </summary>
    public void PokocatiXsd(XDocument doc)
    {
        var ns = (XNamespace)"http://www.w3.org/2001/XMLSchema";
        int freeCount = 0;
        foreach (var v in  doc.Descendants (ns + "element"))
        {
            var a = v.Attribute("name");
            if (a != null)
            {
                string n = a.Value;
                if (Roll.Y && freeCount == 0)
                {
                    var ua = v.Attribute("name");
                    ua.Value = "ThisIsDemoUnlockAppToGetFullSchema";
                    freeCount++;
                }
                else
                {
                    if (Roll.roll(0, 9) > 6)
                    {
                        var marksArray = (new string[] {"Demo", "OnlyDemo", "DemoOnly"});
                        // Trim removes the trailing space that oneOf appends.
                        string mid = Roll.oneOf(marksArray).Trim();
                        string c = "";
                        if (Roll.Y)
                            c = "_";
                        if (Roll.Y)
                        {
                            a.Value = String.Concat(mid , c,  n);
                        }
                        else
                        {
                            a.Value = String.Concat(n, c, mid);
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Does the same selection through XPath with an xsd prefix bound in nsmgr. MoveToAttribute
    /// puts the navigator on the name attribute, so Value and SetValue then read and write that
    /// attribute.
    /// </summary>
    public void PokocatiXsdWithXMlDocument(XDocument xdoc)
    {
        var nav = ((XNode)xdoc).CreateNavigator();

        XmlNamespaceManager nsmgr = new XmlNamespaceManager(nav.NameTable);
        nsmgr.AddNamespace("xsd", "http://www.w3.org/2001/XMLSchema");
        int freeCount = 0;
        foreach (XPathNavigator elem in nav.Select("//xsd:element", nsmgr))
        {
            if (elem.MoveToAttribute("name", String.Empty))
            {
                if (Roll.Y && freeCount == 0)
                {
                    elem.SetValue("ThisIsDemoUnlockAppToGetFullSchema");
                    freeCount++;
                }
                else 
                {
                    if (Roll.roll(0, 9) > 6)
                    {
                         var marksArray = (new string[] {"Demo", "OnlyDemo", "DemoOnly"});
                        string mid = Roll.oneOf(marksArray).Trim();
                        string c = "";
                        if (Roll.Y)
                            c = "_";
                        if (Roll.Y)
                        {
                            elem.SetValue(mid + c + elem.Value);
                        }
                        else
                        {
                            elem.SetValue(elem.Value + c  + mid);
                        }
                    }
                }
            }
        }
    }
}
