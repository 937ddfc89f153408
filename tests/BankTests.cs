/*
 * Exercises the bank-statement readers end to end. Each test writes a file through TestSetup.File,
 * then Read sets the OverrideParser option on the manager, lets ParserFactory pick a parser and
 * returns the Dset that parser produces. BAI2 input is expected to split into a details and a
 * summary table, CODA input into one table per statement, and NACHA input into one table holding a
 * row per record. Fixed-width CODA and NACHA records are assembled with Rec, so each value sits at
 * the column the asserted fields depend on.
 */
using System.Linq;
using Xunit;

public class BankTests
{
    /// <summary>A fixed-width record: the values placed at their 1-based positions.</summary>
    static string Rec(int width, params (int pos, string val)[] fields)
    {
        // Starts from width spaces so unset columns stay blank; for example Rec(6, (2, "ab"))
        // gives " ab   ". Fields are copied in order, so a later field overwrites an earlier one
        // where they overlap, and a value running past width makes CopyTo throw.
        var c = new string(' ', width).ToCharArray();
        foreach (var (pos, val) in fields)
            val.CopyTo(0, c, pos - 1, val.Length);
        return new string(c);
    }

    static Dset Read(string f, string overrideParser)
    {
        var m = TestSetup.Init();
        // With "bai" and "ACH" the parser is named outright, while the CODA test passes an empty
        // string and relies on the .cod extension.
        m.Opzz["OverrideParser"] = overrideParser;
        // The same path goes to CreateParser, which chooses a parser by it, and to GetData, which
        // reads it.
        return new ParserFactory(m).CreateParser(f).GetData(f);
    }

    [Fact]
    public void Bai2GivesDetailsAndSummaryTables()
    {
        var f = TestSetup.File("stmt.bai", string.Join("\n",
            "01,122099999,123456789,240115,0200,7,80,,2/",
            "02,123456789,122099999,1,240114,,USD,2/",
            "03,0975312468,USD,010,500000,,/",
            "88,015,-450000,,,100,30000,2,S,10000,15000,5000/",
            "16,142,12550,Z,BR123,CR456,PAYROLL, JAN/",
            "88,2024",
            "16,475,2500,S,1000,1000,500,BR124,,/",
            "49,1000000,5/",
            "03,111,JPY,015,12345,,/",
            "49,12345,2/",
            "98,1012345,2,9/",
            "99,1012345,1,11/", ""));
        var ds = Read(f, "bai");
        // Table names are the file name without its extension plus Details and Summary, with the
        // details table first.
        Assert.Equal(new[] { "stmtDetails", "stmtSummary" }, ds.tables.Select(t => t.name));

        // Only 16 records become detail rows: the 49 account trailers and the 98 and 99 trailers
        // add none, and the JPY account has no 16 record, so two rows remain.
        var d = ds.tables[0].data;
        Assert.Equal(2, d.Count);
        Assert.Equal("142", d[0]["TypeCode"]);
        Assert.Equal("ACH Credit Received", d[0]["TypeDescription"]);
        // USD amounts carry two implied decimals, so 12550 reads as 125.50.
        Assert.Equal(125.5m, decimal.Parse(d[0]["Amount"]));
        Assert.Equal("BR123", d[0]["BankReferenceNumber"]);
        Assert.Equal("CR456", d[0]["CustomerReferenceNumber"]);
        // The text is the last field of the 16 record, so its comma stays inside it; the following
        // 88 record continues that text and is appended after a space.
        Assert.Equal("PAYROLL, JAN 2024", d[0]["Text"]);
        // Each detail row also takes the account number of its 03 record and the file
        // identification number, the sixth field of the 01 record.
        Assert.Equal("0975312468", d[0]["CustomerAccountNumber"]);
        Assert.Equal("7", d[0]["FileIdentificationNumber"]);
        Assert.Equal(typeof(decimal), ds.tables[0].Schema["Amount"].DataType);
        // Funds type Z carries no availability amounts, so the first row has no Immediate column
        // at all rather than an empty one.
        Assert.False(d[0].ContainsKey("Immediate"));
        Assert.Equal("S", d[1]["FundType"]);
        // With funds type S the three amounts after it, 1000, 1000 and 500, fill Immediate, OneDay
        // and TwoOrMoreDays and are scaled like the amount, giving 10, 10 and 5.
        Assert.Equal(new[] { 10m, 10m, 5m }, new[] { "Immediate", "OneDay", "TwoOrMoreDays" }.Select(k => decimal.Parse(d[1][k], System.Globalization.CultureInfo.InvariantCulture)));

        // One row per amount of an 03 record, continuation included; JPY has no minor unit.
        var s = ds.tables[1].data;
        // The 03 record gives 010 and its 88 continuation gives 015 and 100; the S of the 100
        // group and its three distribution amounts add no rows, so the first account yields three
        // summary rows.
        Assert.Equal(new[] { "010", "015", "100", "015" }, s.Select(r => r["TypeCode"]));
        // 500000 gives 5000, -450000 gives -4500 and 30000 gives 300, while the JPY 12345 stays
        // 12345.
        Assert.Equal(new[] { 5000m, -4500m, 300m, 12345m }, s.Select(r => decimal.Parse(r["Amount"])));
        Assert.Equal(new[] { "Opening Ledger", "Closing Ledger", "Total Credits", "Closing Ledger" }, s.Select(r => r["TypeDescription"]));
        // Count is the item count that follows the 100 amount in its group.
        Assert.Equal("2", s[2]["Count"]);
        Assert.Equal("111", s[3]["CustomerAccountNumber"]);
        Assert.Equal("JPY", s[3]["CurrencyCode"]);
        Assert.Equal("123456789", s[0]["ReceiverIndetification"]);
    }

