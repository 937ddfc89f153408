/*
 * Writes one XML lead file per data row by rendering the "adf" text template with values taken
 * from the row's adf_* properties. Save checks that there is at least one table and then walks
 * every table. ConvertTable hands each row to ConvertRow, which picks a file name from the first
 * and last name, fills a dictionary for TemplateEngine and writes the result. Every created path
 * is appended to one StringBuilder, and Save returns its text as the report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media.Effects;


    /// <summary>
    /// Convert data into ADF CRM format XML
    /// which is "AutoLead ADF standard"
    /// </summary>
    public class AutoLeadAdf : BasePropBuilder, IWriter
    {
        Gen g;
        /// <summary>
        /// Collision counter shared by every row this instance writes. It is pre-incremented, so
        /// the first numbered name gets _1, and it is never reset.
        /// </summary>
        int same;

        public bool SupportManyTablesInOneFile
        {
            get { return false; }
        }

        /// <summary>
        /// Returns false for any input; Save writes one file per row into wp.foldername either way.
        /// </summary>
        public bool OkToSaveAllInOneFile(Dset data)
        {

            return false;
        }

        public string Save(Dset ds, WriterOptions wp)
        {
            Assertions.AllNotNull("No data converted from input files.", ds, ds.tables);
            Assertions.IsTrue(ds.tables.Count > 0, "No data converted from input files.");
            var sb = new StringBuilder("Files will be created into: " + wp.foldername);

            foreach (Tbl t in ds.tables)
            {
                ConvertTable(t, wp, sb);
            }
            sb.AppendLine("\r\n all done.");
            return sb.ToString();
        }

        private void ConvertTable(Tbl t, WriterOptions wp, StringBuilder sb)
        {
            foreach (var row in t.data)
            {
                // The template is read again for each row, so a table with no rows reads nothing.
                var template = ReadTextAsset("adf");
                ConvertRow(row, wp, sb, template);
            }
        }

        private void ConvertRow(Dictionary<string, string> row, WriterOptions wp, StringBuilder sb, string template)
        {
            m.RunSafe(() =>
            {
                var firstName = PropX("adf_first", row);
                var lastName = PropX("adf_last", row);
                // For first "Ann" and last "Lee" the base name is the folder path, a backslash and
                // g.CleanFileName("Ann_Lee").
                var fn = wp.foldername + "\\" + g.CleanFileName(firstName + "_" + lastName);
                // On a collision, g.tag is appended, and a running number when that name is taken too.
                if (File.Exists(fn + ".xml")) { fn = fn + g.tag + (File.Exists(fn + g.tag + ".xml") ? "_" + ++same : "") + ".xml"; }
                else
                {
                    fn += ".xml";
                }


                string dealer = C.unlckForData; 
                string email ="info@dalrerasoftware.com" ;
                // Dealer and email come from the row only when the profile's r equals 5; otherwise
                // the fixed values above are used.
                if (m.Profile.r == 5)
                {
                    dealer = PropX("adf_dealer", row);
                    email = PropX("adf_email", row);
                }

                var cfg = new Dictionary<string, string>();
                cfg["dealer"] = dealer;
                cfg["email"] = email;
                cfg["year"] = PropX("adf_year", row);
                cfg["make"] = PropX("adf_make", row);
                cfg["model"] = PropX("adf_model", row);
                cfg["first"] = PropX("adf_first", row);
                cfg["last"] = PropX("adf_last", row);
                cfg["phone"] = PropX("adf_phone", row);
                TemplateEngine te = new TemplateEngine(m);

                WriteToFile(fn, te.Render(cfg, template));
                sb.Append("\r\n" + fn + " created.");
            });
        }


        public AutoLeadAdf(Manager m) : base(m)
        {
            g = new Gen();
        }
    }
