/*
 * Flattens an XML tree into rows of cells keyed by depth: each row is a dictionary whose keys
 * Tag0, Tag1 and so on hold names or values at that nesting depth. GetVerticalTable resets the
 * shared data and row fields, then walks the tree with ConvertXmlToTable, which writes through
 * SetTag.
 */
using System.Collections.Generic;
using System.Xml.Linq;

public class XmlVerticalTable
{
    private List<Dictionary<string, string>> data;
    Dictionary<string, string> row;
    public List<Dictionary<string, string>> GetVerticalTable(string f)
    {
        data = new List<Dictionary<string, string>>();
        BaseFileOps op = new BaseFileOps();
        int deep = 0;
        row = new Dictionary<string, string>();
        ConvertXmlToTable(op.ReadXDocument(f).Root, deep);

        return data;
    }

    public string OutFile { get; internal set; }

    public void AddNameValue(int deep, string Name)
    {
        NewRow();
        SetTag(deep, Name);
    }

    public void SetTag(int deep, string Value)
    {
        var key = "Tag" + deep;
        // A key already used in the current row pushes that row and starts a new one.
        if (row.ContainsKey(key))
        {
            NewRow();
        }
        row[key] = Value;
    }

    public void AddNameValueSameLevel(int deep, string Name, string Value=null)
    {
        SetTag(deep, Name);
        if (Value != null) SetTag(deep + 1, Value);
    }

    /// <summary>
    /// The row is pushed even when empty, as on the first AddNameValue of a walk.
    /// </summary>
    public void NewRow()
    {
        data.Add(row);
        row = new Dictionary<string, string>();
    }

    /// <summary>
    /// Example: &lt;a&gt;&lt;b&gt;1&lt;/b&gt;&lt;c x="2"&gt;3&lt;/c&gt;&lt;/a&gt; gives rows {},
    /// {Tag0:a}, {Tag1:b,Tag2:1}, {Tag1:c,Tag2:3} and {Tag1:x,Tag2:2}.
    /// </summary>
    protected int ConvertXmlToTable(XElement root, int deep)
    {

        AddNameValue(deep, root.Name.LocalName.ToString());
        deep++;
        bool leafRowStarted = false;
        foreach (var el in root.Elements())
        {
            string name = "";
            name = el.Name.LocalName.ToString();
            // A leaf's name sits at deep, and its text and its attribute values sit at deep+1.
            if (!el.HasElements)
            {
                if (!leafRowStarted)
                {
                    NewRow();
                    leafRowStarted = true;
                }

                AddNameValueSameLevel(deep, name, el.Value);
                 
                if (el.HasAttributes)
                {
                    foreach (XAttribute att in el.Attributes())
                    {
                        AddNameValueSameLevel(deep, att.Name.LocalName.ToString(), att.Value.ToString());
                    }
                }
            }
            else
            {
                // The attributes of an element with children are written at the child level before
                // the recursion starts a new row for its name.
                if (el.HasAttributes)
                {
                    foreach (XAttribute att in el.Attributes())
                    {
                        AddNameValueSameLevel(deep, att.Name.LocalName.ToString(),att.Value.ToString());
                    }
                }
                ConvertXmlToTable(el, deep);
            }

        }
        deep--;
        NewRow();
        return deep;
    }
}
