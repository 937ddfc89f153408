using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// This class can be created with no args for all input and output options to be chosen by user. PDF to PDF app for example.
/// This class can be created with just input extensions from generated options for inputs. This will limit the Input extensions to just that.example SQL to SQL app
/// This class can be created with just output extensions from generated options for inputs. This will limit the output extensions to just that. example MT940 to Excel App
/// This class can be created with both input and output extensions from generated options for inputs. This will limit the input and output extensions to just that.
/// </summary>
public class GenIO : BaseSetter 
{
    Manager manager;
    string InpFileName;
    string InpFileExtension;
    string OutFileName;
    string OutFileExtension;
    /// <summary>
    /// Names forced visible by SetViz. AddTemplate appends to this array, so a later WithViz call
    /// drops Template again.
    /// </summary>
    string[] Viz;
    /// <summary>
    /// Names collapsed in SetViz after Viz is applied, so a name in both arrays ends up collapsed.
    /// </summary>
    string [] hide;
    Dictionary<string, object> op;
    Dictionary<string, string> hash;

    public GenIO(Manager manager)
    {
        this.manager = manager;
        op = new Dictionary<string, object>();
        hash = new Dictionary<string, string>();
    }
    public GenIO(Manager manager, string inpfileName, string inpfileExtension, string outfileName, string outfileExtension):this(manager)
    {
        InpFileName = inpfileName;
        InpFileExtension = inpfileExtension;
        OutFileName = outfileName;
        OutFileExtension = outfileExtension;
    }

    public GenIO(Manager manager, FileFormatInfo inp):this(manager)
    {
        InpFileName = inp.Title;
        InpFileExtension = inp.Extension;
    }

    /// <summary>
    /// The bool only tells this overload apart from the input-only one, which takes the same other
    /// parameters. Its value is never read.
    /// </summary>
    public GenIO(Manager manager, FileFormatInfo outf, bool ThisMethodforOutputOnly):this(manager)
    {
        OutFileName = outf.Title;
        OutFileExtension = outf.Extension;
    }

    public GenIO(Manager manager, FileFormatInfo inp, FileFormatInfo outp)
        : this(manager)
    {
        InpFileName = inp.Title;
        InpFileExtension = inp.Extension;
        OutFileName = outp.Title;
        OutFileExtension = outp.Extension;
    }

    public GenIO FalseOps(params string[] keys)
    {
        foreach (var item in keys)
        {
            op[item] = false;
        }
        return this;
    }

    /// <summary>
    /// Takes key, value pairs in turn, so an odd count throws on the last key. A repeated key keeps
    /// its last value.
    /// </summary>
    public GenIO WithTexts(params string[] h)
    {
        for(int i=0; i<h.Length; i+=2)
        {
            hash[h[i]] = h[i + 1];
        }
        return this;
    }
    public GenIO WithViz(params string[] viz)
    {
        Viz = viz;
        return this;
    }

    public GenIO Hide(params string[] hid)
    {
        hide = hid;
        return this;
    }

    public GenIO AddOp(string k, object oneOp)
    {
        op[k] = oneOp;
        return this;
    }

    public GenIO AddTemplate(string name)
    {
        op["Template"] = name;

        if (Viz != null)
            Viz = Viz.Concat(new string[] { "Template" }).ToArray();
        else
            Viz = new string[] { "Template" };

        return this;
    }

    public GenIO TrueOps(params string[] keys)
    {
        foreach (var item in keys)
        {
            op[item] = true;
        }
        return this;
    }

    public override void SetViz(Dictionary<string, System.Windows.Visibility> viz)
    {
        // The base runs first so the Viz and hide entries override whatever it set.
        base.SetViz(viz);
        if (Viz != null)
            foreach (var item in Viz)
            {
                viz[item] = System.Windows.Visibility.Visible;
            }

        if (hide != null)
            foreach (var item in hide)
            {
                viz[item] = System.Windows.Visibility.Collapsed;
            }
    }

    public override void SetHash(Dictionary<string, string> ops)
    {
        base.SetHash(ops);
        if (manager.O<bool>("FolderSelect"))
        {
            ops["PickFile"] = $"Step 1: Select input folders:";
        }
        else
        {
            ops["PickFile"] = $"Step 1: Select input " + InpFileName + " file:";
        }

        if (!string.IsNullOrWhiteSpace(OutFileName))
        {
            ops["ExistingFileText"] = $"Select existing " + OutFileName + ".";
            ops["NewFileText"] = $"Create New " + OutFileName + ".";
        }
        // Applied last, so WithTexts entries override the PickFile and file texts set above.
        foreach (var item in hash.Keys)
        {
            ops[item] = hash[item];
        }

    }

    public override void SetOps(Dictionary<string, object> o)
    {
        base.SetOps(o);

        // Copied after the base so these values win. The input-extension keys below then override
        // any op entries with the same names.
        foreach (var item in op.Keys)
        {
            o[item] = op[item];
        }

        if (!String.IsNullOrWhiteSpace(InpFileExtension))
        {
            // Open-dialog filter. For example, name CSV and extension csv give "CSV file
            // (*.csv)|*.csv".
            o["FileType"] = InpFileName + " file (*." + InpFileExtension + ")|*." + InpFileExtension;
            o["MoreInputApps"] = "More " + InpFileName + " apps";
            // OverrideParser may come from the base or from op, since both were written into o
            // above.
            if (o.ContainsKey("OverrideParser"))
                o["MoreInputApps"] = "More " + o["OverrideParser"] + " apps";
            o["InputExt"] = InpFileExtension;
            o["InpFileTitle"] = InpFileName;
        }

        SetOutOps(o, OutFileName, OutFileExtension);   
    }

    public void SetOutOps(Dictionary<string, object> o, string FileName, string FileExt)
    {
        // Nothing is written unless both name and extension are non-blank. OutFileExt carries a
        // leading dot and OutputExt does not.
        if (!string.IsNullOrWhiteSpace(FileName) && !String.IsNullOrWhiteSpace(FileExt))
        {
            o["OutFile"] = FileName + " File (*." + FileExt + ")|*." + FileExt;
            o["OutFileExt"] = "." + FileExt;
            o["MoreOutputApps"] = "More " + FileName + " apps";
            o["OutputExt"] = FileExt;
            o["OutFileTitle"] = FileName;
        }

    }
}
