/*
 * Turns each table that ZipDocParser finds in a document file into a Tbl named by the file path,
 * and collects them all in one Dset.
 */
namespace Valdafen
{
    class WordParser : IParser
    {
        private Manager m;

        public WordParser(Manager m)
        {
            this.m = m;
        }

        public Dset GetData(string f)
        {
            var dset = new Dset();

            var wp = new ZipDocParser(m);
            foreach (var t in wp.ParseDocFile(f).tables)
            {
                dset.Add(new Tbl(f, t.Data), false, true);
            }

            return dset;
        }
    }
}
