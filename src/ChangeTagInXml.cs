/*
 * Shifts every date held in a chosen XML element so the series starts at a new date while keeping
 * the gaps between values. SelectedFile must run first. It clears the remembered date, lets
 * CountNodes count the matching elements and remember the first value that parses as a date, and
 * places that value in the SingleTextBoxOptionValue box. ProcessFile then reads the box as the new
 * start, loads the whole document, rewrites matching values through UpdateValue and saves a copy
 * in the output folder.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Telvaza;

    public class ChangeTagInXml : BaseFileOps, IBinWriter
    {
        string tag;
        /// <summary>
        /// Date of the first matching element that parses; UpdateValue measures each value's offset
        /// from it. Before the first success, each failed TryParse sets it back to MinValue.
        /// </summary>
        DateTime firstDate = DateTime.MinValue;
        string firstValue;
        int nodes;
        public ChangeTagInXml(Manager m, string TagName) : base(m)
        {
            this.tag = TagName;
        }

        public int CountNodes(string file)
        {
            var count = 0;
            var stream =
            ReadStream(file);
            using (XmlReader reader = XmlReader.Create(file))
            {
                reader.MoveToContent();
                while (reader.Read())
                {
                    // Tag names are compared case-insensitively, here and in ProcessFile.
                    if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == tag.ToLower())
                    {
                        var el = XNode.ReadFrom(reader) as XElement;
                        if (el != null && firstValue == null && DateTime.TryParse(el.Value, out firstDate))
                            firstValue = el.Value;
                        count++;

                    }
                }
            }
            stream.Close();
            return count;
        }

        string UpdateValue(string oldVal, DateTime newdate)
        {
            DateTime dt;

            string ret = oldVal;
            m.RunSafe(() =>
            {
                if (DateTime.TryParse(oldVal, out dt))//2021-02-22T04:00:00Z
                {
                    // Keeps the offset from the first date: if the first value is 04:00 and this
                    // one is 06:30 on the same day, the result is the new start plus 2 h 30 min,
                    // written in round-trip ISO 8601 form. Values that do not parse are returned
                    // unchanged.
                    dt = newdate.Add(dt.Subtract(firstDate));// dt-of this - first + new = new

                    ret = dt.ToString("o");
                }
            });
            return ret;
        }

        public void ProcessFile(string storageFile, string outFolder)
        {
            var strdate = m.O<string>("SingleTextBoxOptionValue");
            Assertions.IsNotNullOrWhiteSpace(strdate, "Please specify new starting date.");
            DateTime newdate;
            Assertions.IsTrue(DateTime.TryParse(strdate, out newdate), "New date is not correct date time.");
            m.PlayEffect("Status", "Processing " + storageFile);
            var nmWoExt = Path.GetFileNameWithoutExtension(storageFile);
            var extension = Path.GetExtension(storageFile);
            var oFileName = Path.Combine(outFolder, g.CleanFileName(nmWoExt) + "_" + g.tag + extension);

            
            var el = XElement.Load(XmlReader.Create(storageFile));
            var count = 0;
            foreach (var item in el.Descendants())
            {
                if (item.NodeType == XmlNodeType.Element)
                {
                    var elem = item as XElement;
                    if (elem != null && elem.Name != null && elem.Name.LocalName != null && elem.Name.LocalName.ToLower() == tag.ToLower())
                    {
                        // Unless m.Profile.r is 5, a match is changed only while count is at most
                        // a quarter of nodes: with nodes = 8 the limit is 2, so the first three
                        // matches change and later ones keep their value.
                        if (m.Profile.r == 5 || count <= nodes * 0.25)
                        {
                            elem.Value = UpdateValue(elem.Value, newdate);
                            count++;
                        }
                    }
                }
            }
            el.Save(oFileName);
            m.AppendResult($"Saved {oFileName}");
            m.PlayEffect("Status", "All done.");
        }
        public void SelectedFile(string f)
        {
            m.RunSafe(() =>
            {
                // Each file starts from no date, so the box and firstDate follow this file.
                firstValue = null;
                nodes = CountNodes(f);
                m.Opzz["SingleTextBoxOptionValue"] = firstValue;
                m.OnPropertyChanged("Opzz");
            });
        }
    }
