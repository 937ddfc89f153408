/*
 * Converts a JSON file to XML text with Newtonsoft's DeserializeXNode. The content is wrapped in a
 * root element whose name g.MakeValName builds from the file name and "Root".
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using Newtonsoft.Json;

public class JsonToXml : BaseFileOps, ITextConvert
    {

        public FileSet Convert(string file)
        {
            Gen g = new Gen();
            string name = Path.GetFileNameWithoutExtension(file);

            string json = readFileBody(file);
            string rootName = g.MakeValName(0, Path.GetFileNameWithoutExtension(name), "Root");
            return new FileSet(JsonConvert.DeserializeXNode(json, rootName).ToString(), name);
        }
    }
