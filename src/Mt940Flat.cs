/*
 * Parses MT940 statement text into one flat table of transactions. GetData strips the SWIFT block
 * envelope, walks the lines and collects each :tag: field together with its continuation lines.
 * The field closure files each finished field into the current statement or transaction, and
 * statementEnd copies the statement fields into every transaction row. Transaction, Balance, Date
 * and Amount turn raw values into ISO dates and signed invariant decimals. A statement is closed
 * at each :20: field, at a line holding only -, and at the end of the text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

/// <summary>
/// Reads SWIFT MT940 statements into one flat table: one row per :61: transaction (Tran* columns,
/// as Mt940ToOfxOps and Mt940ToQifOps map them), with its statement's fields (:20:, :25:, :28C:,
/// balances :60F:/:62F:/:64:) merged into the row. Dates come out as yyyy-MM-dd, amounts in the
/// invariant culture, signed (debits negative).
/// </summary>
public class Mt940Flat : IParser
{
    Manager m;
    BaseFileOps fop;

    public Mt940Flat(Manager m)
    {
        this.m = m;
        fop = new BaseFileOps(m);
    }

    /// <summary>
    /// Matches a field start such as :61:... or :28C:...; group 1 is the tag and group 2 the rest
    /// of the line.
    /// </summary>
    static readonly Regex fieldRx = new Regex(@"^:(\d\d[A-Z]?):(.*)$");
    /// <summary>
    /// Matches the {1:}, {2:}, {3:} and {5:} blocks (allowing one level of nested braces), the {4:
    /// opener and the -} closer; replacing these with newlines puts each field at a line start.
    /// </summary>
    static readonly Regex envelopeRx = new Regex(@"\{[1235]:(?:\{[^{}]*\}|[^{}])*\}|\{4:|-\}");
    static readonly Regex line61Rx = new Regex(@"^(\d{6})(\d{4})?(R?[CD])([A-Z])?(\d+(?:,\d*)?)([A-Z][A-Z0-9]{3})([^/]{0,16}?)(?://(.{0,16}))?$");

    public Dset GetData(string f)
    {
        string name = Path.GetFileNameWithoutExtension(f);
        var ret = new Dset(name);
        var t = ret.AddNewTable(name);

        var stmt = new Dictionary<string, string>();
        var trans = new List<Dictionary<string, string>>();
        Dictionary<string, string> tran = null;
        // tag and value hold the field being read. It is filed only when the next field, a - line
        // or the end of the statement arrives, so continuation lines can still be appended to it.
        string tag = null, value = null;

        Action field = () =>
        {
            if (tag == null)
                return;
            string v = value.Trim();
            // Any other field breaks the link to the last transaction, so a later :86: goes to
            // StatementInformation.
            if (tag != "61" && tag != "86")
                tran = null;
            switch (tag)
            {
                case "20": stmt["StatementReference"] = v; break;
                case "21": stmt["RelatedReference"] = v; break;
                case "25": stmt["AccountNumber"] = v; break;
                case "28C": case "28": stmt["StatementNumber"] = v; break;
                case "60F": case "60M": Balance(stmt, "OpeningBalance_", v); break;
                case "62F": case "62M": Balance(stmt, "ClosingBalance_", v); break;
                case "64": Balance(stmt, "AvailableBalance_", v); break;
                case "65": Balance(stmt, "ForwardAvailableBalance_", v); break;
                case "61":
                    // Cleared first, so if Transaction does not finish, a following :86: is not
                    // attached to the previous transaction. Transaction gets value untrimmed and
                    // splits off its details line at the first newline.
                    tran = null;
                    m.RunSafe(() =>
                    {
                        tran = Transaction(value);
                        trans.Add(tran);
                    });
                    break;
                case "86":
                    // after a :61: it describes that transaction, otherwise the statement
                    if (tran != null && tran["TranDescription"] == "")
                        tran["TranDescription"] = v;
                    else
                        stmt["StatementInformation"] = v;
                    break;
            }
            tag = null;
        };
        Action statementEnd = () =>
        {
            field();
            foreach (var tr in trans)
            {
                // Statement fields go in first and the transaction's Tran columns are laid over
                // them; a statement with no :61: yields no rows.
                var row = new Dictionary<string, string>(stmt);
                foreach (var kv in tr)
                    row[kv.Key] = kv.Value;
                t.data.Add(row);
            }
            stmt = new Dictionary<string, string>();
            trans = new List<Dictionary<string, string>>();
            tran = null;
        };

        string text = envelopeRx.Replace(fop.readFileBody(f), "\n");
        foreach (var raw in text.Split('\n'))
        {
            string line = raw.TrimEnd('\r');
            var fm = fieldRx.Match(line);
            if (fm.Success)
            {
                // A :20: opens a new statement, so the previous one is emitted before this field
                // is stored.
                if (fm.Groups[1].Value == "20")
                    statementEnd();
                field();
                tag = fm.Groups[1].Value;
                value = fm.Groups[2].Value;
            }
            else if (line.Trim() == "-")
                statementEnd();
            else if (tag != null && line.Trim().Length > 0)
                // a continuation line: :86: text goes on after a space, :61: gets its details line
                value += (tag == "61" ? "\n" : " ") + line.Trim();
        }
        // Emits the last statement when the text has no closing - line; after a - line it adds
        // nothing, because trans is already empty.
        statementEnd();
        return ret;
    }

    /// <summary>D/C mark, YYMMDD, currency, amount → four columns under the prefix.</summary>
    void Balance(Dictionary<string, string> stmt, string prefix, string v)
    {
        // Example: C230131EUR1234,56 gives DebitCredit C, Date 2023-01-31, Currency EUR and Amount
        // 1234.56.
        var bm = Regex.Match(v, @"^([CD])(\d{6})([A-Z]{3})(\d+(?:,\d*)?)$");
        Assertions.IsTrue(bm.Success, "Invalid MT940 balance: " + v);
        stmt[prefix + "DebitCredit"] = bm.Groups[1].Value;
        stmt[prefix + "Date"] = Date(bm.Groups[2].Value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        stmt[prefix + "Currency"] = bm.Groups[3].Value;
        stmt[prefix + "Amount"] = Amount(bm.Groups[4].Value).ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// :61: value date, [entry date], D/C mark (C, D, RC, RD), [funds code], amount, type code,
    /// customer reference [//bank reference], [newline supplementary details].
    /// </summary>
    Dictionary<string, string> Transaction(string v)
    {
        var parts = v.Split(new[] { '\n' }, 2);
        var tm = line61Rx.Match(parts[0].Trim());
        Assertions.IsTrue(tm.Success, "Invalid MT940 transaction line: " + parts[0]);
        DateTime valueDate = Date(tm.Groups[1].Value);
        string booking = "";
        if (tm.Groups[2].Success)
        {
            int month = int.Parse(tm.Groups[2].Value.Substring(0, 2)), day = int.Parse(tm.Groups[2].Value.Substring(2));
            // The entry date has no year, so it takes the value date's year, shifted across a year
            // end: value date 2023-12-30 with entry 0102 gives 2024-01-02, and value date
            // 2024-01-02 with entry 1231 gives 2023-12-31.
            int year = valueDate.Year + (month == 12 && valueDate.Month == 1 ? -1 : month == 1 && valueDate.Month == 12 ? 1 : 0);
            booking = new DateTime(year, month, day).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
        string mark = tm.Groups[3].Value;
        decimal amount = Amount(tm.Groups[5].Value);
        // D and RC make the amount negative, while C and RD keep it positive. Example: D25,00
        // gives TranAmount -25.00.
        if (mark == "D" || mark == "RC")
            amount = -amount;
        return new Dictionary<string, string>
        {
            { "TranValueDate", valueDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) },
            { "TranBookingDate", booking },
            { "TranDebitCredit", mark },
            { "TranFundsCode", tm.Groups[4].Value },
            { "TranAmount", amount.ToString(CultureInfo.InvariantCulture) },
            { "TranTransactionType", tm.Groups[6].Value },
            { "TranReference", tm.Groups[7].Value.Trim() },
            { "TranBankReference", tm.Groups[8].Value.Trim() },
            { "TranDetails", parts.Length > 1 ? parts[1].Replace("\n", " ").Trim() : "" },
            { "TranDescription", "" }
        };
    }

    static DateTime Date(string yymmdd)
    {
        // Two-digit years follow the invariant calendar's two-digit year rule, so 230131 reads as
        // 2023-01-31.
        return DateTime.ParseExact(yymmdd, "yyMMdd", CultureInfo.InvariantCulture);
    }

    static decimal Amount(string swift)
    {
        // SWIFT uses a comma as the decimal mark and allows a trailing one: 1234,5 gives 1234.5,
        // and 1234, gives 1234.
        return decimal.Parse(swift.Replace(',', '.').TrimEnd('.'), CultureInfo.InvariantCulture);
    }
}
