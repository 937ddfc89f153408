/*
 * Writes tables of event rows as iCalendar (.ics) text, one VCALENDAR per table with a VEVENT and
 * a display alarm per row. Save writes either all tables into one file or a file per table.
 * Transform reads each row's fields through the CalParent accessors.
 */
using System;
using System.Collections.Generic;
using System.Text;
using static Manager;

public class CalBuilder : CalParent, ITextBuilder, IWriter
{
    public CalBuilder(Manager m) : base(m)
    {
    }
    public bool SupportManyTablesInOneFile
    {
        get { return true;  }
    }
    public string Log()
    {
        return "";
    }

    public bool OkToSaveAllInOneFile(Dset data)
    {
        return true;
    }

    public string resExt()
    {
        return ".ics";
    }
    public string Save(Dset ds, WriterOptions wp)
    {
        BaseFileOps f = new BaseFileOps(m);
        StringBuilder log = new StringBuilder();
        // In one-file mode each table still gets its own BEGIN/END:VCALENDAR block, so the file
        // holds several calendars back to back.
        if (wp.AllAsOneFile)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var table in ds.tables)
            {
                sb.AppendLine(Transform(table.data));
            }
            f.WriteToFile(wp.filename, sb.ToString());
            log.AppendLine("saved into " + wp.filename);
        }
        else
        {
            foreach (var table in ds.tables)
            {
                Gen G = new Gen();
                // The per-table path is foldername, a backslash, the table name, G.tag and ".ics".
                string fullpath = string.Format("{0}\\{1}{2}{3}", wp.foldername, table.name, G.tag, resExt());
                f.WriteToFile(fullpath, Transform(table.data));
                log.AppendLine(fullpath + " created");
            }
        }

        return log.ToString();
    }

    public string Transform(List<Dictionary<string, string>> lines)
    {
        StringBuilder icalsb = new StringBuilder();
        icalsb.AppendLine("BEGIN:VCALENDAR");
        icalsb.AppendLine("PRODID:-//Cylafen.example//EN");
        icalsb.AppendLine("VERSION:2.0");

        foreach (var row in lines)
        {
            m.RunSafe(() =>
            {
                icalsb.AppendLine("BEGIN:VEVENT");
                icalsb.AppendLine("SUMMARY:" + Text(EventName(row)));
                icalsb.AppendLine("CLASS:PUBLIC");
            icalsb.AppendLine(string.Format("CREATED:{0:yyyyMMddTHHmmssZ}", DateTime.UtcNow));
                string dscr = EventDescription(row);
                // A blank description falls back to the event name, which is also the alarm text.
                dscr = string.IsNullOrWhiteSpace(dscr) ? EventName(row) : dscr;
                icalsb.AppendLine("Description:" + Text(dscr));

            // Start and end are converted to UTC so the literal Z in the format is correct. A
            // blank cell gives the current time through PropDate.
            icalsb.AppendLine(string.Format("DTSTART:{0:yyyyMMddTHHmmssZ}", EventStartDateTime(row).ToUniversalTime()));
            icalsb.AppendLine(string.Format("DTEND:{0:yyyyMMddTHHmmssZ}", EventEndDatetime(row).ToUniversalTime()));
                icalsb.AppendLine("SEQUENCE:0");
                // A new GUID is made on every call, so exporting the same row twice gives two
                // different UIDs.
                icalsb.AppendLine("UID:" + Guid.NewGuid());

                icalsb.AppendLine(string.Format("LOCATION:{0}", Text(EventLocationName(row))));
                icalsb.AppendLine("TRANSP:TRANSPARENT");
                icalsb.AppendLine("X-MICROSOFT-CDO-BUSYSTATUS:BUSY");

                icalsb.AppendLine("BEGIN:VALARM");
                icalsb.AppendLine("ACTION:DISPLAY");
                icalsb.AppendLine("DESCRIPTION:" + Text(dscr));
                // The alarm fires 15 minutes before the event start.
                icalsb.AppendLine("TRIGGER:-PT15M");

                icalsb.AppendLine("END:VALARM");
                icalsb.AppendLine("END:VEVENT");
                return;
            });
        }
        icalsb.AppendLine("END:VCALENDAR");
        return icalsb.ToString();
    }

    /// <summary>
    /// Escapes a text value as iCalendar asks: backslash, semicolon, comma and line breaks.
    /// </summary>
    string Text(string s)
    {
        // Backslash is escaped first so the backslashes added for ; and , are not doubled. CRLF is
        // replaced before lone LF or CR so one break becomes one \n. Format turns null into an
        // empty string. Example: a,b;c gives a\,b\;c.
        return string.Format("{0}", s).Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
    }
}
