/*
 * Turns rows holding Latitude, Longitude, Altitude and Time fields into a TCX training document.
 * The output is the head constant, then an Activity start whose Notes and Id carry a name. One
 * Trackpoint per usable row follows from TransformLines, then the tail that closes Track, Lap,
 * Activity and the document. Transform names its single activity with the track name from the
 * constructor. Save uses table names and either puts all tables in one file as successive
 * activities or writes one file per non-empty table.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class TcxBuilder : BasePropBuilder, ITextBuilder, IWriter
{
    string TrkName;
    public const string head=@"<TrainingCenterDatabase xmlns:ns2=""http://www.garmin.com/xmlschemas/UserProfile/v2"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:ns4=""http://www.garmin.com/xmlschemas/ProfileExtension/v1"" xmlns:ns5=""http://www.garmin.com/xmlschemas/ActivityGoals/v1"" xmlns:tpx=""http://www.garmin.com/xmlschemas/ActivityExtension/v2"" xmlns=""http://www.garmin.com/xmlschemas/TrainingCenterDatabase/v2""><Activities>";
    /// <summary>
    /// Both {0} slots take the same name; Sport, StartTime and the lap totals are left empty.
    /// </summary>
    public const string activityStart= @" <Activity Sport=""""> <Notes>{0}</Notes> <Id>{0}</Id> <Lap StartTime=""""> <TotalTimeSeconds></TotalTimeSeconds> <DistanceMeters></DistanceMeters> <MaximumSpeed></MaximumSpeed> <Calories></Calories> <AverageHeartRateBpm> <Value></Value> </AverageHeartRateBpm> <MaximumHeartRateBpm> <Value></Value> </MaximumHeartRateBpm> <Intensity>Active</Intensity> <TriggerMethod>Manual</TriggerMethod> <Track>";
    public const string trkpt= @"<Trackpoint><Position><LatitudeDegrees>{0}</LatitudeDegrees><LongitudeDegrees>{1}</LongitudeDegrees></Position>";
    public const string ele=@"<AltitudeMeters>{0}</AltitudeMeters>";
    public const string time =@"<Time>{0}</Time>";
    public const string tail=@"</Track></Lap></Activity></Activities><Author xsi:type=""Application_t""> <Name>Generic</Name> <Build> <Version> <VersionMajor>0</VersionMajor> <VersionMinor>0</VersionMinor> <BuildMajor>0</BuildMajor> <BuildMinor>0</BuildMinor> </Version> </Build> <LangID>en</LangID> <PartNumber>000-00000-00</PartNumber> </Author> </TrainingCenterDatabase>";


    public TcxBuilder(Manager man, string trackName):base(man)
    {
        // Only this constructor sets TrkName; with the other one it stays null, which string
        // formatting writes as empty Notes and Id.
        TrkName = trackName;
    }

    public TcxBuilder(Manager man) : base(man)
    {
    }

    public string Transform(List<Dictionary<string, string>> lines)
    {
        Assertions.IsTrue(lines.Count > 0, "No data converted from input files.");
        
        var sb = new StringBuilder(head);

        
        sb.AppendFormat(activityStart, TrkName );
        
        TransformLines(lines, sb);

        sb.AppendLine(tail);
        
        return sb.ToString();
      
    }

    public bool OkToSaveAllInOneFile(Dset data)
    {
        return true;
    }


    /// <summary>
    /// Appends into the caller's builder instead of returning text. A row needs both latitude and
    /// longitude to yield a Trackpoint; AltitudeMeters and Time are added only when present, in
    /// that order after Position.
    /// </summary>
    private void TransformLines(List<Dictionary<string, string>> lines, StringBuilder sb)
    {
        

        foreach (var row in lines)
        {
            string lat = Prop("Latitude", row, "");
            string lon= Prop("Longitude", row, "");

            if (!string.IsNullOrWhiteSpace(lat) && !string.IsNullOrWhiteSpace(lon))
            {
                sb.AppendFormat(trkpt, lat, lon);

                var ele = Prop("Altitude", row, "");
                if (!string.IsNullOrWhiteSpace(ele))
                {
                    sb.AppendFormat(TcxBuilder.ele, ele);
                }

                var t = Prop("Time", row, "");
                if (!string.IsNullOrWhiteSpace(t))
                {
                    sb.AppendFormat(TcxBuilder.time, t);
                }

                sb.AppendLine("</Trackpoint>");

            }
            
        }

    }

    public string Save(Dset ds, WriterOptions wp)
    {
        Assertions.IsTrue(ds.tables.Count > 0, "No data converted from input files.");

        string res = string.Empty;

        bool noDataToSave = true;

        // One file is written when the caller asks for it or when there is just one table.
        if (wp.AllAsOneFile || ds.tables.Count==1)
        {
            // noDataToSave also tells whether an Activity is already open, which decides whether
            // closing tags go in before the next one.
            var sb = new StringBuilder(head);
            foreach (var t in ds.tables)
            {
                if (t.data.Count > 0)
                {
                    // The previous table's Activity is closed before the next one opens.
                    if (!noDataToSave) sb.Append("</Track></Lap></Activity>");
                    sb.AppendFormat(TcxBuilder.activityStart, t.name);
                    
                    TransformLines(t.data, sb);

                    noDataToSave = false;
                }


            }
            // The tail closes the last open Activity along with the document.
            sb.AppendLine(TcxBuilder.tail);
            WriteToFile(wp.filename,sb.ToString());
            res = "Saved into :" + wp.filename;

        }
        else
        {
            Assertions.NonEmptyString(wp.foldername, "Please select output folder for result files.");

            Gen g = new Gen();

            // A table named ride becomes ride_, then the Gen tag, then .tcx.
            string suffix = "_" + g.tag + ".tcx";

            res = res + "Files saved into " + wp.foldername;
            foreach (var t in ds.tables)
            {
                // A new builder per table makes each file a complete document with its own head
                // and tail.
                var sb = new StringBuilder(head);

                if (t.data.Count > 0)
                {
                   
                    sb.AppendFormat(TcxBuilder.activityStart, t.name);

                    TransformLines(t.data, sb);

                    noDataToSave = false;

                    sb.AppendLine(TcxBuilder.tail);

                    // Only tables with rows get a file.
                    WriteToFile(wp.foldername, t.name + suffix, sb.ToString());
                    res = res + "\r\nCreated " + t.name + suffix;
                }
            }
        }
        // Fails when no table held rows.
        Assertions.IsFalse(noDataToSave, "No data converted from input files.");

        return res;


    }

    public bool SupportManyTablesInOneFile
    {
        get
        {
            return false;
        }
    }
}
