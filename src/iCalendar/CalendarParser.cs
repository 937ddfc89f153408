using System;
using System.Globalization;

namespace iCalendar
{
    /// <summary>The VERSION of the calendar text: 1.0 (vCalendar) or 2.0 and later.</summary>
    public enum iCalendarVersion { V1, V2 }

    /// <summary>
    /// Reads iCalendar text (RFC 5545) into a Calendar: the calendar name (X-WR-CALNAME), VERSION
    /// and each VEVENT's DTSTART, DTEND, SUMMARY, DESCRIPTION and LOCATION. Properties of
    /// components nested in an event (VALARM) are not taken as the event's. Summary, Location and
    /// Description are "" when absent.
    /// </summary>
    public class CalendarParser
    {
        private readonly string text;

        public CalendarParser(string icsText)
        {
            text = icsText ?? "";
        }

        public Calendar Parse()
        {
            var cal = new Calendar { Version = iCalendarVersion.V2 };
            CalendarEvent evt = null;
            int depth = 0;
            // Folded lines (a line break followed by a space or tab) are joined first.
            string unfolded = text.Replace("\r\n ", "").Replace("\r\n\t", "").Replace("\n ", "").Replace("\n\t", "");
            foreach (var raw in unfolded.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = raw.IndexOf(':');
                if (colon < 0) continue;
                string[] nameParams = raw.Substring(0, colon).Split(';');
                string name = nameParams[0].Trim().ToUpperInvariant();
                string value = raw.Substring(colon + 1);
                if (name == "BEGIN")
                {
                    if (value.Trim().ToUpperInvariant() == "VEVENT" && evt == null)
                    {
                        evt = new CalendarEvent { Summary = "", Description = "", Location = "" };
                        depth = 0;
                    }
                    else if (evt != null) depth++;
                }
                else if (name == "END")
                {
                    if (evt != null && depth == 0 && value.Trim().ToUpperInvariant() == "VEVENT")
                    {
                        cal.Events.Add(evt);
                        evt = null;
                    }
                    else if (evt != null) depth--;
                }
                else if (evt == null)
                {
                    if (name == "VERSION") cal.Version = value.Trim() == "1.0" ? iCalendarVersion.V1 : iCalendarVersion.V2;
                    if (name == "X-WR-CALNAME") cal.Name = Unescape(value);
                }
                else if (depth == 0)
                {
                    switch (name)
                    {
                        case "SUMMARY": evt.Summary = Unescape(value); break;
                        case "DESCRIPTION": evt.Description = Unescape(value); break;
                        case "LOCATION": evt.Location = Unescape(value); break;
                        case "DTSTART": evt.Start = ParseDate(value); break;
                        case "DTEND": evt.End = ParseDate(value); break;
                    }
                }
            }
            cal.NumberOfEvents = cal.Events.Count;
            return cal;
        }

        private static string Unescape(string s)
        {
            return s.Replace("\\n", "\n").Replace("\\N", "\n").Replace("\\,", ",").Replace("\\;", ";").Replace("\\\\", "\\");
        }

        /// <summary>
        /// yyyyMMdd, yyyyMMddTHHmmss (local or with TZID, read as local time) or yyyyMMddTHHmmssZ
        /// (UTC, converted to local time).
        /// </summary>
        private static DateTime ParseDate(string value)
        {
            string v = value.Trim();
            bool utc = v.EndsWith("Z", StringComparison.OrdinalIgnoreCase);
            if (utc) v = v.Substring(0, v.Length - 1);
            var d = DateTime.ParseExact(v, new[] { "yyyyMMdd'T'HHmmss", "yyyyMMdd'T'HHmm", "yyyyMMdd" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
            return utc ? DateTime.SpecifyKind(d, DateTimeKind.Utc).ToLocalTime() : d;
        }
    }
}
