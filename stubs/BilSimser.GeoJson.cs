// Stand-in for the BilSimser.GeoJson library (not served by any registry): converts a KML document
// into a GeoJSON FeatureCollection, one Feature per Placemark, with name, description and
// ExtendedData as properties; Point, LineString, LinearRing, Polygon (outer and inner rings),
// gx:Track (as a LineString) and MultiGeometry (as a GeometryCollection).
// Only the members that src/GeoJsonConvert.cs calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BilSimser.GeoJson
{
}

namespace BilSimser.GeoJson.GeoJson
{
    public class GeoJsonRootObject
    {
        public string ConvertFrom(XmlDocument doc)
        {
            if (doc.DocumentElement == null || doc.DocumentElement.LocalName != "kml")
                throw new FormatException("Not a KML document: the root element must be <kml>.");
            var features = new JArray();
            foreach (XmlElement p in doc.GetElementsByTagName("*").OfType<XmlElement>().Where(e => e.LocalName == "Placemark"))
            {
                var props = new JObject();
                foreach (XmlElement c in Children(p))
                {
                    if (c.LocalName == "name" || c.LocalName == "description")
                        props[c.LocalName] = c.InnerText.Trim();
                    else if (c.LocalName == "ExtendedData")
                        foreach (XmlElement d in c.GetElementsByTagName("*").OfType<XmlElement>())
                        {
                            if (d.LocalName == "Data")
                                props[d.GetAttribute("name")] = Children(d).FirstOrDefault(v => v.LocalName == "value")?.InnerText ?? "";
                            else if (d.LocalName == "SimpleData")
                                props[d.GetAttribute("name")] = d.InnerText;
                        }
                }
                var geo = Children(p).Select(Geometry).FirstOrDefault(g => g != null);
                features.Add(new JObject
                {
                    ["type"] = "Feature",
                    ["properties"] = props,
                    ["geometry"] = (JToken)geo ?? JValue.CreateNull()
                });
            }
            var root = new JObject { ["type"] = "FeatureCollection", ["features"] = features };
            return root.ToString(Newtonsoft.Json.Formatting.Indented);
        }

        private static IEnumerable<XmlElement> Children(XmlElement e)
        {
            return e.ChildNodes.OfType<XmlElement>();
        }

        private static XmlElement Child(XmlElement e, string localName)
        {
            return Children(e).FirstOrDefault(c => c.LocalName == localName);
        }

        // Returns null for elements that are not geometries.
        private static JObject Geometry(XmlElement e)
        {
            switch (e.LocalName)
            {
                case "Point":
                    var pt = Coords(Child(e, "coordinates"));
                    if (pt.Count == 0) throw new FormatException("Point without coordinates.");
                    return Geo("Point", pt[0]);
                case "LineString":
                case "LinearRing":
                    return Geo(e.LocalName, Coords(Child(e, "coordinates")));
                case "Track":
                    var track = new JArray();
                    foreach (var c in Children(e).Where(c => c.LocalName == "coord"))
                        track.Add(Position(c.InnerText.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries)));
                    return Geo("LineString", track);
                case "Polygon":
                    var rings = new JArray();
                    foreach (var b in Children(e).Where(c => c.LocalName == "outerBoundaryIs").Concat(Children(e).Where(c => c.LocalName == "innerBoundaryIs")))
                        foreach (var r in Children(b).Where(c => c.LocalName == "LinearRing"))
                            rings.Add(Coords(Child(r, "coordinates")));
                    return Geo("Polygon", rings);
                case "MultiGeometry":
                    var list = new JArray();
                    foreach (var g in Children(e).Select(Geometry).Where(g => g != null))
                        list.Add(g);
                    return new JObject { ["type"] = "GeometryCollection", ["geometries"] = list };
                default:
                    return null;
            }
        }

        private static JObject Geo(string type, JToken coordinates)
        {
            return new JObject { ["type"] = type, ["coordinates"] = coordinates };
        }

        // "lon,lat[,alt] lon,lat[,alt] ..." -> [[lon, lat(, alt)], ...]
        private static JArray Coords(XmlElement e)
        {
            var res = new JArray();
            if (e == null) return res;
            foreach (var tuple in e.InnerText.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                res.Add(Position(tuple.Split(',')));
            return res;
        }

        private static JArray Position(string[] parts)
        {
            if (parts.Length < 2) throw new FormatException("Invalid KML coordinate: " + string.Join(",", parts));
            var pos = new JArray();
            foreach (var s in parts.Take(3))
                pos.Add(double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture));
            return pos;
        }
    }
}
