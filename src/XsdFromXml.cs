/*
 * Infers XSD schemas from an XML file with XmlSchemaInference and returns each schema as an item
 * in a FileSet.
 */
using System;
using System.Xml;
using System.Xml.Schema;


public class XsdFromXml : BaseFileOps, ITextConvert
{
    private Gen g;
    public XsdFromXml()
    {
        this.g = new Gen();
    }

    public FileSet Convert(string file)
    {
        string shortname = System.IO.Path.GetFileNameWithoutExtension(file);
        FileSet result = new FileSet();
        using XmlReader reader = XmlReader.Create(file);
        XmlSchemaSet schemaSet = new XmlSchemaSet();
        XmlSchemaInference schemaInference = new XmlSchemaInference();

        XmlSchemaSet schema = schemaInference.InferSchema(reader);
        int i = 0;
        // The inferred set can hold several schemas, one per namespace, each named with a running
        // index: orders.xml gives orders_schema0, orders_schema1.
        foreach (XmlSchema schemaLoop in schema.Schemas())
        {
            using (var writer = new System.IO.StringWriter())
            {
                using (XmlWriter w = XmlWriter.Create(writer))
                {
                    schemaLoop.Write(w);
                }
                result.files.Add(new FileItem { body = g.FormatXml(writer.ToString()), name = shortname + "_schema" + i });
                i++;
            }
        }
        return result;
    }
}