    /// <summary>
    /// Records are joined with CRLF and the last one is terminated too, so the file ends with a
    /// line break.
    /// </summary>
    static string Coda(params string[] records) => string.Join("\r\n", records) + "\r\n";

    [Fact]
    public void CodaGivesOneTablePerStatement()
    {
        // Structured communication 127 (SEPA direct debit), split over records 21, 22 and 23.
        var dd = ("127" + "150124" + "1" + "2" + "0" + "BE12ZZZ0123456789".PadRight(35) + "MANDATE-42".PadRight(35)).PadRight(149);
        // The 149 characters of dd are cut 53, 53 and 43: the first part follows the
        // structured-communication flag 1 at column 62 of record 21, the second starts at column
        // 11 of record 22 and the third at column 83 of record 23.
        var f = TestSetup.File("bank.cod", Coda(
            Rec(128, (1, "00000150124725"), (15, "05"), (128, "2")),
            Rec(128, (1, "12001BE68539007547034"), (40, "EUR0000000001000000140124"), (126, "001")),
            Rec(128, (1, "2100010000REF1"), (32, "1000000000012345150124"), (54, "00501050"), (62, "1" + dd.Substring(0, 53)), (116, "150124"), (128, "0")),
            Rec(128, (1, "2200010000" + dd.Substring(53, 53)), (99, "GEBABEBB"), (126, "1")),
            Rec(128, (1, "2300010000BE43068999999501"), (45, "EURACME SA"), (83, dd.Substring(106, 43))),
            Rec(128, (1, "2100020000"), (32, "0000000000500000"), (62, "0HELLO"), (116, "160124")),
            Rec(128, (1, "3100020001")),
            Rec(128, (1, "8001"), (42, "0000000001487655160124")),
            Rec(128, (1, "9"), (17, "000005"), (128, "1")),
            Rec(128, (1, "00000170124"), (128, "2")),
            Rec(128, (1, "1"), (126, "002")),
            Rec(128, (1, "2100010000"), (32, "0000000000001000"), (116, "170124")),
            Rec(128, (1, "9"), (128, "2"))));
        // The 0 header after the first 9 trailer opens a second statement, which is why two tables
        // come back.
        var ds = Read(f, "");

        // A movement with no counterparty (the second one) does not cut the file short.
        Assert.Equal(new[] { "bank1", "bank2" }, ds.tables.Select(t => t.name));
        var a = ds.tables[0].data;
        Assert.Equal(2, a.Count);
        // The movement field at column 32 starts with a sign digit, 1 for debit, then fifteen
        // digits with three implied decimals, so 000000000012345 reads as -12.345.
        Assert.Equal(-12.345m, decimal.Parse(a[0]["Amount"]));
        // Both sequences lose their leading zeros: statement sequence 001 from column 126 of
        // record 1 and transaction sequence 0001 from record 21 each become 1.
        Assert.Equal("1", a[0]["StatementSequence"]);
        Assert.Equal("1", a[0]["TransactionSequence"]);
        // Name, account, currency and BIC come from records 22 and 23 of the same movement; record
        // 23 holds the account at column 11 and, from column 45, the currency followed by the
        // name.
        Assert.Equal("ACME SA", a[0]["AccountName"]);
        Assert.Equal("BE43068999999501", a[0]["AccountNumber"]);
        Assert.Equal("EUR", a[0]["AccountCurrencyCode"]);
        Assert.Equal("GEBABEBB", a[0]["AccountBic"]);
        // After type 127 and the six-digit settlement date, dd holds one digit each for type,
        // scheme and paid reason, then the 35-character creditor id and mandate reference, which
        // come back trimmed.
        Assert.Equal("MANDATE-42", a[0]["DDMandateReference"]);
        Assert.Equal("BE12ZZZ0123456789", a[0]["DDCreditorIdentificationCode"]);
        Assert.Equal(new[] { "1", "2", "0" }, new[] { "DDType", "DDScheme", "DDPaidReason" }.Select(k => a[0][k]));
        // The six digits are read as day, month and two-digit year and written in the current
        // culture's short date form.
        Assert.Equal(new System.DateTime(2024, 1, 15).ToShortDateString(), a[0]["DDSettlementDate"]);
        // TransactionDate comes from column 116 of the second movement's record 21.
        Assert.Equal(new System.DateTime(2024, 1, 16).ToShortDateString(), a[1]["TransactionDate"]);
        // Credit sign 0 and fifteen digits 000000000500000 at three decimals give 500.
        Assert.Equal(500m, decimal.Parse(a[1]["Amount"]));
        Assert.False(a[1].ContainsKey("AccountName") || a[1].ContainsKey("DDMandateReference"));
        var b = ds.tables[1].data.Single();
        // The second statement's only movement, 1000 in thousandths, reads as 1.
        Assert.Equal(1m, decimal.Parse(b["Amount"]));
        Assert.Equal("2", b["StatementSequence"]);
    }

