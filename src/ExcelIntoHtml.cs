/*
 * Turns each Excel sheet into an HTML table. The base class walks the files and sheets, and this
 * class supplies the CSS block and an HtmlBuilder that renders the rows.
 */
using System.Collections.Generic;
using Telvaza;
using Telvaza.Excel;

class ExcelIntoHtml : ExcelintoBase
{
    internal ITextBuilder builder;
    public ExcelIntoHtml(ObservableCollectionEx<string> files, Manager man, string topStyle="") :base(files, topStyle)
    {
        this.files = files;
        op = new ExcelOps();
        this.wikitype = Tags.html;
        // Prepended once per ConvertFile, ahead of all sheets. The caller's top style follows
        // this block, so its rules win.
        style = @"
<style>
body {background-color: powderblue;}
h1   {color: blue;}
p    {color: red;}

table {
    font-size:16px;
    font-family: 'Trebuchet MS', Arial, Helvetica, sans-serif;
    border-collapse: collapse;
    border-spacing: 0;
    width: 100%;
}

 td,  th {
    border: 1px solid #ddd;
    text-align: left;
    padding: 8px;
}

tr:nth-child(even){background-color: #f2f2f2}

th {
    padding-top: 11px;
    padding-bottom: 11px;
    background-color: #4CAF50;
    color: white;
}

.lbl {
    padding-top: 11px;
    padding-bottom: 11px;
    background-color: #4CAF50;
    color: #f2f2f2;
    width:200px;
}


</style>


" + topStyle;

        tags = new Tags(wikitype);
        // builder is internal so that a subclass can swap in another renderer after this
        // constructor has run.
        builder = new HtmlBuilder(tags, man, true, ConvTypes.FlatTable);
    }



    public override string CreateTableFromSheet(ExcelSheet sh, string filepath = "")
    {
        var columns = new Dictionary<string, string>();
        // The header choice comes from the FirstRowIsHeader option, which must hold a bool; the
        // column map is not used here.
        var lines = op.CreateTable(sh, out columns, (bool)m.Opzz["FirstRowIsHeader"], false);
        return builder.Transform(lines);
    }
}
