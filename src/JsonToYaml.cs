/*
 * Reads a JSON file into an ExpandoObject with Newtonsoft.Json, serializes that with YamlDotNet,
 * and returns the YAML text with the source file name minus its extension.
 */
using YamlDotNet.RepresentationModel;
using YamlDotNet.Serialization;
using System;
using System.IO;
using System.Windows;


    /// <summary>
    /// Converts json to yaml
    /// </summary>
    public class JsonToYaml : BaseFileOps, ITextConvert
    {
        public FileSet Convert(string file)
        {
            var fn = Path.GetFileNameWithoutExtension(file);
            string jsonTxt = readFileBody(file);
            dynamic deserializedObject = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Dynamic.ExpandoObject>(jsonTxt);

            var serializer = new YamlDotNet.Serialization.Serializer();
            // Appending "" turns the dynamic result into a string for the FileSet constructor.
            return new FileSet(serializer.Serialize(deserializedObject) +"" ,fn);
        }
    }