    static string Nacha(params string[] records) => string.Join("\r\n", records) + "\r\n";

    /// <summary>
    /// A 94-character header: the destination routing number follows a leading space at columns 4
    /// to 13, the origin fills 14 to 23, then come creation date, time, modifier, record size 094,
    /// blocking factor 10 and format code 1; the two names sit at columns 41 and 64.
    /// </summary>
    static string FileHeader => Rec(94, (1, "101 09100001912345678902401151230A094101"), (41, "DEST BANK"), (64, "ORIGIN CO"));

    [Fact]
    public void AchGivesAllRecordsInOneTable()
    {
        // In the batch header the company name starts at column 5 and the SEC code PPD at 51
        // follows the ten-digit company id at 41; each 6 entry has its amount at 30 to 39, id at
        // 40, name at 55, addenda indicator at 79 and trace number at 80.
        var f = TestSetup.File("pay.ach", Nacha(
            FileHeader,
            Rec(94, (1, "5200ACME CORP"), (41, "1234567890PPDPAYROLL   240115240116"), (79, "1091000010000001")),
            Rec(94, (1, "622091000019"), (13, "12345678"), (30, "0000012500"), (40, "EMP001"), (55, "JOHN DOE"), (79, "1091000010000001")),
            Rec(94, (1, "705"), (4, "BONUS JANUARY"), (84, "00010000001")),
            Rec(94, (1, "627091000019"), (13, "87654321"), (30, "0000000250"), (40, "EMP002"), (55, "JANE ROE"), (79, "0091000010000002")),
            Rec(94, (1, "82000000030018200038000000000250000000012500"), (45, "1234567890"), (80, "091000010000001")),
            Rec(94, (1, "9000001000001000000030018200038000000000250000000012500"))));
        // The common blank line at the end of the file is skipped.
        System.IO.File.AppendAllText(f, "\r\n");
        var ds = Read(f, "ACH");

        var t = ds.tables.Single();
        Assert.Equal("pay", t.name);
        var r = t.data;
        // Every record keeps its own row in file order, addenda and control records included, with
        // RecordCode holding its first character.
        Assert.Equal(new[] { "1", "5", "6", "7", "6", "8", "9" }, r.Select(x => x["RecordCode"]));
        // Values are trimmed, so the destination field's leading space is gone.
        Assert.Equal("091000019", r[0]["ImmediateDestination"]);
        Assert.Equal("240115", r[0]["FileCreationDate"]);
        Assert.Equal("ORIGIN CO", r[0]["ImmediateOriginName"]);
        Assert.Equal("PPD", r[1]["StandardEntryClassCode"]);
        Assert.Equal("ACME CORP", r[1]["CompanyName"]);
        Assert.Equal("22", r[2]["TransactionCode"]);
        Assert.Equal("12345678", r[2]["DFIAccountNumber"]);
        // Amount is returned as the ten digits of the record, with no scaling and no zero
        // trimming.
        Assert.Equal("0000012500", r[2]["Amount"]);
        Assert.Equal("JOHN DOE", r[2]["IndividualName"]);
        Assert.Equal("EMP001", r[2]["IndividualIdentificationNumber"]);
        Assert.Equal("091000010000001", r[2]["TraceNumber"]);
        Assert.Equal("BONUS JANUARY", r[3]["PaymentRelatedInformation"]);
        // The addenda sequence 0001 at column 84 comes back as 1.
        Assert.Equal("1", r[3]["AddendaNumber"]);
        // The two entries carry EntryNumber 1 and 2, in their order within the batch.
        Assert.Equal(new[] { "1", "2" }, new[] { r[2], r[4] }.Select(x => x["EntryNumber"]));
        // Control totals stay twelve-digit strings.
        Assert.Equal("000000012500", r[5]["TotalCreditEntryDollarAmount"]);
        Assert.Equal("000001", r[6]["BatchCount"]);
        // File control counts: batch 000001 at columns 2 to 7, block 000001 at 8 to 13, entries
        // and addenda 00000003 at 14 to 21.
        Assert.Equal("00000003", r[6]["EntryAddendaCount"]);
    }

