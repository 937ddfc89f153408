/*
 * Reads OFX, QFX, QIF and MT940 statements through ParserFactory and checks the fields each reader
 * puts in its rows. It then writes rows through Ofx, Qif and MtWriter and reads the output back.
 * Convert is the shared round trip: an option setter first fills the Manager's Opzz, the test's
 * own key/value pairs override it, the writer saves out plus the extension as one file, and the
 * single table read back is returned. MT940 input is read with OverrideParser set to "mt940", and
 * the override is cleared after each read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>OFX, QFX, QIF and MT940: the readers, the writers and the option setters that join them.</summary>
public class MoneyTests
{
    /// <summary>
    /// The SGML header block ends in a blank line, which separates the header from the &lt;OFX&gt;
    /// body.
    /// </summary>
    const string OfxHead = "OFXHEADER:100\r\nDATA:OFXSGML\r\nVERSION:102\r\nSECURITY:NONE\r\nENCODING:USASCII\r\nCHARSET:1252\r\nCOMPRESSION:NONE\r\nOLDFILEUID:NONE\r\nNEWFILEUID:NONE\r\n\r\n";

    // OFX 1.x SGML: leaf tags left open, a sender account on the second transaction
    const string Sgml = OfxHead + "<OFX>\r\n<SIGNONMSGSRSV1><SONRS><STATUS><CODE>0<SEVERITY>INFO</STATUS><DTSERVER>20240201120000.000[-5:EST]<LANGUAGE>ENG</SONRS></SIGNONMSGSRSV1>\r\n"
        + "<BANKMSGSRSV1><STMTTRNRS><TRNUID>1<STMTRS><CURDEF>USD\r\n<BANKACCTFROM><BANKID>121<ACCTID>12345<ACCTTYPE>CHECKING</BANKACCTFROM>\r\n"
        + "<BANKTRANLIST><DTSTART>20240101<DTEND>20240131\r\n"
        + "<STMTTRN><TRNTYPE>DEBIT<DTPOSTED>20240105<TRNAMT>-12.50<FITID>A1<NAME>Cafe & Bar<MEMO>Lunch</STMTTRN>\r\n"
        + "<STMTTRN><TRNTYPE>XFER<DTPOSTED>20240110120000<TRNAMT>100<FITID>A2<CHECKNUM>7<BANKACCTTO><BANKID>9<ACCTID>777<ACCTTYPE>SAVINGS</BANKACCTTO></STMTTRN>\r\n"
        + "</BANKTRANLIST><LEDGERBAL><BALAMT>87.50<DTASOF>20240131</LEDGERBAL></STMTRS></STMTTRNRS></BANKMSGSRSV1></OFX>\r\n";

    // OFX 2.x XML credit-card statement
    const string Xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<?OFX OFXHEADER=\"200\" VERSION=\"211\" SECURITY=\"NONE\" OLDFILEUID=\"NONE\" NEWFILEUID=\"NONE\"?>\n"
        + "<OFX><CREDITCARDMSGSRSV1><CCSTMTTRNRS><TRNUID>1</TRNUID><CCSTMTRS><CURDEF>EUR</CURDEF><CCACCTFROM><ACCTID>4111</ACCTID></CCACCTFROM>\n"
        + "<BANKTRANLIST><DTSTART>20240101</DTSTART><DTEND>20240131</DTEND>\n"
        + "<STMTTRN><TRNTYPE>DEBIT</TRNTYPE><DTPOSTED>20240103</DTPOSTED><TRNAMT>-5.25</TRNAMT><FITID>C1</FITID><NAME>Café</NAME></STMTTRN>\n"
        + "</BANKTRANLIST></CCSTMTRS></CCSTMTTRNRS></CREDITCARDMSGSRSV1></OFX>\n";

    // MT940: a debit with a two-line :86:, a credit reversal (RC, funds code D), statement-level :86:
    const string Mt940 = "{1:F01AAAABBCCXXXX0000000000}{2:O940AAAABBCCXXXXN}{4:\r\n:20:STMT1\r\n:25:NL01BANK0123\r\n:28C:5/1\r\n:60F:C240101EUR100,00\r\n"
        + ":61:2401050105D12,50NTRFREF1//B1\r\ncard payment\r\n:86:Lunch at the\r\ncafe\r\n"
        + ":61:240106RCD2,NCHGNONREF\r\n"
        + ":62F:C240131EUR85,50\r\n:64:C240131EUR85,50\r\n:86:End of statement\r\n-}";

    /// <summary>
    /// Formats the date with the current culture's short date pattern, so the OFX date expectations
    /// follow the machine's culture.
    /// </summary>
    static string D(int y, int mo, int d) { return new DateTime(y, mo, d).ToString("d"); }

    static Dset Read(Manager m, string f) { return new ParserFactory(m).CreateParser(f).GetData(f); }

    static Dset ReadMt940(Manager m, string f)
    {
        // The override is cleared after the read so later reads with the same Manager pick the
        // parser as usual. If Read throws, the override stays set.
        m.Opzz["OverrideParser"] = "mt940";
        var ds = Read(m, f);
        m.Opzz["OverrideParser"] = "";
        return ds;
    }

    /// <summary>The row has each key with its value: Has(row, key1, value1, key2, value2, ...).</summary>
    static void Has(Dictionary<string, string> row, params string[] keyValues)
    {
        for (int i = 0; i < keyValues.Length; i += 2)
            Assert.Equal(keyValues[i] + "=" + keyValues[i + 1], keyValues[i] + "=" + (row.ContainsKey(keyValues[i]) ? row[keyValues[i]] : "(none)"));
    }

    static Dset Rows(params Dictionary<string, string>[] rows)
    {
        var ds = new Dset("rows");
        ds.Add(new Tbl("rows", rows.ToList()));
        return ds;
    }

    /// <summary>
    /// Sets the writer's options (the setter's, then the given key/value pairs), saves ds into a new
    /// file f and reads it back through the reader for ext.
    /// </summary>
    static List<Dictionary<string, string>> Convert(Manager m, Dset ds, IOptionSetter ops, IWriter w, string ext, out string f, params string[] options)
    {
        // The setter's options are applied first, so any pair in options overrides a default with
        // the same key.
        ops.SetOps(m.Opzz);
        for (int i = 0; i < options.Length; i += 2)
            m.Opzz[options[i]] = options[i + 1];
        f = Path.Combine(TestSetup.Dir(), "out" + ext);
        // AllAsOneFile with a filename writes everything into that single file, and the read-back
        // is expected to yield exactly one table.
        w.Save(ds, new WriterOptions { filename = f, AllAsOneFile = true });
        return (ext == ".940" ? ReadMt940(m, f) : Read(m, f)).tables.Single().data;
    }

    [Fact]
    public void OfxReadsSgmlAndXmlStatementsWithFileFieldsInEveryRow()
    {
        var m = TestSetup.Init();
        // In the SGML input the leaf tags are never closed, and both transactions are still read.
        var rows = Read(m, TestSetup.File("jan.ofx", Sgml)).tables.Single().data;
        Assert.Equal(2, rows.Count);
        Has(rows[0], "TransactionID", "A1", "Amount", "-12.50", "Name", "Cafe & Bar", "Date", D(2024, 1, 5));
        Assert.False(rows[0].ContainsKey("CheckNum"));   // absent fields and MinValue dates are left out
        Assert.False(rows[0].ContainsKey("FundAvaliabilityDate"));
        foreach (var r in rows)
        {
            // Account, currency, balance, statement and sign-on fields from the file level appear
            // in every transaction row.
            Has(r, "AccountID", "12345", "BankAccountType", "CHECKING", "Currency", "USD", "LedgerBalance", "87.50",
                "StatementStart", D(2024, 1, 1), "SignOnLanguage", "ENG");
        }
        // The BANKACCTTO block of the second transaction becomes SenderAccount-prefixed keys.
        Has(rows[1], "CheckNum", "7", "SenderAccountAccountID", "777", "SenderAccountBankAccountType", "SAVINGS");

        var cc = Read(m, TestSetup.File("card.ofx", Xml)).tables.Single().data.Single();
        // A credit-card statement gets AccType CC. It has no LEDGERBAL, so no LedgerBalance key is
        // written.
        Has(cc, "AccType", "CC", "AccountID", "4111", "Name", "Café", "Amount", "-5.25");
        Assert.False(cc.ContainsKey("LedgerBalance"));
    }

    [Fact]
    public void OfxReadRejectsAFileWithoutStatement()
    {
        var m = TestSetup.Init();
        var f = TestSetup.File("bad.ofx", OfxHead + "<OFX><SIGNONMSGSRSV1></SIGNONMSGSRSV1></OFX>");
        // A file with no statement makes the read throw AssertionException with this message.
        var ex = Assert.Throws<AssertionException>(() => Read(m, f));
        Assert.Contains("Error in reading ofx file", ex.Message);
    }

    [Fact]
    public void OfxWriterWithOfxOpsReadsBackThroughOfx()
    {
        var m = TestSetup.Init();
        // SelectedColumn4<TAG> maps a source column to an OFX tag, and Val4<TAG> sets a fixed
        // value. The second row has no Note, so its Memo is not checked.
        var rows = Convert(m, Rows(
            new Dictionary<string, string> { { "When", "2024-01-05" }, { "Sum", "-3.20" }, { "Id", "X1" }, { "Note", "Tea" } },
            new Dictionary<string, string> { { "When", "2024-01-09" }, { "Sum", "10" }, { "Id", "X2" } }),
            new OfxOps(), new Ofx(m), ".ofx", out _, "SelectedColumn4DTPOSTED", "When", "SelectedColumn4TRNAMT", "Sum",
            "SelectedColumn4FITID", "Id", "SelectedColumn4MEMO", "Note", "Val4BALAMT", "42.10", "Val4DTASOF", "2024-02-29");
        Assert.Equal(new[] { "X1", "X2" }, rows.Select(r => r["TransactionID"]));
        Has(rows[0], "Date", D(2024, 1, 5), "Amount", "-3.20", "Memo", "Tea");
        Has(rows[1], "Date", D(2024, 1, 9));
        // The statement start and end are the earliest and latest posted dates (Jan 5 and Jan 9).
        // Currency, AccountID and account type are not among the given options, so they come from
        // OfxOps or the writer.
        Has(rows[0], "StatementStart", D(2024, 1, 5), "StatementEnd", D(2024, 1, 9), "LedgerBalance", "42.10",
            "LedgerBalanceDate", D(2024, 2, 29), "Currency", "USD", "AccountID", "99999-9", "BankAccountType", "CHECKING");
    }

    /// <summary>
    /// A one-line QFX body whose second transaction carries REFNUM and MEMO.
    /// </summary>
    const string Qfx2 = OfxHead + "<OFX><BANKMSGSRSV1><STMTTRNRS><STMTRS><CURDEF>USD<BANKACCTFROM><BANKID>1<ACCTID>555<ACCTTYPE>CHECKING</BANKACCTFROM><BANKTRANLIST>"
        + "<STMTTRN><TRNTYPE>DEBIT<DTPOSTED>20240105<TRNAMT>-1.50<FITID>Q1<NAME>Bus</STMTTRN>"
        + "<STMTTRN><TRNTYPE>CREDIT<DTPOSTED>20240106<TRNAMT>20<FITID>Q2<REFNUM>R2<MEMO>Gift</STMTTRN>"
        + "</BANKTRANLIST><LEDGERBAL><BALAMT>18.50<DTASOF>20240131</LEDGERBAL></STMTRS></STMTTRNRS></BANKMSGSRSV1></OFX>";

    [Fact]
    public void QfxReadsTransactionsAndFallsBackToTheGenericPathForOneRow()
    {
        var m = TestSetup.Init();
        var rows = Read(m, TestSetup.File("q.qfx", Qfx2)).tables.Single().data;
        Assert.Equal(2, rows.Count);
        Has(rows[0], "Type", "DEBIT", "Amount", "-1.50", "TransId", "Q1", "Name", "Bus");
        // PostedOn uses DateTime.ToString(), with the time part, while LBalDt uses the short date.
        Has(rows[1], "RefNum", "R2", "Memo", "Gift", "AccNum", "555", "LBalAm", "18.50",
            "LBalDt", new DateTime(2024, 1, 31).ToShortDateString(), "PostedOn", new DateTime(2024, 1, 6).ToString());

        // Cuts out the CREDIT transaction up to </BANKTRANLIST> and leaves a single DEBIT
        // transaction.
        var one = Qfx2.Remove(Qfx2.IndexOf("<STMTTRN><TRNTYPE>CREDIT"), Qfx2.IndexOf("</BANKTRANLIST>") - Qfx2.IndexOf("<STMTTRN><TRNTYPE>CREDIT"));
        var ds = Read(m, TestSetup.File("one.qfx", one));
        var all = ds.tables.SelectMany(t => t.data).SelectMany(r => r).ToList();
        // With one transaction the dedicated QFX columns such as TransId are absent, but the
        // values still come through under other keys.
        Assert.DoesNotContain(all, kv => kv.Key == "TransId");   // not the dedicated parser's columns
        Assert.Contains(all, kv => kv.Value == "Bus");
        Assert.Contains(all, kv => kv.Value == "555");
    }

    /// <summary>
    /// An account list, a bank list of two transactions (the second split into Home and Garden),
    /// and a category list with an E line.
    /// </summary>
    const string Qif = "!Option:AutoSwitch\r\n!Account\r\nNChecking\r\nTBank\r\n^\r\n!Clear:AutoSwitch\r\n!Type:Bank\r\n"
        + "D1/31'24\r\nT-1,234.56\r\nCX\r\nN101\r\nPGrocer\r\nMFood\r\nLGroceries\r\n^\r\n"
        + "D 2/ 1/2024\r\nU50.00\r\nT50.00\r\nPShop\r\nSHome\r\nEPaint\r\n$30.00\r\nSGarden\r\n$20.00\r\n^\r\n"
        + "!Type:Cat\r\nNGroceries\r\nDFood\r\nE\r\n^\r\n";

    [Fact]
    public void QifReadsOneTablePerListWithItsFields()
    {
        var m = TestSetup.Init();
        var ds = Read(m, TestSetup.File("jan.qif", Qif));
        // The bank table comes first, although the account list comes first in the file. Each name
        // is the file name plus the list type.
        Assert.Equal(new[] { "jan BankTransactions", "jan AccountListTransactions", "jan CategoryListTransactions" }, ds.tables.Select(t => t.name));
        var bank = ds.tables[0].data;
        Assert.Equal(2, bank.Count);
        // "1/31'24" becomes 2024-01-31 and "-1,234.56" becomes -1234.56, with the thousands
        // separator removed.
        Has(bank[0], "Date", "2024-01-31", "Amount", "-1234.56", "ClearedStatus", "X", "Number", "101", "Payee", "Grocer",
            "Category", "Groceries");
        // The first split uses the plain names and the second gets a 2 suffix. The Garden split
        // has no E line, so SplitMemo2 is absent.
        Has(bank[1], "Date", "2024-02-01", "Amount", "50.00", "SplitCategory", "Home", "SplitMemo", "Paint", "SplitAmount", "30.00", "SplitCategory2", "Garden", "SplitAmount2", "20.00");
        Assert.False(bank[1].ContainsKey("SplitMemo2"));
        Assert.Equal("Checking", ds.tables[1].data.Single()["Name"]);
        Assert.Equal("True", ds.tables[2].data.Single()["ExpenseCategory"]);
    }

    [Fact]
    public void QifWriterWithOfxToQifMapReadsBackInTheChosenDecimals()
    {
        var m = TestSetup.Init();
        // Adds a REFNUM of 55 to the first transaction, which the OFX to QIF map writes as the QIF
        // Number.
        var ofx = Read(m, TestSetup.File("jan.ofx", Sgml.Replace("<FITID>A1", "<FITID>A1<REFNUM>55")));
        string f;
        var back = Convert(m, ofx, new Z.Y.UserOptions.OfxToQifMap(m), new Qif(m), ".qif", out f, "SelectedDecimal", C.DecimalsTypes[2]);
        // With the decimal type at index 2, the file holds a comma decimal, yet reading it back
        // gives "-12.50".
        Assert.Contains("T-12,50\r\n", File.ReadAllText(f));
        Assert.Equal(2, back.Count);
        Has(back[0], "Date", "2024-01-05", "Amount", "-12.50", "Number", "55", "Memo", "Lunch");
        Assert.Equal("100", back[1]["Amount"]);

        // Saving a Dset with no tables throws.
        Assert.Throws<AssertionException>(() => new Qif(m).Save(new Dset(), new WriterOptions { filename = f }));
    }

    [Fact]
    public void QifConvertFileIntoFolderWritesATextFilePerList()
    {
        var m = TestSetup.Init();
        var f = TestSetup.File("jan.qif", Qif);
        var dir = TestSetup.Dir();
        // One CSV is written per QIF list, each named after its table, as the three files and jan
        // BankTransactions.csv show.
        var res = new Qif(f, m).ConvertFileIntoFolder(false, dir, "other.qif", new DelimitedBuilder()).Result;
        Assert.Equal(3, Directory.GetFiles(dir, "*.csv").Length);
        Assert.Contains("Saved into", res);
        Assert.Contains("Grocer", File.ReadAllText(Path.Combine(dir, "jan BankTransactions.csv")));
    }

    [Fact]
    public void Mt940FlatGivesTranRowsWithTheirStatementFields()
    {
        var m = TestSetup.Init();
        // Two statements joined back to back. The second lacks the RC line, so 2 + 1 = 3 rows.
        var rows = ReadMt940(m, TestSetup.File("jan.940", Mt940 + Mt940.Replace("STMT1", "STMT2").Replace(":61:240106RCD2,NCHGNONREF\r\n", ""))).tables.Single().data;
        Assert.Equal(3, rows.Count);
        // Value date 240105 and booking date 0105 give the same day. D12,50 becomes -12.50, the
        // line after :61: becomes TranDetails, and the two-line :86: is joined with a space. The
        // :86: after :64: is kept as StatementInformation.
        Has(rows[0], "TranValueDate", "2024-01-05", "TranBookingDate", "2024-01-05", "TranDebitCredit", "D",
            "TranAmount", "-12.50", "TranTransactionType", "NTRF", "TranReference", "REF1", "TranBankReference", "B1",
            "TranDetails", "card payment", "TranDescription", "Lunch at the cafe", "StatementReference", "STMT1",
            "AccountNumber", "NL01BANK0123", "OpeningBalance_Amount", "100.00", "ClosingBalance_Date", "2024-01-31",
            "StatementInformation", "End of statement");
        // RC (reversal of a credit) is a debit; funds code D; no :86: of its own
        Has(rows[1], "TranDebitCredit", "RC", "TranFundsCode", "D", "TranAmount", "-2", "TranDescription", "");
        Assert.Equal("STMT2", rows[2]["StatementReference"]);
    }

    [Fact]
    public void MtWriterWithMt940OpsReadsBackThroughMt940Flat()
    {
        var m = TestSetup.Init();
        // The text is 74 characters, more than one 65-character line of an MT940 :86: field, and
        // it still reads back whole.
        string text = "Transfer of the yearly membership fee of the garden club for 2024 and 2025";
        var rows = Convert(m, Rows(
            new Dictionary<string, string> { { "Date", "2024-01-05" }, { "DC", "debit" }, { "Amt", "12.5" }, { "Text", "Coffee" }, { "Ref", "R1" } },
            new Dictionary<string, string> { { "Date", "2024-01-07" }, { "DC", "C" }, { "Amt", "30" }, { "Text", text } }),
            new Mt940Ops(), new MtWriter(m), ".940", out _, "SelectedColumn4TransactionLine_ValueDate", "Date",
            "SelectedColumn4TransactionLine_DebitCredit", "DC", "SelectedColumn4TransactionLine_Amount", "Amt",
            "SelectedColumn4TransactionDetail_TransactionTitle", "Text", "SelectedColumn4TransactionDetail_SequenceNumber", "Ref",
            "Val4OpeningBalance_Amount", "100");
        Assert.Equal(2, rows.Count);
        // "debit" is written as D, and 12.5 reads back as -12.50. The account number, currency and
        // closing mark C are not among the given options, so they come from Mt940Ops or the
        // writer.
        Has(rows[0], "TranValueDate", "2024-01-05", "TranDebitCredit", "D", "TranAmount", "-12.50", "TranReference", "R1", "TranDescription", "Coffee",
            "AccountNumber", "US99999", "OpeningBalance_Currency", "USD", "OpeningBalance_Amount", "100.00", "ClosingBalance_DebitCredit", "C");
        // A row with no Ref column gets the NONREF reference.
        Has(rows[1], "TranValueDate", "2024-01-07", "TranDebitCredit", "C", "TranAmount", "30.00", "TranReference", "NONREF", "TranDescription", text);
    }

    [Fact]
    public void Mt940ToOfxOpsFeedsTheOfxWriter()
    {
        var m = TestSetup.Init();
        var ds = ReadMt940(m, TestSetup.File("jan.940", Mt940));
        var rows = Convert(m, ds, new Mt940ToOfxOps(), new Ofx(m), ".ofx", out _);
        // The MT940 reference fills both TransactionID and CheckNum, and the joined :86: text
        // becomes Memo.
        Has(rows[0], "TransactionID", "REF1", "Date", D(2024, 1, 5), "Amount", "-12.50", "Memo", "Lunch at the cafe", "CheckNum", "REF1",
            "Currency", "USD");
        Has(rows[1], "TransactionID", "NONREF", "Date", D(2024, 1, 6), "Amount", "-2");
    }

    [Fact]
    public void Mt940ToQifOpsFeedsTheQifWriter()
    {
        var m = TestSetup.Init();
        var ds = ReadMt940(m, TestSetup.File("jan.940", Mt940));
        var rows = Convert(m, ds, new Mt940ToQifOps(), new Qif(m), ".qif", out _);
        // Category receives the debit/credit mark, so the reversal row gets RC.
        Has(rows[0], "Date", "2024-01-05", "Amount", "-12.50", "Number", "REF1", "Memo", "Lunch at the cafe", "Category", "D");
        Assert.Equal("RC", rows[1]["Category"]);
    }

    [Fact]
    public void QifToOfxOpsFeedsTheOfxWriter()
    {
        var m = TestSetup.Init();
        var ds = Read(m, TestSetup.File("jan.qif", Qif));
        // Of the three QIF tables, only the bank transactions appear in the single OFX table read
        // back.
        var rows = Convert(m, ds, new QifToOfxOps(), new Ofx(m), ".ofx", out _);
        Has(rows[0], "Date", D(2024, 1, 31), "Amount", "-1234.56", "CheckNum", "101", "Memo", "Food", "Currency", "USD");
        Has(rows[1], "Date", D(2024, 2, 1), "Amount", "50.00");
    }
}
