/*
 * Reads and writes QIF files through QifApi. On reading, each non-empty transaction list in the
 * QifDom becomes a Tbl whose rows are the dictionaries from toDict, grouped into one Dset. On
 * writing, the rows of a table become bank transactions, formatted with the decimal style chosen
 * in the "SelectedDecimal" option. Save(Dset, WriterOptions) writes either one file or one file
 * per table into a folder. The Convert methods read the file given to the constructor, not the fn
 * argument.
 */
using System.Collections.Generic;
using System;
using System.IO;

using QifApi;
using QifApi.Transactions;

public class Qif : BasePropBuilder, IParser, IWriter
{
    /// <summary>
    /// These names match the row keys that Save reads into each transaction.
    /// </summary>
    static public readonly List<string> ExportFields = new List<string> {
        "Date",
        "Amount",
        "ClearedStatus",
        "Number",
        "Payee",
        "Memo",
        "Category"
    };

    /// <summary>
    /// Only the two-argument constructor sets this; the Convert methods read from it.
    /// </summary>
    String inputFile;
	public Qif (Manager m) : base(m) { }

    public Qif(string inputFile, Manager m) : base(m)
    {
        this.inputFile = inputFile;
    }

    public bool OkToSaveAllInOneFile(Dset data)
    {
        return true;
    }


    public Dset GetData(string sf)
    {
        QifDom qif = new QifDom(null);
        qif.Import(sf);

        return toDSet(qif, sf);
    }

    public Dset toDSet(QifDom qd, String fileName)
    {
        String qifName = Path.GetFileNameWithoutExtension(fileName);
        Dset ret = new Dset();

        // A list with no entries adds no table, so a file with no transactions yields a Dset with
        // zero tables. Table names are the file name without extension plus the list name, e.g.
        // "bank.qif" gives "bank BankTransactions".
        if (qd.BankTransactions.Count > 0)
            ret.Add(toTbl(qd.BankTransactions, qifName + " BankTransactions"));
        if (qd.CashTransactions.Count > 0)
            ret.Add(toTbl(qd.CashTransactions, qifName + " CashTransactions"));
        if (qd.CreditCardTransactions.Count > 0)
            ret.Add(toTbl(qd.CreditCardTransactions, qifName + " CreditCardTransactions"));
        if (qd.InvestmentTransactions.Count > 0)
            ret.Add(toTbl(qd.InvestmentTransactions, qifName + " InvestmentTransactions"));
        if (qd.AssetTransactions.Count > 0)
            ret.Add(toTbl(qd.AssetTransactions, qifName + " AssetTransactions"));
        if (qd.LiabilityTransactions.Count > 0)
            ret.Add(toTbl(qd.LiabilityTransactions, qifName + " LiabilityTransactions"));
        if (qd.AccountListTransactions.Count > 0)
            ret.Add(toTbl(qd.AccountListTransactions, qifName + " AccountListTransactions"));
        if (qd.CategoryListTransactions.Count > 0)
            ret.Add(toTbl(qd.CategoryListTransactions, qifName + " CategoryListTransactions"));
        if (qd.ClassListTransactions.Count > 0)
            ret.Add(toTbl(qd.ClassListTransactions, qifName + " ClassListTransactions"));
        if (qd.MemorizedTransactionListTransactions.Count > 0)
            ret.Add(toTbl(qd.MemorizedTransactionListTransactions, qifName + " MemorizedTransactionListTransactions"));
        
        return ret;
    }

    /// <summary>
    /// Each transaction becomes one row through its toDict.
    /// </summary>
    Tbl toTbl<T>(List<T> transactions, string name) where T : IDictorable
    {
        Tbl t = new Tbl(name);
        foreach (T transaction in transactions)
        {
             t.data.Add(transaction.toDict());
        }

        return t;
    }

    async internal System.Threading.Tasks.Task<string> ConvertFileIntoExcel(bool dry, string ouf,string fn)
    {
        ZipWriter z = new ZipWriter(m);

        string rop = "";

        var dset = GetData(inputFile);
        dset.sourceName = System.IO.Path.GetFileNameWithoutExtension(fn);
        return rop;
    }


