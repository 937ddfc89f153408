/*
 * Reads a QFX file through QFXparser into one table named after the file. Each transaction that
 * has at least one non-null field becomes a row, and every row also carries the statement's
 * account number and ledger balance. When that yields no rows or only one row, the whole Dset is
 * replaced by what QfxGeneric reads from the same path. In both cases the rows are then normalized
 * through Gen.
 */
using System;
using System.Collections.Generic;


public class Qfx : IParser
{
    Manager m;
    Gen g;
    public Qfx(Manager m)
    {
        this.m = m;
        g = new Gen();
    }
    public Dset GetData(string qfxpath)
    {
        var tableName = (System.IO.Path.GetFileNameWithoutExtension(qfxpath));
        var ret = new Dset(qfxpath);
        QFXparser.FileParser parser = new QFXparser.FileParser(qfxpath, m);
        var result = parser.BuildStatement();
        var table = ret.AddNewTable(tableName);

        foreach (var tr in result.Transactions)
        {
            m.RunSafe(() =>
            {

                // A transaction adds a row only when g.AnyNotNull accepts its seven fields.
                if (g.AnyNotNull(tr.Type, tr.PostedOn, tr.Amount, tr.TransactionId, tr.RefNumber, tr.Name, tr.Memo))
                {
                    var rec = table.newRecord();
                    AddIfNotEmpty(table, rec, "Type", tr.Type);
                    AddIfNotEmpty(table, rec, "PostedOn", tr.PostedOn);
                    AddIfNotEmpty(table, rec, "Amount", tr.Amount);
                    AddIfNotEmpty(table, rec, "TransId", tr.TransactionId);
                    AddIfNotEmpty(table, rec, "RefNum", tr.RefNumber);
                    AddIfNotEmpty(table, rec, "Name", tr.Name);
                    AddIfNotEmpty(table, rec, "Memo", tr.Memo);
                    AddIfNotEmpty(table, rec, "AccNum", result.AccountNum);
                    AddIfNotEmpty(table, rec, "LBalAm", result.LedgerBalance.Amount);
                    // The ledger date is passed as a short date string, so its schema column is
                    // typed string rather than DateTime.
                    AddIfNotEmpty(table, rec, "LBalDt", result.LedgerBalance.AsOf.ToShortDateString());
                }
            });
        }
        // The fallback replaces ret entirely; the rows built above are discarded.
        if (ret.IsEmptyTables() || ret.OneRowOnly())
        {
            QfxGeneric generic = new QfxGeneric(m);
            ret = generic.GetData(qfxpath);
        }
        g.NormalizeColumnsAmountForEveryRow(ret, true);
        return ret;
    }

    /// <summary>
    /// Returns whether the value was stored; GetData ignores the result.
    /// </summary>
    public bool AddIfNotEmpty(Tbl t, Dictionary<string, string> rec, string name, object val)
    {
        var ret = false;
        if (val == null)
            return ret;
        ret = true;
        
        rec[name] = string.Format("{0}", val);
        if (!t.Schema.ContainsKey(name))
            t.Schema.Add(name, new ColumnSchema(name, val.GetType()));
        return ret;
    }
}
