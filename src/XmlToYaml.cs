/*
 * Turns an XML file into YAML. The file Convert serializes the XDocument to JSON with Newtonsoft,
 * reads that back as an ExpandoObject and passes it to the YamlDotNet serializer, so the keys
 * follow Newtonsoft's XML mapping, such as attributes prefixed with @. The static Convert builds
 * nested expando objects from an XElement tree.
 */
using System;
using System.Collections.Generic;
using System.Xaml;
using System.Linq.Expressions;
using System.Xml;
using System.Dynamic;

public class XmlToYaml : BaseFileOps,  ITextConvert
{
    public FileSet Convert(string file)
    {
        var d =  
        Newtonsoft.Json.JsonConvert.DeserializeObject<ExpandoObject>(Newtonsoft.Json.JsonConvert.SerializeXNode(ReadXDocument(file)));
        
        var serializer = new YamlDotNet.Serialization.Serializer();
       // The returned name is the input name with no extension.
       return new FileSet(serializer.Serialize(d), System.IO.Path.GetFileNameWithoutExtension(file));


    }

    public static object Convert(System.Xml.Linq.XElement parent)
    {
        dynamic node = new ExpandoObject();
        node.Name = parent.Name.LocalName;
        // Value joins the text of all descendants, so a parent repeats its children's text.
        node.Value = parent.Value;
        node.HasAttributes = parent.HasAttributes;
        if (parent.HasAttributes)
        {
            node.Attributes = new List<KeyValuePair<string, string>>();
            foreach (System.Xml.Linq.XAttribute attribute in parent.Attributes())
            {
                var pair = new KeyValuePair<string, string>(attribute.Name.LocalName, attribute.Value);
                node.Attributes.Add(pair);
            }
        }

        node.HasElements = parent.HasElements;
        if (parent.HasElements)
        {
            node.Elements = new List<dynamic>();
            foreach (System.Xml.Linq.XElement subNode in parent.Elements())
            {
                var child = Convert(subNode);
                node.Elements.Add(child);
            }
        }

        return node;
    }
}
