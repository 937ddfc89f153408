/*
 * Reads a BAI bank file with BankFileParsers and returns a Dset holding two tables: one row for
 * each detail record and one row for each summary header. The table names are the file name
 * without its extension plus "Details" or "Summary". GetData parses and translates the file once,
 * then fills each table in its own RunSafe block and each record in a nested one. The Translate
 * methods create a record for each item and pass every property through AddIfNotEmpty.
 * AddIfNotEmpty skips nulls, stores the value's text and gives the table a column schema the first
 * time a name appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class Bai2 : IParser
{
    Manager m;
    public Bai2(Manager m)
    {
        this.m = m;
    }
    /// <summary>
    /// Only the table-filling steps run inside RunSafe; parsing and translating are not wrapped.
    /// </summary>
    public Dset GetData(string fileName)
    {
        var tname = (System.IO.Path.GetFileNameWithoutExtension(fileName));
        // The Dset takes the full path, but the table names use tname: a file "in\may.bai" gives
        // the tables "mayDetails" and "maySummary".
        var ds = new Dset(fileName);
        var parser = new BankFileParsers.BaiParser();
        var baiFile = parser.Parse(fileName);
        var translated = BankFileParsers.BaiTranslator.Translate(baiFile);
        m.RunSafe(() =>
        {
            var details = BankFileParsers.BaiTranslator.GetDetailInformation(translated);
            var t = ds.AddNewTable($"{tname}Details");
            foreach (var i in details)
            {
                TranslateDetail(t, i);
            }
        });
        m.RunSafe(() =>
        {
            var summaries = BankFileParsers.BaiTranslator.GetSummaryInformation(translated);
            var t = ds.AddNewTable($"{tname}Summary");
            foreach (var i in summaries)
            {
                TranslateSummary(t, i);
            }
        });
        return ds;
    }

    /// <summary>
    /// One record per summary header. Column order in the schema follows the order in which
    /// AddIfNotEmpty first meets each name.
    /// </summary>
    private void TranslateSummary(Tbl t, BankFileParsers.SummaryHeader ss)
    {
        m.RunSafe(() =>
        {
            var nr = t.newRecord();
            AddIfNotEmpty(t, nr, "Date", ss.Date);
            AddIfNotEmpty(t, nr, "CreationDate", ss.CreationDate);
            AddIfNotEmpty(t, nr, "SenderIdentification", ss.SenderIdentification);
            AddIfNotEmpty(t, nr, "ReceiverIndetification", ss.ReceiverIndetification);
            AddIfNotEmpty(t, nr, "FileIdentificationNumber", ss.FileIdentificationNumber);
            AddIfNotEmpty(t, nr, "CurrencyCode", ss.CurrencyCode);
            AddIfNotEmpty(t, nr, "CustomerAccountNumber", ss.CustomerAccountNumber);
            AddIfNotEmpty(t, nr, "Amount", ss.Amount);
            AddIfNotEmpty(t, nr, "Count", ss.Count);
            AddIfNotEmpty(t, nr, "FundType", ss.FundType);
            AddIfNotEmpty(t, nr, "TypeCode", ss.TypeCode);
            AddIfNotEmpty(t, nr, "TypeDescription", ss.TypeDescription);
        });
    }

    private void TranslateDetail(Tbl t, BankFileParsers.DetailSummary ss)
    {
        m.RunSafe(() =>
        {
            var nr = t.newRecord();
            AddIfNotEmpty(t, nr, "Date", ss.Date);
            AddIfNotEmpty(t, nr, "CreationDate", ss.CreationDate);
            AddIfNotEmpty(t, nr, "FileIdentificationNumber", ss.FileIdentificationNumber);
            AddIfNotEmpty(t, nr, "Amount", ss.Amount);
            AddIfNotEmpty(t, nr, "CustomerAccountNumber", ss.CustomerAccountNumber);
            AddIfNotEmpty(t, nr, "SenderIdentification", ss.SenderIdentification);
            AddIfNotEmpty(t, nr, "BankReferenceNumber", ss.BankReferenceNumber);
            AddIfNotEmpty(t, nr, "CustomerReferenceNumber", ss.CustomerReferenceNumber);
            AddIfNotEmpty(t, nr, "Text", ss.Text);
            AddIfNotEmpty(t, nr, "TypeCode", ss.TypeCode);
            AddIfNotEmpty(t, nr, "TypeDescription", ss.TypeDescription);
            AddIfNotEmpty(t, nr, "FundType", ss.FundType);
            AddIfNotEmpty(t, nr, "Immediate", ss.Immediate);
            AddIfNotEmpty(t, nr, "OneDay", ss.OneDay);
            AddIfNotEmpty(t, nr, "TwoOrMoreDays", ss.TwoOrMoreDays);
        });
    }

    /// <summary>
    /// A null value leaves the key out of this record. The schema keeps the type of the first
    /// non-null value seen for a name, so if Amount first arrives as a decimal, the column stays
    /// typed decimal.
    /// </summary>
    public void AddIfNotEmpty(Tbl t, Dictionary<string, string> rec, string name, object val)
    {
        if (val == null)
            return;
        // Writing by index means a repeated name overwrites the earlier value instead of throwing.
        rec[name] = string.Format("{0}", val);
        if (!t.Schema.ContainsKey(name))
            t.Schema.Add(name, new ColumnSchema(name, val.GetType()));
    }
}
