/*
 * Builds a month calendar as text from the CalTags fragments. It writes beginData with %Title%
 * replaced, then up to six rows of seven cells between beginRow and endRow, then endData. An
 * in-range day cell is ct.dateCell with the day number and that day's events, which GetEvents
 * groups by start date. Days outside ct.startDate..ct.endDate get ct.emptyCell.
 */
using Valdafen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static Manager;

public class CalendarsBuilder : CalParent, ITextBuilder
{
    CalTags ct;
    public CalendarsBuilder(Manager man, CalTags cltags) :base(man)
    {
        ct = cltags;
    }
  
    public IEnumerable<DateTime> EachDay(DateTime from, DateTime thru)
    {
        for (var day = from.Date; day.Date <= thru.Date; day = day.AddDays(1))
            yield return day;
    }
    public Dictionary<string, string> GetEvents(List<Dictionary<string, string>> lines)
    {
       Dictionary<string, string> res  = new Dictionary<string, string>();
   
        foreach (Dictionary<string, string> r in lines)
        {
           // The key is the start date as yyMMdd, and events sharing a day are concatenated in row
           // order.
           string key=  CreateKey(EventStartDateTime(r));
            if(res.ContainsKey(key))
            {
                string old=res[key];
                res[key] = old + EventFormat(r);
            }
            else
            {
                res[key] = EventFormat(r);
            }
        }
        return res;
    }
    public string CreateKey(DateTime d)
    {
        return d.ToString("yyMMdd");
    }
    public string EventFormat( Dictionary<string, string> r)
    {
       // ct.eventFormat receives name, start time, end time, location and description as {0} to
       // {4}.
       return string.Format(ct.eventFormat,
            EventName(r),TimeOnly(EventStartDateTime(r)), TimeOnly(EventEndDatetime(r)), EventLocationName(r),EventDescription(r));
    }
    public string Transform(List<Dictionary<string, string>> lines)
    {

        Dictionary<string, string> Events = GetEvents(lines);

        StringBuilder calendar = new StringBuilder(ct.beginData.Replace("%Title%", ct.title));
        DateTime monthStart = ct.startDate.StartOfWeek(DayOfWeek.Sunday);

        for (int i = 0; i < 6; i++)
        {
            DateTime d = ct.startDate;
            calendar.AppendLine(ct.beginRow);
            for (int j = 0; j < 7; j++)
            {
                // The grid starts at the week start StartOfWeek gives for Sunday and moves one day
                // per cell.
                d = monthStart.AddDays(i * 7 + j);

                if (ct.startDate <= d && d <= ct.endDate)
                {
                    string keyD = CreateKey(d);
                    string events = "";
                    if (Events.ContainsKey(keyD))
                    {
                        events = Events[keyD];
                    }
                    calendar.AppendFormat(ct.dateCell, d.Day, events);
                }
                else
                {
                    calendar.Append(ct.emptyCell);
                }
            }
            calendar.AppendLine(ct.endRow);
            // Here d is the row's last cell. Once it passes ct.endDate no more rows follow, so a
            // month ending in the fifth row gives five rows, not six.
            if (d>ct.endDate)
            {
                break;
            }
        }

            calendar.AppendLine(ct.endData);

        return calendar.ToString();
    }

   
}
