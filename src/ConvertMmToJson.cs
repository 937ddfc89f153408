using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

/// <summary>
/// Converts a mind-map XML file into a JSON file or, by default, a JavaScript file that assigns the
/// same object to a variable.
/// </summary>
public class MmToJson : ITextConvert
{
    private Manager man;
    private bool js;

    public MmToJson(Manager man, bool javascript = true)
    {
        this.man = man;
        js = javascript;
    }

    static private void  WriteIntoFile(string f,string text)
    {
        using (var sw = System.IO.File.CreateText(f))
        {
            sw.WriteLine(text);
        }
    }
    
    public string ReadFile(string path)
    {
        System.IO.StreamReader file = new System.IO.StreamReader(path);

        string retStr = file.ReadToEnd();

        file.Close();
        return retStr;
    }

    public FileSet Convert(string path)
    {
        string ext = ".json";
        var name = System.IO.Path.GetFileNameWithoutExtension(path);
        XDocument doc = XDocument.Parse(ReadFile(path));
        StringBuilder sb = new StringBuilder();
        if (js)
        {
            ext = ".js";
            // The file name without extension becomes the variable name, so a map saved as
            // "plan.mm" gives "var  plan = {...}"; a character a name cannot hold becomes "_", and
            // a leading digit gets "_" in front ("my map-2.mm" gives "my_map_2").
            sb.AppendFormat("var  {0} = ", System.Text.RegularExpressions.Regex.Replace(name, @"^(?=\d)|\W", "_"));
        }
        sb.Append("{\"Node\":");
        // Output starts at the first "node" element directly under the root; a file without one
        // throws here.
        NodeToString(doc.Root.Element("node"), sb);
        sb.AppendLine("}");
        var r = sb.ToString();

        // Only plain JSON is reparsed and indented, because the JavaScript form starts with "var"
        // and is not valid JSON.
        if (!js)
        {
            r = FormatJson(r);    
        }
        return new FileSet(r, name + ext);
    }

    private string FormatJson(string json)
    {
        // Date-like node text stays a string.
        dynamic parsedJson = JsonConvert.DeserializeObject(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        return JsonConvert.SerializeObject(parsedJson, Newtonsoft.Json.Formatting.Indented);
    }
    int resCount;
    /// <summary>
    /// Each distinct value gets a sequential id ("R1", "R2", ...). The counter belongs to the
    /// instance, so ids keep rising across every table passed in.
    /// </summary>
    public string GetResId(string value,System.Collections.Hashtable res)
    {
        if (res.ContainsKey(value) == false)
        {
            resCount++;
            res[value] = "R" + resCount;
        }

        return (res[value] as string);
    }

    void NodeToString(XElement x, StringBuilder s)
        {
            var nodeText = x.Attribute("TEXT").Value;
            int child = 0;
      
            // Line breaks in node text become "<br>" so the text stays on one line and can be
            // shown as HTML; the text is written as an escaped JSON string.
            s.AppendFormat("{{ \"id\":\"{0}\",\"text\":{1},\"ChildNodes\": [", x.Attribute("ID").Value, JsonConvert.ToString(nodeText.Replace("\n", "<br>")));
            foreach (XElement el in x.Elements("node"))
            {
                NodeToString(el, s);
                s.AppendLine(",");
                child++;
            }
            // "children" counts only direct child nodes and is written as a string.
            s.AppendFormat("] ,\"children\":\"{0}\" ",child );    
            s.Append("}");
        }

}

public class TemplateEngine
{
    private Manager m;
    private BaseFileOps bp;

    public TemplateEngine(Manager man)
    {
        m = man;
        bp = new BaseFileOps(man);
    }

    public string RenderFile(Dictionary<string, string> values, string fileName)
    {
        return Render(values, bp.ReadTextAsset(fileName));
    }
    public string Render(Dictionary<string, string> values, string template )
    {
        foreach (var varName in values.Keys)
        {
            // Each "{$name}" is replaced by its value, and a null value becomes an empty string.
            // Placeholders with no matching key are left as they are.
            template = template.Replace("{$" + varName + "}",  (values[varName]??""));
        }
        return template;
    }
}
