/*
 * Turns rows holding Latitude, Longitude, Time and Altitude fields into a KML document with one
 * gx:Track. TransformLines puts one when/coord record per usable row between the head and tail
 * constants. Transform applies it to a single row list, while Save writes one file for a single
 * table or one file per non-empty table into a folder.
 */
using System.Collections.Generic;
using System.Text;

public class KmlTrackBuilder : BasePropBuilder, ITextBuilder, IWriter
{
    public const string head = @"<?xml version='1.0' encoding='UTF-8'?>
<kml xmlns='http://www.opengis.net/kml/2.2' xmlns:gx='http://www.google.com/kml/ext/2.2'>
	<Document>
		<Placemark>
			<open>1</open>
			<gx:Track>
            <altitudeMode>clampToGround</altitudeMode>
	
	";
    /// <summary>
    /// Placeholders are filled as time, longitude, latitude, altitude, so the coordinate text lists
    /// longitude first.
    /// </summary>
    public const string record= @"<when>{0}</when><gx:coord>{1} {2} {3}</gx:coord>";
    public const string tail= @"
            </gx:Track>
		</Placemark>
	</Document>
</kml>	
";

    public KmlTrackBuilder(Manager man) : base(man)
    {
    }

    public string resExt()
    {
        return ".kml";
    }

    public bool OkToSaveAllInOneFile(Dset data)
    {
        return true;
    }

    public string Transform(List<Dictionary<string, string>> lines)
    {
        Assertions.IsTrue(lines.Count > 0, "No data converted from input files.");
        return TransformLines(lines);
    }

    private string TransformLines(List<Dictionary<string, string>> lines)
    {
        var sb = new StringBuilder(head);

        foreach (var row in lines)
        {
            string lat = Prop("Latitude", row, "0");
            string lon = Prop("Longitude", row, "0");

            // A row is skipped when its latitude or longitude equals "0", the fallback passed to
            // Prop, or is blank; a text such as "0.0" does not equal "0" and is kept.
            if (lat != "0" && lon != "0" && !string.IsNullOrWhiteSpace(lat) && !string.IsNullOrWhiteSpace(lon))
            {
                // A row without a Time field gets a fixed fallback timestamp, and a missing
                // altitude becomes 0.
                var time = Prop("Time", row, "2021-01-01T00:00:01Z");
                var ele = Prop("Altitude", row, "0");
                sb.Append(string.Format(record, time, lon, lat, ele));

            }

        }
        sb.AppendLine(tail);
        return sb.ToString();

    }

    public string Save(Dset ds, WriterOptions wp)
    {
        Assertions.IsTrue(ds.tables.Count > 0, "No data converted from input files.");

        string res = string.Empty;

        bool noDataToSave = true;

        if (ds.tables.Count == 1)
        {

            // Save one table into one file
            Assertions.IsTrue(ds.tables[0].data.Count > 0, "No data converted from input files.");

            WriteToFile(wp.filename, TransformLines(ds.tables[0].data));
            res = "Saved into :" + wp.filename;
            noDataToSave = false;

        }
        else
        {
            Assertions.NonEmptyString(wp.foldername, "Please select output folder for result files.");

            Gen g = new Gen();

            // Each file is named after its table plus this suffix, so a table named run gives
            // run_, then the Gen tag, then .kml.
            string suffix = "_" + g.tag + resExt();

            res = "Files saved into " + wp.foldername;
            foreach (var t in ds.tables)
            {
                if (t.data.Count > 0)
                {
                    WriteToFile(wp.foldername, t.name + suffix, TransformLines(t.data));
                    // File saved  
                    res = res + "\r\nCreated " + t.name + suffix;
                    noDataToSave = false;

                }
                else
                {
                    res = res + "\r\nNo data in file " + t.name;
                }
            }
        }
        // Reached after the folder loop when every table was empty; single-table input has already
        // been checked above.
        Assertions.IsFalse(noDataToSave, "No data converted from input files.");

        return res;

    }

    public bool SupportManyTablesInOneFile { get { return false; } }

}
