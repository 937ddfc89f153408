/*
 * Fills a calendar template held as text. {$MonthName} gets ct.title, and {$0} to {$41} get one
 * cell each in a six-week, seven-day grid. GetEvents groups events per day, and they are written
 * into the cells for days between ct.startDate and ct.endDate. All other cells get ct.emptyCell.
 */
using Valdafen;
using System;
using System.Collections.Generic;
using System.Linq;

public class CalendarReplacer: CalParent,ITextBuilder
{
    CalTags ct;
    string template;
    public CalendarReplacer(Manager man, CalTags cltags, string Template): base(man)
    {
        ct=cltags;
        template = Template;
    }
    /// <summary>
    /// Yields each date from from.Date through thru.Date inclusive, with the time cut off. It
    /// yields nothing when thru is earlier.
    /// </summary>
    public IEnumerable<DateTime> EachDay(DateTime from, DateTime thru)
    {
        for (var day = from.Date; day.Date <= thru.Date; day = day.AddDays(1))
            yield return day;
    }
    public Dictionary<string, string> GetEvents(List<Dictionary<string, string>> lines)
    {
        Dictionary<string, string> res = new Dictionary<string, string>();

        foreach (Dictionary<string, string> r in lines)
        {
            // Events are keyed by the yyMMdd of their start, so events on one day are concatenated
            // in row order.
            string key = CreateKey(EventStartDateTime(r));
            if (res.ContainsKey(key))
            {
                string old = res[key];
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
        string res = d.ToString("yyMMdd");

        return res;
    }
    public string EventFormat( Dictionary<string, string> r)
    {
       return string.Format(ct.eventFormat,
            EventName(r),TimeOnly(EventStartDateTime(r)), TimeOnly(EventEndDatetime(r)), EventLocationName(r),EventDescription(r));
    }
    public void Replace(string what, string with)
    {
        // Rewrites the stored template in place, so placeholders filled by one Transform are gone
        // for the next call.
        template = template.Replace(what, with);
    }
    public  string Transform(List<Dictionary<string, string>> lines)
    {

        Dictionary<string, string> Events = GetEvents(lines);
        Replace("{$MonthName}", ct.title);
        DateTime monthStart = ct.startDate.StartOfWeek( DayOfWeek.Sunday);
        for (int i=0; i<6;i++)
        {
            DateTime d = ct.startDate;
            for (int j=0;j<7;j++)
            {
                int k= i*7+j;
                // Example: i=2, j=3 gives k=17, placeholder {$17} and the date 17 days after the
                // grid start. The closing brace keeps {$1} from matching inside {$10}.
                string key = "{$" + k + "}";
                d=monthStart.AddDays(k);

                if (ct.startDate<=d && d<=ct.endDate)
                {
                    string keyD= CreateKey(d);
                    string events = "";
                    if(Events.ContainsKey(keyD))
                    {
                        events = Events[keyD];
                    }
                    Replace( key, string.Format(ct.dateCell, d.Day, events));
                }
                else
                {
                    Replace(key, ct.emptyCell);
                }
            }
        }
         return template;
    }

    public string resExt()
    {
        return ".ics";
    }
}
