/*
 * Turns contact rows into vCard text. The per-row Transform copies named fields into a Vcf object
 * through Prop and returns its text, and the list Transform writes the cards one after another.
 * Save reads the OneOrManyFilesOptionOneFile option and either writes every table's cards into one
 * file or writes one .vcf per row into a folder. Whenever m.Profile.r is not 5, file names get a
 * fixed prefix, some fields get fixed values, and folder output stops early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

public class VcfBuilder : BasePropBuilder, ITextBuilder, IWriter
{
    Gen g;
    public VcfBuilder(Manager man) :base(man)
    {
        g = new Gen();
    }

    public bool SupportManyTablesInOneFile
    {
        get
        {
            return true;
        }
    }

    public bool OkToSaveAllInOneFile(Dset data)
    {
        // Reads the same option that Save checks, so the answer matches the path Save takes.
        return m.O<bool>("OneOrManyFilesOptionOneFile");
    }

    public string Save(Dset ds, WriterOptions wp)
    {
        Assertions.IsTrue(ds.tables.Count > 0, "No data converted from input files.");

        var result = new StringBuilder();
        if (m.O<bool>("OneOrManyFilesOptionOneFile"))
        {
            var sb = new StringBuilder();
            foreach (var t in ds.tables)
            {
                sb.AppendLine(Transform(t.data));
            }
            WriteToFile(wp.filename, sb.ToString());
            result.AppendLine("All contacts saved into " + wp.filename);
        }
        else
        {
            result.AppendLine("Files will be stored into " + wp.foldername);
            Assertions.NonEmptyString(wp.foldername, "Please select output folder for result files.");

            // c counts rows across all tables; it is the suffix for clashing names and drives the
            // cutoff below.
            int c = 0;
            foreach (var t in ds.tables)
            {
                foreach (var line in t.data)
                {
                    // An exception for one row goes to m.HandleException rather than leaving the
                    // loop here.
                    try
                    {
                        // For Ann Smith the name is AnnSmith-, then the Gen tag, then .vcf; if
                        // that file exists and c is 3, it becomes the same stem plus -3.vcf.
                        var fn = Filename(line);
                        // Rows with the same names get the row number, so no card overwrites another.
                        if (File.Exists(Path.Combine(wp.foldername, fn))) fn = Path.GetFileNameWithoutExtension(fn) + "-" + c + ".vcf";
                        WriteToFile(wp.foldername, fn, Transform(line));
                        result.AppendLine("Created " + fn);
                    }
                    catch (Exception ex)
                    {
                        m.HandleException(ex);
                    }
                    c++;

                    // c is raised before this test, so when m.Profile.r is not 5 the eleventh row
                    // ends Save, with Manager.Tiko25app appended to the report.
                    if (m.Profile.r != 5 && c > 10)
                    {
                        result.Append(Manager.Tiko25app);
                        return result.ToString();
                    }
                }
            }
        }

        return result.ToString();
    }

    public string Transform(List<Dictionary<string, string>> lines)
    {
        Assertions.IsTrue(lines.Count > 0, "No data converted from input files.");

        StringBuilder sb = new StringBuilder();

        foreach (var l in lines)
        {
            sb.AppendLine(Transform(l));
        }
        return sb.ToString();
        
    }



    /// <summary>
    /// First and last name are joined without a separator.
    /// </summary>
    string Filename(Dictionary<string, string> row)
    {
        var f = string.Format("{0}{1}-{2}.vcf", Prop("FirstName", row, ""), Prop("LastName", row, ""), g.tag);
        if (m.Profile.r != 5)
        {
            f = "DemoFileUnlockAppForCompleteData-" + f;
        }

        return f;
    }

    /// <summary>
    /// Returns an empty string when building the card throws, after m.HandleException receives the
    /// exception; each card built adds a line to log.
    /// </summary>
    string Transform(Dictionary<string,string> row)
    {
        string s = "";
        string p = "";
        try
        {
            Vcf vc = new Vcf();
            // Unless m.Profile.r is 5, HomePage is set to C.jalvoro. Organization and JobTitle fall
            // back to "*Unlock*" instead of "".
            if (m.Profile.r != 5)
            {
                vc.HomePage = C.jalvoro;
                p = "*Unlock*";
            }
            else
            {
                vc.HomePage = Prop("HomePage", row, "");
            }
            vc.FirstName = Prop("FirstName", row, "");
            vc.LastName = Prop("LastName", row, "");
            vc.Organization = Prop("Organization", row, p);
            vc.JobTitle = Prop("JobTitle", row, p);
            vc.StreetAddress = Prop("StreetAddress", row, "");
            vc.Zip = Prop("Zip", row, "");
            vc.City = Prop("City", row, "");
            vc.CountryName = Prop("CountryName", row, "");
            vc.Phone = Prop("Phone", row, "");
            vc.Mobile = Prop("Mobile", row, "");
            vc.Email = Prop("Email", row, "");
            log.AppendLine(string.Format("Created {0} {1} vCard. ", vc.FirstName, vc.LastName));
            return vc.ToString();
        }
        catch (Exception ex)
        {
            m.HandleException(ex);
        }
        return s;
    }

}
