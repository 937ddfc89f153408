/*
 * Builds GPX 1.1 XML tracks from rows that hold Latitude and Longitude values, with optional
 * Altitude and Time. Transform makes one document holding one track, named by the constructor's
 * track name. Save makes one track per non-empty table, either all in one document or one document
 * per table in a folder. TransformLines, shared by both, appends one track point per usable row,
 * and every inserted value is XML-escaped first.
 */
using System.Collections.Generic;
using System.Security;
using System.Text;

public class GpxBuilder : BasePropBuilder, ITextBuilder, IWriter
{
    private string TrkName;

    /// <summary>
    /// Opens the document. Every path later closes it with &lt;/gpx&gt; after the tracks.
    /// </summary>
    public const string head = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><gpx version=\"1.1\" creator=\"converter.example\" xmlns=\"http://www.topografix.com/GPX/1/1\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">";
    /// <summary>
    /// {0} receives the escaped track name. The segment opened here is closed together with its
    /// track.
    /// </summary>
    public const string trkStart = "<trk> <name>{0}</name> <cmt/> <trkseg>";
    public const string trkpt = "<trkpt lat =\"{0}\" lon =\"{1}\">";
    public const string ele = "<ele>{0}</ele>";
    public const string time = "<time>{0}</time>";

    public bool OkToSaveAllInOneFile(Dset data)
    {
        return true;
    }

    public GpxBuilder(Manager man, string trackName) : base(man)
    {
        TrkName = trackName;
    }

    public GpxBuilder(Manager man) : base(man)
    {
    }

    public string Transform(List<Dictionary<string, string>> lines)
    {
        Assertions.IsTrue(lines.Count > 0, "No data converted from input files.");
        StringBuilder sb = new StringBuilder(head);
        // The name is the one given to the two-argument constructor; the one-argument constructor
        // never sets it.
        sb.AppendFormat(trkStart, SecurityElement.Escape(TrkName));
        TransformLines(lines, sb);
        sb.AppendLine("</trkseg></trk></gpx>");
        return sb.ToString();
    }

    private void TransformLines(List<Dictionary<string, string>> lines, StringBuilder sb)
    {
        foreach (Dictionary<string, string> line in lines)
        {
            string latitude = Prop("Latitude", line, "");
            string longitude = Prop("Longitude", line, "");
            // Rows where either coordinate is missing or only whitespace are skipped silently, so
            // a table can yield a track with no points.
            if (!string.IsNullOrWhiteSpace(latitude) && !string.IsNullOrWhiteSpace(longitude))
            {
                sb.AppendFormat(trkpt, SecurityElement.Escape(latitude), SecurityElement.Escape(longitude));
                // Elevation and then time are added only when non-blank, and always in that order
                // inside the point.
                string altitude = Prop("Altitude", line, "");
                if (!string.IsNullOrWhiteSpace(altitude))
                {
                    sb.AppendFormat(ele, SecurityElement.Escape(altitude));
                }
                string pointTime = Prop("Time", line, "");
                if (!string.IsNullOrWhiteSpace(pointTime))
                {
                    sb.AppendFormat(time, SecurityElement.Escape(pointTime));
                }
                sb.AppendLine("</trkpt>");
            }
        }
    }

    public string resExt()
    {
        return ".gpx";
    }

    public string Save(Dset ds, WriterOptions wp)
    {
        Assertions.IsTrue(ds.tables.Count > 0, "No data converted from input files.");
        string result = string.Empty;
        bool nothingSaved = true;
        // A data set with a single table always takes the one-document path, even without
        // AllAsOneFile.
        if (wp.AllAsOneFile || ds.tables.Count == 1)
        {
            StringBuilder sb = new StringBuilder(head);
            foreach (Tbl table in ds.tables)
            {
                if (table.data.Count > 0)
                {
                    sb.AppendFormat(trkStart, SecurityElement.Escape(table.name));
                    TransformLines(table.data, sb);
                    nothingSaved = false;
                    sb.AppendLine("</trkseg></trk>");
                }
            }
            sb.AppendLine("</gpx>");
            WriteToFile(wp.filename, sb.ToString());
            result = "Saved into :" + wp.filename;
        }
        else
        {
            // Only the per-table branch needs a folder. Each file is named table name plus suffix,
            // for example Track1 + "_" + tag + ".gpx".
            Assertions.NonEmptyString(wp.foldername, "Please select output folder for result files.");
            Gen gen = new Gen();
            string suffix = "_" + gen.tag + resExt();
            result = "Files saved into " + wp.foldername;
            foreach (Tbl table in ds.tables)
            {
                if (table.data.Count > 0)
                {
                    StringBuilder sb = new StringBuilder(head);
                    sb.AppendFormat(trkStart, SecurityElement.Escape(table.name));
                    TransformLines(table.data, sb);
                    sb.AppendLine("</trkseg></trk>");
                    sb.AppendLine("</gpx>");
                    WriteToFile(wp.foldername, table.name + suffix, sb.ToString());
                    result = result + "\r\nCreated " + table.name + suffix;
                    nothingSaved = false;
                }
                else
                {
                    // An empty table only adds a note to the report and writes no file.
                    result = result + "\r\nNo data into " + table.name;
                }
            }
        }
        // Fails when every table was empty.
        Assertions.IsFalse(nothingSaved, "No data converted from input files.", new string[0]);
        return result;
    }

    public bool SupportManyTablesInOneFile
    {
        get { return false; }
    }
}
