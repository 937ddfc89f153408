using System;
using System.IO;
using System.Xml;
using Newtonsoft.Json;

public class FormatJson : BaseFileOps, ITextConvert
    {
        public FileSet Convert(string file)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            // Parsing to an object and serialising it again with Indented re-indents the JSON
            // while keeping its content (date-like strings stay strings).
            var jsonObj = JsonConvert.DeserializeObject(readFileBody(file), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            return new FileSet(JsonConvert.SerializeObject(jsonObj, Newtonsoft.Json.Formatting.Indented), name);
        }
    }
