/*
 * Reuses the HTML converter but replaces its tag set and builder with a WikiBuilder for the given
 * type, and drops the CSS.
 */
using Valdafen;
using Telvaza;
using Telvaza.Excel;

class ExcelIntoWiki : ExcelIntoHtml
{
    public ExcelIntoWiki(string theType,  ObservableCollectionEx<string> files, Manager man):base(files, man)
    {
        wikitype = theType;
        tags = new Tags(wikitype);
        builder = new WikiBuilder(tags, wikitype, m);
        this.files = files;
        this.m = man;
        this.op = new ExcelOps();
        this.style = "";
    }


}
