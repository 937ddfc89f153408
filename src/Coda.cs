using CodaParser;
using CodaParser.Statements;
using System;
using System.Collections.Generic;

/// <summary>
/// Parses a CODA statement file into one table per statement in the file.
/// </summary>
public class Coda : IParser
{

    Manager m;
    public Coda(Manager man)
    {
        this.m = man;
    }
    public Dset GetData(string f)
    {
        var n = System.IO.Path.GetFileNameWithoutExtension(f);
        var r = new Dset(n);
        m.RunSafe(() =>
        {
            CodaParser.Parser p = new CodaParser.Parser();
            var q = p.ParseFile(f);
            // The counter starts at one, so the tables are named file1, file2 and so on. The first
            // one is never the bare file name.
            int number = 0;
            foreach (var item in q)
            {
                number += 1;
                r.Add(StatementToTable(r, item, n, number), false, false);
                foreach (var tra in item.Transactions)
                {
                    // This only writes to the console and has no effect on the tables.
                    Console.WriteLine(tra.Account?.Name + ": " + tra.Amount.ToString());
                }
            }
        });

        return r;
    }

    Tbl StatementToTable(Dset d, Statement item, string name, int id)
    {
        // Callers always pass a number above zero, so this suffix is always added.
        if (id > 0)
        {
            name = name + id;
        }
        var t = new Tbl(name);
        foreach (var tra in item.Transactions)
        {
            t.data.Add(TranToRow(t, item, tra));
        }
        return t;
    }

    /// <summary>
    /// Adds a value under Prefix plus key. A date with no time part is written in short date form.
    /// </summary>
    void AddNe(Tbl t, System.Collections.Generic.Dictionary<string, string> row, string theKey, object oval, string Prefix = "")
    {
        m.RunSafe(() =>
        {
            if (oval != null)
            {
                var mapped_key = Prefix + theKey;
                var val = string.Format("{0}", oval);
                if (oval is DateTime)
                {
                    DateTime dt = (DateTime)oval;
                    if (dt == dt.Date)
                    {
                        val = dt.ToShortDateString();
                    }
                }
                // A blank value still registers its column in the schema but leaves the cell
                // unset, so the row may be missing that key.
                if (!string.IsNullOrWhiteSpace(val))
                {
                    row[mapped_key] = val;
                }
                if (!t.Schema.ContainsKey(mapped_key))
                {
                    t.Schema.Add(mapped_key, new ColumnSchema(mapped_key, oval.GetType()));
                }
            }
        });
    }
    /// <summary>
    /// Account fields are stored with the prefix, for example AccountName and AccountBic.
    /// </summary>
    void AddAcc(Tbl t, System.Collections.Generic.Dictionary<string, string> row, string Prefix, AccountOtherParty b)
    {
        m.RunSafe(() =>
        {

            if (b != null)
            {
                AddNe(t, row, "Name", b.Name, Prefix);
                AddNe(t, row, "CurrencyCode", b.CurrencyCode, Prefix);
                AddNe(t, row, "Number", b.Number, Prefix);
                AddNe(t, row, "Bic", b.Bic, Prefix);

            }
        });
    }

    private Dictionary<string, string> TranToRow(Tbl t, Statement item, Transaction trans)
    {
        Dictionary<string, string> ret = new Dictionary<string, string>();
        m.RunSafe(() =>
        {
            if (trans != null)
            {
                AddNe(t, ret, "StatementSequence", trans.StatementSequence);
                AddNe(t, ret, "TransactionSequence", trans.TransactionSequence);
                AddNe(t, ret, "Amount", trans.Amount);
                AddNe(t, ret, "TransactionDate", trans.TransactionDate);
                AddDebit(t, ret, "DD", trans.SepaDirectDebit);
                AddAcc(t, ret, "Account", trans.Account);
            }
        });
        return ret;
    }

    /// <summary>
    /// SEPA direct debit fields get the DD prefix, for example DDMandateReference.
    /// </summary>
    void AddDebit(Tbl t, Dictionary<string, string> row, string Prefix, CodaParser.Values.SepaDirectDebit b)
    {
        m.RunSafe(() =>
        {

            if (b != null)
            {
                AddNe(t, row, "CreditorIdentificationCode", b.CreditorIdentificationCode, Prefix);
                AddNe(t, row, "MandateReference", b.MandateReference, Prefix);
                AddNe(t, row, "PaidReason", b.PaidReason, Prefix);
                AddNe(t, row, "Scheme", b.Scheme, Prefix);
                AddNe(t, row, "SettlementDate", b.SettlementDate, Prefix);
                AddNe(t, row, "Type", b.Type, Prefix);
            }
        });
    }
}
