/*
 * Writes into the shared option dictionary the column names that a GPS track conversion should
 * read for latitude, longitude, altitude and time. The conversion type given to the constructor
 * selects one mapping from a fixed table, and SetOps copies that mapping in.
 */
using System.Collections.Generic;

public class TrackColumnSetter : BaseSetter 
{
    /// <summary>
    /// Column names the track fields map to, per conversion type; the builders read the point
    /// time through SelectedColumn4Time.
    /// </summary>
    Dictionary<Typ, Dictionary<string, object>> columnsByType = new Dictionary<Typ, Dictionary<string, object>>()
    {
        {Typ.WptToGpx, new Dictionary<string, object>()
        {
            {"SelectedColumn4Latitude", "Latitude" },
            {"SelectedColumn4Longitude", "Longitude" },
            {"SelectedColumn4Altitude", "Altitude" },
            {"SelectedColumn4Time", "Date" }
        } },
        {Typ.GpxToTcx, new Dictionary<string, object>()
        {
            {"SelectedColumn4Latitude", "lat" },
            {"SelectedColumn4Longitude", "lon" },
            {"SelectedColumn4Altitude", "ele" },
            {"SelectedColumn4Time", "time" }
        } },
        {Typ.TcxToGpx, new Dictionary<string, object>()
        {
            {"SelectedColumn4Latitude", "LatitudeDegrees" },
            {"SelectedColumn4Longitude", "LongitudeDegrees" },
            {"SelectedColumn4Altitude", "AltitudeMeters" },
            {"SelectedColumn4Time", "Time" }
        } },
        {Typ.GpxToKml, new Dictionary<string, object>()
        {
            {"SelectedColumn4Latitude", "lat" },
            {"SelectedColumn4Longitude", "lon" },
            {"SelectedColumn4Altitude", "ele" },
            {"SelectedColumn4Time", "time" }
        } },
        {Typ.KmlToGpx, new Dictionary<string, object>()
        {
            {"SelectedColumn4Latitude", "Latitude" },
            {"SelectedColumn4Longitude", "Longitude" },
            {"SelectedColumn4Altitude", "Altitude" },
            {"SelectedColumn4Time", "when" }
        } },
        {Typ.GpxToWpt, new Dictionary<string, object>()
        {
            {"SelectedColumn4Latitude", "lat" },
            {"SelectedColumn4Longitude", "lon" },
            {"SelectedColumn4Altitude", "ele" },
            {"SelectedColumn4Time", "time" }
        } },
    };
    /// <summary>
    /// Replaced in the constructor by the inner dictionary of columnsByType itself, not a copy.
    /// </summary>
    Dictionary<string, object> ops = new Dictionary<string, object>();
    /// <summary>
    /// Equals the prefix that every key in columnsByType starts with.
    /// </summary>
    public const string p = "SelectedColumn4";
    /// <summary>
    /// Each instance builds its own columnsByType table, so the selected mapping belongs to this
    /// instance alone.
    /// </summary>
    public TrackColumnSetter(Typ type)
    {
        // Throws KeyNotFoundException for a Typ that has no entry in columnsByType.
        ops = columnsByType[type];
    }

    /// <summary>
    /// Does not call base.SetOps; it writes only the four mapping keys, overwriting any existing
    /// values. For Typ.GpxToKml, for example, SelectedColumn4Time becomes "time".
    /// </summary>
    public override void SetOps(Dictionary<string, object> o)
    {
        foreach (var item in ops.Keys)
        {
            o[item] = ops[item];
        }
    }

}
