/*
 * Turns rows of string dictionaries into JSON text through JsonConnector, for one table or for
 * every table of a Dset. Column names come from the first row's keys, and values are written by
 * position. Each table becomes a named array of row objects. The js flag prefixes a JavaScript
 * declaration, and Save writes the Dset form to one file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class JsonBuilder : ITextBuilder, IDSetBuilder, IWriter
{
    bool multientry;
    bool js;
    string tn;
    Manager manager;
    public string Log()
    {
        return "";
    }

    public JsonBuilder(Manager manager, string tableName, bool multiEntry=false, bool javascript=false)
    {
        this.manager = manager;
        multientry = multiEntry;
        tn = tableName;
        js = javascript;
    }
    public JsonBuilder(Manager manager, bool javascript = false)
    {
        this.manager = manager;
         js = javascript;
    }
    public JsonBuilder(string tableName, bool multiEntry = false)
    {
        multientry = multiEntry;
    }

    public string Transform(List<Dictionary<string, string>> lines)
    {

        // An empty list stops here through Assertions.IsTrue, before lines[0] is read.
        Assertions.IsTrue(lines.Count > 0, "No data converted from input files.");
        JsonConnector jsConnector = new JsonConnector(Manager.getInstance());
        // Only the first row's keys name the columns. A later row's n-th value from G.DicIntoList
        // goes under the n-th name.
        AddHeader(lines[0], jsConnector);  // to get column names 
        int row = 0;
        Gen G = new Gen();
        jsConnector.WorkSheetStart(tn);

        foreach (System.Collections.Generic.Dictionary<string, string> line in lines)
        {
            jsConnector.StartRow(row);
            jsConnector.addRow(row, G.DicIntoList(line, true));
            jsConnector.EndRow(row);
            row++;

        }
        jsConnector.WorkSheetEnd(tn);
      
        string res;
        // multientry returns the bare "name": [...] fragment. Otherwise ResultString wraps it in
        // braces.
        if(multientry)
        {
            res = jsConnector.ResultFragment();
        }
        else
        {
            res = jsConnector.ResultString();
        }
        if (js)
        {
            // Example: with javascript set, the text starts with var ConvertedData = and then the
            // JSON.
            res = "var ConvertedData =" + res;
        }
        return res;

    }
    void AddHeader(System.Collections.Generic.Dictionary<string, string> flds, JsonConnector jsConnector)
    {
        int fld = 0;
        
        foreach (string key in flds.Keys)
        {
            jsConnector.AddColHeader(fld, key);
           
            fld++;
        }

    }

    public string Transform(Dset data, bool dry)
    {
        StringBuilder sb = new StringBuilder();

        Gen G = new Gen();
        Boolean nodata = true;
        int tableinx = 0;
        // multientry is true whenever the Dset has at least one table, so tables are written as
        // fragments joined by commas.
        multientry = data.tables.Count > 0;
        foreach (var t in data.tables)
        {
            tableinx++;
            // A fresh connector per table keeps column names and row flags from carrying over
            // between tables.
            JsonConnector jsConnector = new JsonConnector(manager);
            manager.RunSafe(() => {
                // Tables with no rows are skipped and add no comma.
                if (t.data.Count > 0)
                {

                    AddHeader(t.data[0], jsConnector);  // to get column names  
                    int row = 0;
                    // tableinx is 1 for the first table and goes with the table name and "Data"
                    // into G.MakeValName.
                    string workSheetName = G.MakeValName(tableinx, t.name, "Data");

                    jsConnector.WorkSheetStart(workSheetName);

                    foreach (System.Collections.Generic.Dictionary<string, string> line in t.data)
                    {
                        jsConnector.StartRow(row);
                        jsConnector.addRow(row, G.DicIntoList(line, true));
                        jsConnector.EndRow(row);
                        row++;
                        nodata = false;
                    }
                    jsConnector.WorkSheetEnd(workSheetName);
                    if (multientry)
                    {
                        // The comma goes before every table after the first one written.
                        if (sb.Length > 0)
                        {
                            sb.AppendLine(",");
                        }
                        sb.AppendLine(jsConnector.ResultFragment());
                    }
                    else
                    {
                        sb.AppendLine(jsConnector.ResultString());
                    }
                }
            }
                );
        }
        // nodata stays true unless some row was written, so a Dset with only empty tables fails
        // here.
        Assertions.IsFalse(nodata, "No data converted from input files.");
        string res= sb.ToString();
        if (js)
        {
            if (multientry)
            {
                // The JavaScript form becomes const MyData ={...}; and the plain form is wrapped
                // as {...}.
                res = "const MyData ={" + sb.ToString() + "};";
            }
            else
            {
                res = "const MyData =" + sb.ToString();
            }
        }
        else
            res= "{"+ sb.ToString()+"}";

       
        return res;
    }

    public bool SupportManyTablesInOneFile { get { return true; } }

    public bool OkToSaveAllInOneFile(Dset data)
    {
        return true;
    }

    /// <summary>Writes the whole Dset as one JSON object (DSetView's "Save as Json").</summary>
    public string Save(Dset ds, WriterOptions wp)
    {
        new BaseFileOps(manager).WriteToFile(wp.filename, Transform(ds, false));
        return "Saved into " + wp.filename;
    }
}
