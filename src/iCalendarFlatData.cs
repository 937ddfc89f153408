/*
 * Flattens an iCalendar file into one table. Each event becomes a row holding its summary, start,
 * end, location and description under the column names in C.calFields, and GetData wraps that row
 * list in a Dset whose table is named after the file.
 */
using iCalendar;
using System.Collections.Generic;
using System.IO;

public class iCalendarFlatData : BaseFileOps, IParser
{
    public iCalendarFlatData(Manager m) : base(m)
    {
    }

    public iCalendarFlatData() : base()
    {
    }

    public List<Dictionary<string, string>> GetCaledarData(string file )
    {
        List<Dictionary<string, string>> retval = new List<Dictionary<string, string>>();

        iCalendar.CalendarParser parser = new iCalendar.CalendarParser(readFileBody(file));
        iCalendar.Calendar calendar = parser.Parse();
        // A calendar with no events fails this assertion instead of producing an empty table.
        Assertions.IsTrue(calendar.Events.Count > 0, "Calendar is empty.");

        foreach(var evt in calendar.Events)
        {
            Dictionary<string, string> row = new Dictionary<string, string>();
            
            row[C.calFields[0]] = evt.Summary;
            row[C.calFields[1]] = evt.Start.ToString();
            row[C.calFields[2]] = evt.End.ToString();
            row[C.calFields[3]] = evt.Location.ToString();
            row[C.calFields[4]] = evt.Description.ToString();

            retval.Add(row);
            
        }
        return retval;
    }

    public Dset GetData(string f)
    {
        string tname = Path.GetFileNameWithoutExtension(f);

        Dset retval = new Dset(tname);
        Tbl tbl = new Tbl(tname, GetCaledarData(f));
        retval.Add(tbl, false, false);

        return retval;
    }
}
