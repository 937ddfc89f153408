/*
 * Reads a tab-delimited file into a one-table Dset named by the file path, passing the optional
 * readDataAfter through to linesFromFile.
 */
namespace Valdafen
{
    class TsvParser : IParser
    {
        private Manager m;
        private string readDataAfter;
        public TsvParser(Manager m, string readDataAfter = null)
        {
            this.m = m;
            this.readDataAfter = readDataAfter;
        }
        public Dset GetData(string f)
        {
            var dset = new Dset();

            var dp = new DelimitedParser(new CsvOp(new char[] { '\t' }));
            var tb = new Tbl(f, dp.linesFromFile(f, false, this.readDataAfter, 0));
            dset.Add(tb, false, false);

            var g = new Gen();
            // Runs Gen's column-count normalization over the whole set before it is returned.
            g.NormalizeColumnsAmountForEveryRow(dset, true);

            return dset;
        }
    }
}