    [Fact]
    public void AchEntryLayoutFollowsTheBatchClassAndFillerIsSkipped()
    {
        // Service class 220 with SEC code CTX changes the entry layout: columns 55 to 58 hold the
        // addenda count 0002 and the receiving company name follows from 59, in place of an
        // individual name.
        var f = TestSetup.File("ctx.ach", Nacha(
            FileHeader,
            Rec(94, (1, "5220ACME CORP"), (41, "1234567890CTXINVOICES"), (79, "1091000010000001")),
            Rec(94, (1, "622091000019"), (13, "12345678"), (30, "0000099900"), (40, "INV-77"), (55, "0002SUPPLIER INC"), (79, "1091000010000001")),
            Rec(94, (1, "9000001")),
            new string('9', 94),
            new string('9', 94)));
        // The two all-nines lines pad the final block and produce no rows, while the 9000001 file
        // control line still gives one.
        var r = Read(f, "ACH").tables.Single().data;

        Assert.Equal(new[] { "1", "5", "6", "9" }, r.Select(x => x["RecordCode"]));
        Assert.Equal("INV-77", r[2]["IdentificationNumber"]);
        Assert.Equal("0002", r[2]["NumberOfAddendaRecords"]);
        Assert.Equal("SUPPLIER INC", r[2]["ReceivingCompanyName"]);
        Assert.False(r[2].ContainsKey("IndividualName"));
    }
}
