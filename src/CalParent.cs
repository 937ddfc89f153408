/*
 * Maps the logical fields EventName, StartDateTime, EndDateTime, LocationName and Description onto
 * row columns through the inherited Prop and PropDate. It also formats times as HH:mm for the
 * calendar builders.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class CalParent : BasePropBuilder
{
    public string resExt()
    {
        return ".ics";
    }
    public string Log()
    {
        return "";
    }

    public StringBuilder Errors = new StringBuilder();

    public CalParent(Manager m1) : base(m1)
    {

    }

    public string EventName(Dictionary<string, string> row)
    {
        return Prop("EventName", row, "");
    }
    /// <summary>
    /// Blank or unparsable text gives an empty string, so a missing time prints as nothing.
    /// </summary>
    public string TimeOnly(string text)
    {
        string res = "";
        DateTime mydate;
        if (!String.IsNullOrWhiteSpace(text) && DateTime.TryParse(text, out mydate))
        {
            res = mydate.ToString("HH:mm");
        }
        return res;
    }

    public string TimeOnly(DateTime d)
    {
        return d.ToString("HH:mm");
    }
    /// <summary>
    /// Missing or blank cells come back as DateTime.Now from PropDate.
    /// </summary>
    public DateTime EventStartDateTime(Dictionary<string, string> row)
    {
        return PropDate("StartDateTime", row);
    }
    public DateTime EventEndDatetime(Dictionary<string, string> row)
    {
        return PropDate("EndDateTime", row);
    }
    public string EventLocationName(Dictionary<string, string> row)
    {
        return Prop("LocationName", row, "");
    }
    public string EventDescription(Dictionary<string, string> row)
    {
        return Prop("Description", row, "");
    }



}
