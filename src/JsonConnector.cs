/*
 * Builds JSON text piece by piece in one StringBuilder. A sheet opens a named array, each row adds
 * an object, and cell values are escaped with Newtonsoft's JsonConvert. Callers register headers
 * with AddColHeader, then call WorkSheetStart, StartRow, addRow and EndRow per row, and
 * WorkSheetEnd. They finally read ResultString or ResultFragment. firstValLine and firstValCell
 * decide where commas go.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;

public class JsonConnector : BaseFileOps 

{
  
    public Manager manager;

    int sheetsCount;
    public const string colpref = "col";
    StringBuilder res = new StringBuilder();
    Dictionary<string, string> colhash = new Dictionary<string, string>();
    List<string> cols = new List<string>();
    bool firstValLine = true;
    bool firstValCell = true;

    public JsonConnector(Manager m)
    {
        manager = m;
    }

    public string ResultString()
    {
        return "{\r\n"+res.ToString()+"\r\n}";
    }
  
    public string ResultFragment()
    {
        return res.ToString();
    }

    public void WriteComment(params string[] s)
    {
        res.AppendLine();
        if (s.Length == 1)
        {
            res.AppendLine("//" + s[0]);
        }
        else
        {
            res.Append("/*");
            foreach (string st in s)
            {
                res.AppendLine(st);

            }
            res.AppendLine("*/");


        }
    }
    public string[] forbiddenChars = new string[] { "", "", ""};

    internal void AddColHeader(int col, object p)
    {
        string name = MakeValName(col, p + "", colpref);
        cols.Add(name);
        // colhash.Add throws if one column index is registered twice in a sheet.
        colhash.Add(colpref + col, name);
    }

    /// <summary>
    /// Keeps only ASCII letters and digits. An empty result becomes pref+col, and a leading digit
    /// gets pref+col in front. Example for col 2 and pref "col": "Start Date" gives StartDate,
    /// "2nd" gives col22nd, "--" gives col2.
    /// </summary>
    public string MakeValName(int col, string str, string pref)
    {
        string defname = pref + col;
        try
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                return defname;
            }
            System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex("[^a-zA-Z0-9]");
            str = rgx.Replace(str, "");

            if (string.IsNullOrWhiteSpace(str))
            {
                return defname;
            }
            if (System.Text.RegularExpressions.Regex.IsMatch(str, @"^\d")) str = defname + str;
        }
        catch(Exception)
        {
            return defname;
        }
        return str;
    }

    internal void StartRow(int row)
    {
        res.AppendLine();
        if (firstValLine)
        {
            res.Append("{"); 
            firstValLine = false;
        }
        else
        {
            res.Append(",{");
        }
        firstValCell = true;
    }
    internal void Cell(int row, int col, object p)
    {
        
       
    }

    internal void EndRow(int row)
    {
        res.Append("}");
    }


    internal void WorkSheetStart(string p)
    {
        // sheetsCount keeps growing, so blank sheet names become Sheet0, Sheet1 and so on in call
        // order.
        res.AppendFormat(" \"{0}\" : [", MakeValName(sheetsCount,p,"Sheet"));
        sheetsCount++;
    }

    internal void WorkSheetEnd(string p)
    {
        res.AppendLine("]");
        // Column names are cleared as well, so headers must be registered again before the next
        // sheet.
        colhash = new Dictionary<string, string>();
        firstValLine = true;
        firstValCell = true;

        cols = new List<string>();
    }


    internal void addRow(int row, List<string> rw)
    {
        firstValCell = true;

        int col = 0;
        foreach (string cell in rw)
        {
            string val = ( cell==null?"":cell);
            string valueName=colpref+""+col;
            string vl = Newtonsoft.Json.JsonConvert.ToString(val.Replace("\r","").Replace("\n"," "));
            // JsonConvert.ToString adds its own surrounding quotes, which are cut off because the
            // format below adds them. CR was dropped and LF became a space.
            vl = vl.Substring(1, vl.Length - 2);

            // Values beyond the header count are named by position, such as col5.
            if (col < cols.Count)
            {
                valueName = cols[col].Replace("'", "&quot;");
            }
            if (firstValCell)
            {
                res.AppendFormat("\"{0}\":\"{1}\"", valueName, vl);
                firstValCell = false;
            }
            else
            {
                res.AppendFormat(",\"{0}\":\"{1}\"", valueName, vl);
            }
            col++;
        }

    }

    private int tables { get; set; }

}
