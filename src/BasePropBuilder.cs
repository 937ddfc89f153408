/*
 * Reads per-row and fixed option values for a builder and converts them to text, dates or
 * decimals. A logical name reaches a row through Prop. Prop finds the column chosen under the
 * option key "SelectedColumn4"+Name and reads that column from the row. Fixed values come through
 * Val under "Val4"+Name. The typed readers fall back to DateTime.Now or 0 and report parse
 * failures through logError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class BasePropBuilder : BaseFileOps
{
    public StringBuilder log;
    public string Log()
    {
        return log.ToString();
    }

    public BasePropBuilder(Manager man) : base()
    {
        m = man;
        log = new StringBuilder();
        g = new Gen();
    }

    public string SelectedCol(string Name)
    {
        string res = "";
        if (!m.Opzz.ContainsKey("SelectedColumn4" + Name))
        {
            return res;
        }
        else
        {
            res = (string)m.Opzz["SelectedColumn4" + Name];
            return res;
        }

    }

    public string Prop(string Name, Dictionary<string, string> row, string defaultValue = "")
    {
        string res = defaultValue;
        // Falls back to defaultValue in three cases: no mapping option, a blank mapped column
        // name, or a mapped column missing from this row. Example: "EventName" mapped to "Title"
        // returns row["Title"].
        if (!m.Opzz.ContainsKey("SelectedColumn4" + Name))
        {
            return res;
        }
        else
        {
            string selectedColumn = (string)m.Opzz["SelectedColumn4" + Name];
            if (!String.IsNullOrWhiteSpace(selectedColumn))
            {
                //if this column exists
                if (row.ContainsKey(selectedColumn))
                {
                    res = row[selectedColumn];
                } else
                {
                    return res;
                }
            }
            else
            {
                return res;
            }
        }
        return res;
    }

    public DateTime PropDate(string Name, Dictionary<string, string> row)
    {
        string mes = Prop(Name, row);
        DateTime mydate = DateTime.Now;

        if (String.IsNullOrWhiteSpace(mes))
        {
            return mydate;
        }
        if (!DateTime.TryParse(mes, out mydate))
        {
            double dd = 0;

            // A positive number that is not a date string is read as a spreadsheet serial date
            // through g.FromExcelSerialDate. Zero or negative numbers go on to TryParseAnyDate.
            if(double.TryParse(mes, out dd) && dd>0)
            {
                mydate= g.FromExcelSerialDate(dd);
                return mydate;
            }
            if (!TryParseAnyDate(mes, out mydate))
            {
                // A date that no parser accepts is reset to the current time before logging,
                // unlike ValDate.
                mydate = DateTime.Now;
                logError("Error parsing date in row:" + mes);
            }
        }

        return mydate;
    }

    public decimal PropDecimal(string Name, Dictionary<string, string> row)
    {
        string mes = Prop(Name, row);
        decimal res = 0;
        // The current culture is tried first. The en-US retry with NumberStyles.Any also accepts
        // currency signs and thousands separators, so "$1,234.50" becomes 1234.50. When both fail,
        // res is 0.
        if (!decimal.TryParse(mes, out res))
        {
            if (!decimal.TryParse(mes, System.Globalization.NumberStyles.Any, new System.Globalization.CultureInfo("en-US"), out res))
            {
                logError("Error parsing decimal in a row:" + mes);
            }
        }

        return res;
    }
    public void logError(String msg)
    {
        // A message already contained in Logger.lastError is dropped, so the same bad value is not
        // logged again and again.
        if (!Logger.lastError.Contains(msg))
        {
            Logger.LogWeb(5, msg);
        }
    }
    public string Val(string Name, string defaultValue="")
    {
        // Fixed values do not depend on any row.
        return m.O<string>("Val4" + Name, defaultValue);

    }

    public DateTime ValDate(string Name)
    {
        string mes = Val(Name, "");
        DateTime mydate = DateTime.Now;
        if (String.IsNullOrWhiteSpace(mes))
        {
            return mydate;
        }
        if (!DateTime.TryParse(mes, out mydate))
        {
            // When neither parser accepts the text, the value TryParseAnyDate produced is
            // returned, not DateTime.Now.
            if (!TryParseAnyDate(mes, out mydate))
            {
                logError("Error parsing date:" + mes);
            }
        }

        return mydate;
    }

    public decimal ValDecimal(string Name)
    {
        string mes = Val(Name);
        decimal res = 0;

        if (!decimal.TryParse(mes, out res))
        {
            if (!decimal.TryParse(mes, System.Globalization.NumberStyles.Any, new System.Globalization.CultureInfo("en-US"), out res))
            {
                logError("Error parsing decimal:" + mes);
            }
        }

        return res;
    }

    public string PropX(string Name, Dictionary<string, string> row, string defaultValue = "")
    {
        // Same lookup as Prop, passed through the inherited Escape.
        return Escape(Prop(Name, row, defaultValue));
    }
}
