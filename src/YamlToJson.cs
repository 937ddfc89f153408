/*
 * Converts a YAML file to indented JSON. YamlDotNet deserializes the file and reserializes it in
 * JSON-compatible form, then Newtonsoft.Json parses that and writes it indented. With Javascript
 * set, the text is prefixed with "var MyData =" so it reads as a script assignment.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media.Effects;


    /// <summary>
    /// Converts yaml to json
    /// </summary>
    public class YamlToJson : BaseFileOps, ITextConvert
    {
        bool js;
        public YamlToJson(bool Javascript = false)
        {
            js = Javascript;
        }

        public FileSet Convert(string file)
        {
            var fn = Path.GetFileNameWithoutExtension(file);
            string yamlTxt = readFileBody(file);
            StringReader sr = new StringReader(yamlTxt);

            dynamic deserializedObject = new YamlDotNet.Serialization.DeserializerBuilder()
                .Build().Deserialize(sr);

            var serializer = new YamlDotNet.Serialization.SerializerBuilder().JsonCompatible().Build();
            var json = serializer.Serialize(deserializedObject);

            var sb = new StringBuilder();
            if (js) sb.Append("var MyData =");
            sb.Append(FormatJson(json));
            return new FileSet(sb.ToString(), fn);
        }

        /// <summary>
        /// Parses the JSON and writes it again with Newtonsoft's indented layout.
        /// </summary>
        string FormatJson(string json)
        {
            dynamic parsedJson = Newtonsoft.Json.JsonConvert.DeserializeObject(json);
            return Newtonsoft.Json.JsonConvert.SerializeObject(parsedJson, Newtonsoft.Json.Formatting.Indented);
        }
    }
