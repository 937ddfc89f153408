/*
 * Fills the column-selection options with fixed column names; SetHash and SetViz leave their
 * arguments unchanged.
 */
using System.Collections.Generic;

namespace Z.Y.UserOptions
{
    public class OfxToQifMap : IOptionSetter
    {
        private Manager man;

        public OfxToQifMap(Manager man)
        {
            this.man = man;
        }

        public void SetHash(Dictionary<string, string> ops)
        {
        }

        public void SetOps(Dictionary<string, object> ops)
        {
            // Each assignment overwrites any earlier choice: the Payee option becomes "PayeeID"
            // and Number becomes "ReferenceNumber". Other keys in ops stay as they are.
            ops["SelectedColumn4Date"] = "Date";
            ops["SelectedColumn4Amount"] = "Amount";
            ops["SelectedColumn4Number"] = "ReferenceNumber";
            ops["SelectedColumn4Payee"] = "PayeeID";
            ops["SelectedColumn4Memo"] = "Memo";
        }

        public void SetViz(Dictionary<string, System.Windows.Visibility> viz)
        {
        }
    }
}
