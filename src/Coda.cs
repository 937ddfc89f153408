/*
 * Parses a CODA statement file with CodaParser and turns each statement into its own table, with
 * one row per transaction. GetData runs the parse inside RunSafe, numbers the statements from 1
 * and adds each table that StatementToTable builds to the Dset. It also prints each transaction's
 * account name and amount to the console. TranToRow flattens a transaction into a string
 * dictionary through AddIfNotEmpty. AddDebit and AddAccount add the SEPA direct debit fields and
 * the counterparty account fields to the same row, under the prefixes "DD" and "Account". Each
 * field write also registers a typed schema column the first time its key appears.
 */
using CodaParser;
using CodaParser.Statements;
using System;
using System.Collections.Generic;

public class Coda : IParser
{

    Manager m;
    public Coda(Manager man)
    {
        this.m = man;
    }
    public Dset GetData(string f)
    {
        var name = System.IO.Path.GetFileNameWithoutExtension(f);
        var ret = new Dset(name);
        m.RunSafe(() =>
        {
            CodaParser.Parser parser = new CodaParser.Parser();
            var statements = parser.ParseFile(f);
            // number is incremented before it is used, so the first statement gets 1 and a file
            // "stmt" yields the tables "stmt1", "stmt2" and so on.
            int number = 0;
            foreach (var item in statements)
            {
                number += 1;
                ret.Add(StatementToTable(ret, item, name, number), false, false);
                foreach (var transaction in item.Transactions)
                {
                    Console.WriteLine(transaction.Account?.Name + ": " + transaction.Amount.ToString());
                }
            }
        });

        return ret;
    }

    Tbl StatementToTable(Dset d, Statement item, string name, int id)
    {
        // GetData always passes 1 or more, so the suffix is always added there; an id of 0 or less
        // would keep the bare name.
        if (id > 0)
        {
            name = name + id;
        }
        var t = new Tbl(name);
        foreach (var transaction in item.Transactions)
        {
            // For a null transaction TranToRow returns an empty dictionary, and that empty row is
            // still added.
            t.data.Add(TranToRow(t, item, transaction));
        }
        return t;
    }

    /// <summary>
    /// Adds a value under prefix plus key. A date with no time part is written in short date form.
    /// </summary>
    void AddIfNotEmpty(Tbl t, System.Collections.Generic.Dictionary<string, string> row, string theKey, object oval, string prefix = "")
    {
        m.RunSafe(() =>
        {
            if (oval != null)
            {
                var mapped_key = prefix + theKey;
                var val = string.Format("{0}", oval);
                // A DateTime at exactly midnight counts as date-only and is written as a short
                // date; any time of day keeps the full default format.
                if (oval is DateTime)
                {
                    DateTime dt = (DateTime)oval;
                    if (dt == dt.Date)
                    {
                        val = dt.ToShortDateString();
                    }
                }
                // Whitespace-only text is not stored, yet the schema entry below is still added,
                // so the column exists while this row has no value.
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
    /// Keys are prefix plus field name, so the account name lands under "AccountName".
    /// </summary>
    void AddAccount(Tbl t, System.Collections.Generic.Dictionary<string, string> row, string prefix, AccountOtherParty account)
    {
        m.RunSafe(() =>
        {

            if (account != null)
            {
                AddIfNotEmpty(t, row, "Name", account.Name, prefix);
                AddIfNotEmpty(t, row, "CurrencyCode", account.CurrencyCode, prefix);
                AddIfNotEmpty(t, row, "Number", account.Number, prefix);
                AddIfNotEmpty(t, row, "Bic", account.Bic, prefix);

            }
        });
    }

    private Dictionary<string, string> TranToRow(Tbl t, Statement item, Transaction trans)
    {
        // ret is created before the RunSafe block, so the method returns it with whatever fields
        // the block added.
        Dictionary<string, string> ret = new Dictionary<string, string>();
        m.RunSafe(() =>
        {
            if (trans != null)
            {
                AddIfNotEmpty(t, ret, "StatementSequence", trans.StatementSequence);
                AddIfNotEmpty(t, ret, "TransactionSequence", trans.TransactionSequence);
                AddIfNotEmpty(t, ret, "Amount", trans.Amount);
                AddIfNotEmpty(t, ret, "TransactionDate", trans.TransactionDate);
                // The call order sets the order in which keys first appear: transaction fields,
                // then "DD..." debit fields such as "DDMandateReference", then "Account..."
                // fields.
                AddDebit(t, ret, "DD", trans.SepaDirectDebit);
                AddAccount(t, ret, "Account", trans.Account);
            }
        });
        return ret;
    }

    void AddDebit(Tbl t, Dictionary<string, string> row, string prefix, CodaParser.Values.SepaDirectDebit debit)
    {
        m.RunSafe(() =>
        {

            if (debit != null)
            {
                AddIfNotEmpty(t, row, "CreditorIdentificationCode", debit.CreditorIdentificationCode, prefix);
                AddIfNotEmpty(t, row, "MandateReference", debit.MandateReference, prefix);
                AddIfNotEmpty(t, row, "PaidReason", debit.PaidReason, prefix);
                AddIfNotEmpty(t, row, "Scheme", debit.Scheme, prefix);
                AddIfNotEmpty(t, row, "SettlementDate", debit.SettlementDate, prefix);
                AddIfNotEmpty(t, row, "Type", debit.Type, prefix);
            }
        });
    }
}
