/*
 * Passes the keys of the first row, in order, to a SqlConnector as column headers and returns the
 * text it builds; later rows are not read.
 */
using System.Collections.Generic;

namespace Valdafen
{
    public class XsdToSqlBuilder : ITextBuilder
    {
        private Manager man;

        public string Log()
        {
            return "";
        }

        public XsdToSqlBuilder(Manager m)
        {
            this.man = m;
        }

        public string Transform(List<Dictionary<string, string>> lines)
        {
            // An empty list fails this assertion, since lines[0] is read below.
            Assertions.IsTrue(lines.Count > 0, "No data converted from input files.");

            var res = new SqlConnector(man);
            AddHeader(lines[0], res);

            return res.ResultString();
        }

        private void AddHeader(Dictionary<string, string> row, SqlConnector co)
        {
            var i = 0;
            foreach (var c in row.Keys)
            {
                co.AddColHeader(i, c);
                i++;
            }
        }
    }
}
