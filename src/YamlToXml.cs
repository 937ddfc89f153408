using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Effects;


    /// <summary>
    /// Converts yaml to xml
    /// 
    /// may not be compatible with some valid xml strings:
    /// Objects with namespaces, processing instructions, comments, CDATA, emptiness tags, etc 
    /// are poorly supported and may cause trouble with the serializer.
    /// </summary>
    public class YamlToXml : BaseFileOps, ITextConvert
    {
        Manager m;
        Gen g;

        public YamlToXml(Manager man)
        {
            m = man;
            g = new Gen();
        }


        /// <summary>
        /// The YAML is deserialized into generic objects, written as XML by JsonFx, then
        /// pretty-printed.
        /// </summary>
        public FileSet Convert(string file)
        {
            string yamlTxt = readFileBody(file);
            StringReader sr = new StringReader(yamlTxt);

            dynamic deserializedObject = new YamlDotNet.Serialization.DeserializerBuilder()
                .Build().Deserialize(sr);

            JsonFx.Xml.XmlWriter w = new JsonFx.Xml.XmlWriter();
            return new FileSet(g.FormatXml(w.Write(deserializedObject)), Path.GetFileNameWithoutExtension(file));
        }
    }