    /// <summary>
    /// Reads inputFile, uses fn only for sourceName, and returns the report from saving every table
    /// as .csv into ouf.
    /// </summary>
    async internal System.Threading.Tasks.Task<string> ConvertFileIntoFolder(bool dry, string ouf, string fn, ITextBuilder b)
    {
        BaseFileOps bo = new BaseFileOps();
        string rop = "";
        var dset = GetData(inputFile);

        dset.sourceName = System.IO.Path.GetFileNameWithoutExtension(fn);
        rop+=bo.SaveDset(dset, dry, ouf, b, ".csv");
        return rop;
    }


    public bool SupportManyTablesInOneFile {
        get
        {
            return false;
        }
    }

    public void Save(List<Dictionary<string, string>> lines, string filename)
    {
        QifDom qifDom = new QifDom(null);

        //decimal format
        string dec = m.O<string>("SelectedDecimal");
        // Index 0 keeps the default configuration. Index 1 uses invariant formatting, with a
        // period as the decimal separator, and index 2 uses German formatting, with a comma. Any
        // other value leaves qifDom unchanged.
        if (dec != C.DecimalsTypes[0])
        {
            QifApi.Config.Configuration config = new QifApi.Config.Configuration();
            if (dec == C.DecimalsTypes[1])
            {
                config.WriteDecimalFormatMode = WriteDecimalFormatMode.Custom;
                config.CustomWriteDecimalFormat = System.Globalization.CultureInfo.InvariantCulture.NumberFormat;
                qifDom = new QifDom(config);
            }
            else if (dec == C.DecimalsTypes[2])
            {
                config.WriteDecimalFormatMode = WriteDecimalFormatMode.Custom;
                config.CustomWriteDecimalFormat = System.Globalization.CultureInfo.GetCultureInfo("de-DE").NumberFormat;
                qifDom = new QifDom(config);
            }
        }

        // Input.
        foreach (Dictionary<string, string> row in lines)
        {
            BasicTransaction transaction = new BasicTransaction();
            // Missing keys give "" for the text fields.
            transaction.Date = Prop("Date", row, "");
            transaction.Amount = PropDecimal("Amount", row);
            transaction.ClearedStatus = Prop("ClearedStatus", row, "");
            transaction.Number = Prop("Number", row, "");
            transaction.Payee = Prop("Payee", row, "");
            transaction.Memo = Prop("Memo", row, "");
            transaction.Category = Prop("Category", row, "");

            // Every row is written as a bank transaction, whatever table it came from.
            qifDom.BankTransactions.Add(transaction);
        }

        // With ASCII encoding, characters outside ASCII are replaced with '?'.
        qifDom.Export(filename, System.Text.Encoding.ASCII);
    }

    public string Save(Dset ds, WriterOptions wp)
    {
        // Fails when the input produced no tables, e.g. a QIF file whose lists were all empty.
        Assertions.IsTrue(ds.tables.Count > 0, "No data converted from input files.");

        string rop = string.Empty;
        // This branch writes the rows of ds.tables[0] to wp.filename and throws if that table has
        // no rows.
        if (wp.AllAsOneFile || ds.tables.Count == 1)
        {
            Assertions.IsTrue(ds.tables[0].data.Count > 0, "No data converted from input files.");

            Save(ds.tables[0].data, wp.filename);
            rop += "\r\nSaved into " + wp.filename;
        }
        else
        {
            Assertions.NonEmptyString(wp.foldername, "Please select output folder for result files.");

            Gen g = new Gen();
            // All files from one call share the same suffix. For example, with tag T, the table
            // "bank BankTransactions" is written as "bank BankTransactions_T.qif".
            string fn = "_" + g.tag + ".qif";

            rop += "\r\nFiles saved into " + wp.foldername;
            foreach (Tbl tbl in ds.tables)
            {
                // The folder and the file name are joined with a backslash.
                Save(tbl.data, wp.foldername + @"\" + tbl.name + fn);
                rop += "\r\nCreated " + tbl.name + fn;
            }
        }

        return rop;
    }
}
