/*
 * Splits a vCard file into one .vcf file per block that BeSplitter cuts out with the
 * BEGIN:VCARD/END:VCARD field. Each file is named from the card's FN value as found by
 * p.FindFirst, cleaned by g.CleanFileName, plus g.tag. When the profile's r is not 5, C.dmo is
 * added to the results and AddWater replaces each END:VCARD with bk before writing.
 */
using System;

class VcfSpliter : BaseFileOps, IBinWriter
{
    private string bk = "URL;WORK:http://www.vendor.example/p/buy.html#\r\nEND: VCARD";
    private Fld f;
    private Fld fn;
    public VcfSpliter(Manager m) : base(m)
    {
        f = new Fld("vcard", "BEGIN:VCARD", "END:VCARD", true);
        fn = new Fld("fn", "FN:", "\n", false);
    }
    public string AddWater(string bod)
    {
        return bod.Replace("END:VCARD", bk);
    }
    public void ProcessFile(string storageFile, string outFolder)
    {
        if( m.Profile.r != 5 ) { m.AppendResult(C.dmo); }
        string body = readFileBody(storageFile);
        Assertions.IsTrue(body.Length > 0, "Vcf file is empty");
        BeSplitter p = new BeSplitter();
       
        foreach( string s in p.Split(body, f))
        {
                // Cards without an FN value are skipped, so fewer files than cards can be written.
                string tn = p.FindFirst(s, fn);
                if (!string.IsNullOrWhiteSpace(tn) && !string.IsNullOrWhiteSpace(s))
                {
                    string outname = g.CleanFileName(tn) + "_" + g.tag + ".vcf";
                    string body2 = s;
                    if (m.Profile.r != 5)
                    {
                        // add water
                        body2 = AddWater(s);
                    }
                    WriteToFile(outFolder, outname, body2);
                    m.AppendResult(outname + " created.");
                } 
        }
        m.AppendResult("Files created into " + outFolder);
    }
    public void SelectedFile(string f)
    {

    }
}
