using Valdafen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Data.OleDb;

public class Ini2 : BasePropBuilder, IParser, IDSetBuilder
{
    Gen g;
    public const string File = "File";
    public const string Section = "Section";
    public const string Name = "SettingName";
    public const string Value = "SettingValue";

    public Ini2(Manager man) : base(man)
    {
        g = new Gen();
    }

    public Dset GetData(string f)
    {
        // get valid value name for internal use of this file
        string tableName = g.MakeValName(0,Path.GetFileNameWithoutExtension(f), "Ini" ); // file name converted onto valid name
        Dset rootD = new Dset(tableName);

        var parser = new IniParser.FileIniDataParser();
        // Lines starting with '#' are treated as comments and never become rows.
        parser.Parser.Configuration.CommentString = "#";
        // so it ignores invalid lines in the file
        parser.Parser.Configuration.SkipInvalidLines = true;
        parser.Parser.Configuration.ThrowExceptionsOnError = false;

        // read the lines into model
        var data = parser.ReadFile(f);

        // check that we got something
        Assertions.IsTrue(data.Sections.Count > 0, "Input file is not valid INI file");

        // One table holds the settings from every section, and each row records its own section
        // name.
        Tbl table = new Tbl(tableName);// actually table
        foreach (var sec in data.Sections)
        {
            // anonymous key values line amounter
            int keyAmount = 0;
            // for each line (or named group - section
            foreach (var keys in sec.Keys)
            {
                // Rows are kept only for non-null keys with a non-blank key name. Both sides of
                // the OR test the same value, so the test amounts to a single non-blank check.
                if (keys != null && (!string.IsNullOrWhiteSpace(keys.KeyName) || !string.IsNullOrWhiteSpace(keys.KeyName)))
                {
                    Dictionary<string, string> row = new Dictionary<string, string>();
                    var keyName = keys.KeyName;
                    // The null branch can never run once the filter above has passed, so the
                    // generated "Key" + n names are never produced here.
                    if(keyName == null)
                    {
                        keyName = "Key" + keyAmount;
                        keyAmount++;
                    }
                    // add facility row
                    row.Add(File, tableName);
                    row.Add(Section, sec.SectionName);
                    row.Add(Name, keyName);
                    // A null value is stored as an empty string so that every row carries all four
                    // columns.
                    row.Add(Value, keys.Value == null ? "" : keys.Value);
                    table.data.Add(row);
                }
            }
        }
        rootD.Add(table, false, false);

        return rootD;
    }


    public string Transform(Dset data, bool dry)
    {
        // Rows from every table are merged by section name. The same section name in two tables
        // ends up as a single section.
        Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>();
        StringBuilder sb = new StringBuilder();

        // fill sections with values
        foreach(Tbl table in data.tables)
        {
            foreach(Dictionary<string,string> row in table.data)
            {
                string sn = Prop(Section,row,"Default");
                string name = Prop(Name,row,"Default");
                string value = Prop(Value, row, "");
                // store current section settings into value
                Dictionary<string, string> currSection = new Dictionary<string, string>();
                if (sections.ContainsKey(sn))
                    currSection = sections[sn];
                else
                {
                    // create new section
                    sections[sn] = currSection;
                }
                // A duplicate name within a section is renamed through MakeValName rather than
                // overwriting the earlier value.
                if (currSection.ContainsKey(name))
                {
                    // setting with such name is already in this section,
                    // need to change its name not to over-write previous setting
                    name = g.MakeValName(0, name, "Field");
                }
                currSection[name] = value;
            }
        }

        // create text
        foreach (string sectName in sections.Keys)
        {
            // Section and key names are passed through MakeValName before output, with
            // "Section" and "Field" as fallbacks.
            var sn = g.MakeValName(0, sectName, Section);
            sb.AppendFormat("\r\n[{0}]", sn);
            foreach (string key in sections[sectName].Keys)
            {
                var k = g.MakeValName(0, key, "Field");
                sb.AppendFormat("\r\n{0}={1}", k, sections[sectName][key]);
            }
            sb.AppendLine();
        }

        return sb.ToString();

    }

    /// <summary>
    /// Writes one table as a section named after the table. Rows after the first get their row
    /// index added to each key name, so repeated columns stay distinct; for example, row 2's
    /// "Amount" is written as Amount2. Blank values are skipped.
    /// </summary>
    private void AppendTable(StringBuilder sb, Tbl table,int tab)
    {
        sb.AppendFormat("\r\n[{0}]", g.MakeValName(tab, table.name, Section));
        int lineAmount = 0;
        foreach (var row in table.data)
        {
            foreach (var keyValue in row)
            {
                if (!string.IsNullOrWhiteSpace(keyValue.Value))
                {
                    if (lineAmount > 0)
                    {
                        // add key with amount if it is not first key in table
                        sb.AppendFormat("\r\n{0}{2}={1}", g.MakeValName(lineAmount,keyValue.Key,"Key"), keyValue.Value, lineAmount);
                    }
                    else
                    {
                        sb.AppendFormat("\r\n{0}={1}", g.MakeValName(lineAmount,keyValue.Key, "Key"), keyValue.Value);
                    }
                }
            }
            // The counter goes up once per row, not once per key, so every key in a row shares the
            // same suffix.
            lineAmount++;
        }
    }
}
public class Ofx : BasePropBuilder, IParser, IWriter
{
    Manager m; Gen g;

    #region consts
    /// <summary>
    /// The SGML header lines and the two blank lines before &lt;OFX&gt; are emitted exactly as
    /// given.
    /// </summary>
    public const string header = "OFXHEADER:100\r\nDATA:OFXSGML\r\nVERSION:102\r\nSECURITY:NONE\r\nENCODING:USASCII\r\nCHARSET:1252\r\nCOMPRESSION:NONE\r\nOLDFILEUID:NONE\r\nNEWFILEUID:NONE\r\n\r\n<OFX>";
    /// <summary>
    /// Format slots: {0} server date, {1} ORG, {2} currency, {3} start date, {4} end date, {5} bank
    /// id, {6} branch id, {7} account id, {8} account type.
    /// </summary>
    public const string bankData = "\r\n   <SIGNONMSGSRSV1>\r\n      <SONRS>\r\n         <STATUS>\r\n            <CODE>0</CODE>\r\n            <SEVERITY>INFO</SEVERITY>\r\n         </STATUS>\r\n         <DTSERVER>{0}</DTSERVER>\r\n         <LANGUAGE>ENG</LANGUAGE>\r\n         <FI>\r\n            <ORG>{1}</ORG>\r\n            <FID>1</FID>\r\n         </FI>\r\n      </SONRS>\r\n   </SIGNONMSGSRSV1>\r\n   <BANKMSGSRSV1>\r\n      <STMTTRNRS>\r\n         <TRNUID>1</TRNUID>\r\n         <STATUS>\r\n            <CODE>0</CODE>\r\n            <SEVERITY>INFO</SEVERITY>\r\n         </STATUS>\r\n         <STMTRS>\r\n            <CURDEF>{2}</CURDEF>\r\n            <BANKACCTFROM>\r\n               <BANKID>{5}</BANKID>\r\n               <BRANCHID>{6}</BRANCHID>\r\n               <ACCTID>{7}</ACCTID>\r\n               <ACCTTYPE>{8}</ACCTTYPE>\r\n            </BANKACCTFROM>\r\n            <BANKTRANLIST>\r\n               <DTSTART>{3}</DTSTART>\r\n               <DTEND>{4}</DTEND>";

    /// <summary>
    /// {0} is the ledger balance and {1} is its as-of date.
    /// </summary>
    public const string footer = " </BANKTRANLIST>\r\n            <LEDGERBAL>\r\n               <BALAMT>{0}</BALAMT>\r\n               <DTASOF>{1}</DTASOF>\r\n            </LEDGERBAL>\r\n         </STMTRS>\r\n      </STMTTRNRS>\r\n   </BANKMSGSRSV1>\r\n</OFX>";
    /// <summary>
    /// Dates in the OFX output use the form yyyyMMddHHmmss, for example 20240131153000.
    /// </summary>
    public const string formaco = "yyyyMMddHHmmss";
    #endregion

    public bool SupportManyTablesInOneFile
    {
        get
        {
            return false;
        }
    }

    public bool OkToSaveAllInOneFile(Dset data)
    {
        return true;
    }

    public Ofx(Manager m) : base(m)
    {
        this.m = m;
        g = new Gen();
    }
    public Dset GetData(string f)
    {
        var doc = this.Parse(f);
        var rootD = new Dset(Path.GetFileNameWithoutExtension(f));
        // The table is named with the full path, while the Dset uses the bare file name.
        Tbl table = new Tbl(f, OfxData(doc));
        rootD.tables.Add(table);
        return rootD;
    }

    private List<Dictionary<string, string>> OfxData(OFXSharp.OFXDocument doc)
    {
        var lines = new List<Dictionary<string, string>>();
        // global file data
        var allFile = GetOfxDict(doc);
        foreach (var t in doc.Transactions)
        {
            // A transaction that fails to convert is reported and skipped; the remaining
            // transactions are still read.
            try
            {
                var line = TransToRow(t);

                // File-level fields are merged into every transaction row, so each row stands
                // alone.
                lines.Add(g.Add(line, allFile));
            }
            catch (Exception er)
            {
                m.HandleException(er);
            }
        }

        return lines;
    }

    /// <summary>
    /// Null accounts add nothing. The prefix keeps sender-account fields apart from the statement's
    /// own account fields.
    /// </summary>
    private void AddAccountData(Dictionary<string, string> ret, OFXSharp.Account a, string pref = "")
    {
        if (a == null)
            return;
        Add(ret, pref + "AccountID", a.AccountID);
        Add(ret, pref + "AccountKey", a.AccountKey);
        Add(ret, pref + "AccountType", a.AccountType);
        Add(ret, pref + "BankAccountType", a.BankAccountType);
        Add(ret, pref + "BankID", a.BankID);
        Add(ret, pref + "BranchID", a.BranchID);
    }

    private Dictionary<string, string> GetOfxDict(OFXSharp.OFXDocument doc)
    {
        var allFile = new Dictionary<string, string>();
        // If a document property throws, the fields collected up to that point are still returned.
        try
        {
            Add(allFile, "AccType", doc.AccType);
            AddAccountData(allFile, doc.Account, "");
            if (doc.Balance != null)
            {
                Add(allFile, "AvaliableBalance", doc.Balance.AvaliableBalance);
                Add(allFile, "AvaliableBalanceDate", doc.Balance.AvaliableBalanceDate);
                Add(allFile, "LedgerBalance", doc.Balance.LedgerBalance);
                Add(allFile, "LedgerBalanceDate", doc.Balance.LedgerBalanceDate);
            }
            Add(allFile, "Currency", doc.Currency);
            if (doc.SignOn != null)
            {
                Add(allFile, "SignOnDTServer", doc.SignOn.DTServer);
                Add(allFile, "SignOnIntuBid", doc.SignOn.IntuBid);
                Add(allFile, "SignOnLanguage", doc.SignOn.Language);
            }
            Add(allFile, "StatementStart", doc.StatementStart);
            Add(allFile, "StatementEnd", doc.StatementEnd);
        }
        catch (Exception e)
        {
            m.HandleException(e);
        }

        return allFile;
    }

    private Dictionary<string, string> TransToRow(OFXSharp.Transaction t)
    {
        Dictionary<string, string> ret = new Dictionary<string, string>();

        Add(ret, "TransactionID", t.TransactionID);
        Add(ret, "Amount", t.Amount);
        Add(ret, "CheckNum", t.CheckNum);
        Add(ret, "Currency", t.Currency);
        Add(ret, "Date", t.Date);
        Add(ret, "FundAvaliabilityDate", t.FundAvaliabilityDate);
        Add(ret, "IncorrectTransactionID", t.IncorrectTransactionID);
        Add(ret, "Memo", t.Memo);
        Add(ret, "Name", t.Name);
        Add(ret, "PayeeID", t.PayeeID);
        Add(ret, "ReferenceNumber", t.ReferenceNumber);
        Add(ret, "ServerTransactionID", t.ServerTransactionID);
        Add(ret, "Sic", t.Sic);
        Add(ret, "TransactionCorrectionAction", t.TransactionCorrectionAction);
        Add(ret, "TransactionInitializationDate", t.TransactionInitializationDate);
        AddAccountData(ret, t.TransactionSenderAccount, "SenderAccount");

        return ret;
    }

    /// <summary>
    /// Null values, DateTime.MinValue and blank strings are left out, so rows can have different
    /// columns. Dates use the current culture's short date pattern.
    /// </summary>
    private void Add(Dictionary<string, string> ret, string key, Object v)
    {
        if (v == null)
            return;
        var val = string.Format("{0}", v);
        if (v is DateTime)
        {
            if ((DateTime)v == DateTime.MinValue)
            {
                return;
            }
            val = string.Format("{0:d}", v);
        }

        if (!string.IsNullOrWhiteSpace(val))
        {
            // Add throws on a duplicate key. Every key name used in one dictionary here is
            // distinct.
            ret.Add(key, val);
        }
    }

    private OFXSharp.OFXDocument Parse(string f)
    {
        var doc = new OFXSharp.OFXDocument();
        try
        {
            var parser = new OFXSharp.OFXDocumentParser();
            using (FileStream fs = new FileStream(f, FileMode.Open, FileAccess.Read))
            {
                doc = parser.Import(fs);
            }
        }
        catch (Exception er)
        {
            m.HandleException(er);
            // After reporting the error, Throw stops the read, so an empty document is never
            // returned on failure.
            Assertions.Throw("Error in reading ofx file: File may be used by another app or incorrect format of the file");
        }
        return doc;
    }

    public string Save(Dset ds, WriterOptions wop)
    {
        StringBuilder sb = new StringBuilder();
        // In single-file mode only the first table is written, and any other tables are ignored.
        if (wop.AllAsOneFile || wop.FolderNameIsEmpty)
        {
            // if results should be saved in one file or given data tables saved into given file name
            WriteToFile(wop.filename, Transform(ds.tables[0].data));
            sb.AppendLine("saved into " + wop.filename);
        }
        else
        {
            Gen g = new Gen();
            foreach (var table in ds.tables)
            {
                // Each table gets its own file, and the Gen tag in the name keeps repeated runs
                // apart.
                string f = wop.foldername + @"\" + table.name + "-" + g.tag + wop.extenstion;
                WriteToFile(f, Transform(table.data));
                sb.AppendLine(f + " created.");
            }
        }

        return sb.ToString();
    }

    private string Transform(List<Dictionary<string, string>> data)
    {
        StringBuilder content = new StringBuilder(header);
        // The start and end dates both begin at now. start only moves earlier and end only moves
        // later.
        DateTime start = DateTime.Now;
        DateTime end = DateTime.Now;
        // The first posted date earlier than now also resets end, so the range then spans only the
        // posted dates. Later dates can still push end further out.
        bool hadChanges = true;
        StringBuilder bankStatements = new StringBuilder();

        foreach (var line in data)
        {
            // A DTPOSTED value that is missing or cannot be parsed counts (and is written) as the
            // current start, so it never widens the range.
            DateTime DTPOSTED = pd(Prop("DTPOSTED", line, ""), start);
            // min date
            if (DTPOSTED < start)
            {

                start = DTPOSTED;
                if (hadChanges)
                {
                    end = DTPOSTED;
                    hadChanges = false;
                }
            }
            // max date
            if (DTPOSTED > end) end = DTPOSTED;

            bankStatements.AppendLine(t4 + "<STMTTRN>");
            bankStatements.AppendLine(t4 + "    <TRNTYPE>" + Prop("TRNTYPE", line, "OTHER") + "</TRNTYPE>");
            bankStatements.AppendLine(t4 + "    <DTPOSTED>" + form(DTPOSTED) + "</DTPOSTED>");
            bankStatements.AppendLine(t4 + "    <TRNAMT>" + Prop("TRNAMT", line, "0") + "</TRNAMT>");
            bankStatements.AppendLine(t4 + "    <FITID>" + Prop("FITID", line, "") + "</FITID>");
            bankStatements.AppendLine(t4 + "    <CHECKNUM>" + Prop("CHECKNUM", line, "") + "</CHECKNUM>");
            bankStatements.AppendLine(t4 + "    <REFNUM>" + Prop("REFNUM", line, "") + "</REFNUM>");
            bankStatements.AppendLine(t4 + "    <MEMO>" + Prop("MEMO", line, "") + "</MEMO>");
            bankStatements.AppendLine(t4 + "</STMTTRN>");
        }

        // The server date and the end date use the same value.
        content.AppendLine(String.Format(bankData,
            form(end),
            O("ORG"),
            O("CURDEF"),
            form(start),
            form(end),
            O("BANKID"),
            O("BRANCHID"),
            O("ACCTID"),
            O("ACCTTYPE")
            ));
        content.AppendLine(bankStatements.ToString());
        // A DTASOF option that cannot be parsed falls back to end.
        content.AppendLine(String.Format(footer,
            O("BALAMT"),
            form(pd(O("DTASOF"), end))));

        return content.ToString();
    }

    /// <summary>
    /// Returns an empty string for DateTime.MinValue, so an unset date produces an empty element.
    /// </summary>
    public string form(DateTime d)
    {
        string s = "";
        if (d != DateTime.MinValue)
        {
            s = d.ToString(formaco);
        }
        return s;
    }
    /// <summary>
    /// Option keys take the form "Val4" + name, matching the values set in QifToOfxOps.
    /// </summary>
    public string O(string key)
    {
        return m.O<string>("Val4" + key);
    }

    public DateTime pd(string v, DateTime d) // parse date
    {
        DateTime outdate;
        if (DateTime.TryParse(v, null, System.Globalization.DateTimeStyles.AllowWhiteSpaces, out outdate))
        {
            d = outdate;
        }
        return d;
    }
    public static string t4 = "\t\t\t\t";


}// class Ofx

public class Paradox : IParser, IWriter
{
    Manager m;
    Gen g;
    OleDbOps db;

    public Paradox(Manager m)
    {
        this.m = m;
        g = new Gen();
        db = new OleDbOps(m);
    }

    public bool SupportManyTablesInOneFile
    {
        get
        {
            return false;
        }
    }
    public Dset GetData(string filepath)
    {
        string tableName = Path.GetFileNameWithoutExtension(filepath);
        Dset data = new Dset(tableName);

        List<Dictionary<string, string>> lines = new List<Dictionary<string, string>>();
        var oneTable = new Tbl(tableName, lines);
        data.Add(oneTable, false, false);

        try
        {
            // ParadoxReader opens the table from its folder plus the name without extension, so
            // the table file must stay beside its companion files.
            var ptab = new ParadoxReader.ParadoxTable(Directory.GetParent(filepath).ToString(), tableName);

            int i = 0;
            foreach (var rec in ptab.Enumerate())
            {
                i++;
                m.PlayEffect("Status", string.Format("Reading {0} records from {1}.", i, filepath));
                var row = new Dictionary<string, string>();
                try
                {
                    for (int fld = 0; fld < ptab.FieldCount; fld++)
                    {
                        try
                        {
                            // Null values become an empty string through the concatenation. A
                            // field that fails is reported and the rest of the row is still read.
                            row.Add(ptab.FieldNames[fld], rec.DataValues[fld] + ""); // convert any object into string
                        }
                        catch (Exception er)
                        {
                            m.HandleException(er);
                        }
                    }
                }
                catch (Exception er)
                {
                    m.HandleException(er);
                    continue;
                }
                lines.Add(row);
            }
            // set schema (types of columns what we got from paradox)

            try
            {
                for (int i2 = 0; i2 < ptab.FieldCount; i2++)
                {
                    var fname = ptab.FieldNames[i2];
                    ParadoxReader.ParadoxFile.FieldInfo ft = ptab.FieldTypes[i2];


                    // Text with no length is the default. BLOb, memo, BCD, bytes, OLE and graphic
                    // types keep this default.
                    oneTable.Schema[fname] = new ColumnSchema(fname, "".GetType(), 0); //default

                    switch (ft.fType)
                    {
                        case ParadoxReader.ParadoxFieldTypes.Alpha:
                            {

                                // Alpha columns keep their declared size, so the length survives
                                // on save.
                                oneTable.Schema[fname] = new ColumnSchema(fname, "".GetType(), (int)ft.fSize);
                                break;
                            }

                        case ParadoxReader.ParadoxFieldTypes.MemoBLOb:
                            {
                                break;
                            }
                        case ParadoxReader.ParadoxFieldTypes.BLOb:
                            {
                                break;
                            }
                        case ParadoxReader.ParadoxFieldTypes.FmtMemoBLOb:
                            {
                                break;
                            }
                        case ParadoxReader.ParadoxFieldTypes.OLE:
                            {
                                break;
                            }
                        case ParadoxReader.ParadoxFieldTypes.Graphic:
                            {
                                break;
                            }
                        case ParadoxReader.ParadoxFieldTypes.BCD:
                            {
                                break;
                            }
                        case ParadoxReader.ParadoxFieldTypes.Bytes:
                            {
                                break;
                            }

                        case ParadoxReader.ParadoxFieldTypes.Date:
                        case ParadoxReader.ParadoxFieldTypes.Time:
                        case ParadoxReader.ParadoxFieldTypes.Timestamp:
                            {
                                oneTable.Schema[fname] = new ColumnSchema(fname, new DateTime().GetType(), 0);
                                break;
                            }
                        case ParadoxReader.ParadoxFieldTypes.Number:
                            {

                                oneTable.Schema[fname] = new ColumnSchema(fname, 0.0.GetType(), 0);
                                break;
                            }
                        case ParadoxReader.ParadoxFieldTypes.Short:
                        case ParadoxReader.ParadoxFieldTypes.Long:
                        case ParadoxReader.ParadoxFieldTypes.AutoInc:
                            {
                                oneTable.Schema[fname] = new ColumnSchema(fname, 0.GetType(), 0);
                                break;
                            }
                        case ParadoxReader.ParadoxFieldTypes.Currency:
                            {
                                oneTable.Schema[fname] = new ColumnSchema(fname, 0m.GetType(), 0);
                                break;
                            }
                        case ParadoxReader.ParadoxFieldTypes.Logical:
                            {
                                oneTable.Schema[fname] = new ColumnSchema(fname, false.GetType(), 0);
                                break;
                            }

                    }
                }
            }
            catch (Exception er)
            {
                m.HandleException(er);
            }
        }
        catch (Exception er)
        {
            m.HandleException(er);
        }

        return data;
    }
    public bool OkToSaveAllInOneFile(Dset data)
    {
        return false;
    }

    // DB
    public string Save(Dset ds, WriterOptions wp)
    {
        StringBuilder sb = new StringBuilder();
        // The Jet 4.0 provider treats the folder as the database and each table as a file within
        // it.
        var conStr = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + wp.foldername + ";Extended Properties=Paradox 4.x;";
        using OleDbConnection command = new OleDbConnection(conStr);
        command.Open();

        // prepare data
        g.NormalizeColumnsAmountForEveryRow(ds, true);
        foreach (var table in ds.tables)
        {
            // format for paradox condition
            table.name = g.MakeValName(0, table.name, "tb");
            // Table names are cut to eight characters. Names that match in their first eight
            // characters collide.
            if (table.name.Length > 8)
                table.name = table.name.Substring(0, 8);
            db.SaveTable(table, command);
            sb.AppendLine(table.name + " Saved");
        }

        return sb.ToString();
    }
}

public class QifToOfxOps : IOptionSetter
{
    public void SetHash(Dictionary<string, string> ops)
    {
    }

    public void SetOps(Dictionary<string, object> ops)
    {
        // These map OFX fields to QIF column names. TRNTYPE is filled with a column name that
        // reads "OTHER".
        ops["SelectedColumn4TRNTYPE"] = "OTHER";
        ops["SelectedColumn4DTPOSTED"] = "Date";
        ops["SelectedColumn4TRNAMT"] = "Amount";
        ops["SelectedColumn4FITID"] = "PayeeID";
        // CHECKNUM and REFNUM both take the same source column.
        ops["SelectedColumn4CHECKNUM"] = "Number"; // check number
        ops["SelectedColumn4REFNUM"] = "Number";
        ops["SelectedColumn4MEMO"] = "Memo";
        // might try to fill these constants with real values if bank guide
        // told about its field names for this field something 
        ops["Val4ORG"] = "Bank"; // ORG of FI field (BankId)
        ops["Val4CURDEF"] = "USD"; // US dollar
        ops["Val4BALAMT"] = "0.0";
        // The as-of date is fixed at the moment the options are set, not when the file is saved.
        ops["Val4DTASOF"] = DateTime.Now.ToShortDateString();
    }

    public void SetViz(Dictionary<string, System.Windows.Visibility> viz)
    {
        viz["OfxOptionsTexts"] = System.Windows.Visibility.Visible;
    }
}
internal class RssWriter : BasePropBuilder, IWriter, IStrimWriter
{
    Gen g = new Gen();
    Manager man;
    TemplateEngine te;

    public RssWriter(Manager man) : base(man)
    {
        this.man = man;
        te = new TemplateEngine(man);
    }
    public bool SupportManyTablesInOneFile
    {
        get
        {
            return true;
        }
    }

    public bool OkToSaveAllInOneFile(Dset data)
    {
        return true;
    }

    /// <summary>
    /// RFC 822 style date pattern. Note that zzz gives an offset with a colon, for example +02:00.
    /// </summary>
    public static string rsdf = "ddd, dd MMM yyyy HH:mm:ss zzz"; // https://msdn.microsoft.com/en-us/library/8kb3ddd4%28v=vs.110%29.aspx
    // https://msdn.microsoft.com/en-us/library/czx8s2ax%28v=vs.110%29.aspx

    public string resExt()
    {
        return ".rss";
    }
    public string Transform(List<Dictionary<string, string>> lines)
    {
        // An empty line list is rejected before the output is rendered.
        Assertions.IsTrue(lines.Count > 0, "No data converted from input files.");
        return TransformLines(lines);
    }

    private string TransformLines(List<Dictionary<string, string>> lines)
    {
        Dictionary<string, string> p = new Dictionary<string, string>();

        // all same
        p["title"] = Opx("Rss4title");
        p["link"] = Opx("Rss4link");
        p["description"] = Opx("Rss4description");
        p["copyright"] = Opx("Rss4copyright");
        p["lastBuildDate"] = DateTime.Now.ToString(RssWriter.rsdf);
        // line build

        StringBuilder s = new StringBuilder();

        foreach (var line in lines)
        {
            string t = PropX("title", line, "");
            string d = PropX("description", line, "");
            // Items with both title and description blank are skipped.
            if (!string.IsNullOrWhiteSpace(t) || !string.IsNullOrWhiteSpace(d))
            {
                s.AppendFormat(RssWriter.record,
                t,
                d,
                PropX("link", line, ""),
                PropX("pubDate", line, DateTime.Now.ToString(RssWriter.rsdf)),
                PropX("category", line, ""));
            }
        }
        // Unless the profile r equals 5, an extra item with the purchase link is added after the
        // data items.
        if (man.Profile.r != 5)
        {
            // The arguments fill the record's slots in this order: title, description, link=date,
            // pubDate=URL, category=site.
            s.AppendFormat(RssWriter.record, Escape(Manager.Tiko25app), Escape(Manager.Tiko25app), DateTime.Now.ToString(RssWriter.rsdf), "http://www.cylafen.com/p/buy.html", "cylafen.com");
        }
        p["items"] = s.ToString();

        return te.RenderFile(p, "rss");
    }

    public string Opx(string n)
    {
        return Escape(man.O<string>(n));
    }

    public string Save(Dset ds, WriterOptions wp)
    {
        Assertions.IsTrue(ds.tables.Count > 0, "No data converted from input files.");
        string outputs = string.Empty;
        var lines = ds.tables.SelectMany(t => t.data).ToList();
        Assertions.IsTrue(lines.Count > 0, "No data converted from input files.");
        // The rows of every table become items of the one feed.
        WriteToFile(wp.filename, TransformLines(lines));
        outputs = "Saved into :" + wp.filename;
        Assertions.IsFalse(false, "No data converted from input files.");
        return outputs;
    }
    public const string record = @"<item><title>{0}</title><description>{1}</description><link>{2}</link><guid>{2}</guid><pubDate>{3}</pubDate><category>{4}</category></item>";

    public string Save(DStrim data, List<IStrimFilter> filters, WriterOptions wo)
    {
        Assertions.IsTrue(data.files.Count > 0, "No data converted from input files.");
        // Filters run in order, each on the output of the one before.
        foreach (IStrimFilter filter in filters)
        {
            data = filter.Process(data, false);
        }

        // required
        string requiredCol = man.O<string>("SelectedColumn");
        Assertions.IsNotNullOrWhiteSpace(requiredCol, "Please select column for Text data source");
        StringBuilder items = new StringBuilder();

        // preconstruct base lines
        Dictionary<string, string> p = new Dictionary<string, string>();

        p["title"] = Opx("Rss4title");
        p["link"] = Opx("Rss4link");
        p["description"] = Opx("Rss4description");
        p["copyright"] = Opx("Rss4copyright");
        p["lastBuildDate"] = DateTime.Now.ToString(RssWriter.rsdf);
        // line build ============= row building
        foreach (var file in data.files)
        {
            foreach (var table in file.tables)
            {
                foreach (StrimRecord row in table)
                {
                    // Rows that lack the selected column are skipped. Without a "created" key the
                    // item is dated now.
                    if (row.body.ContainsKey(requiredCol))
                    {
                        var title = Path.GetFileNameWithoutExtension(file.path);
                        var description = row.body[requiredCol];

                        if (!string.IsNullOrWhiteSpace(title) || !string.IsNullOrWhiteSpace(description))
                        {
                            // The item link is the channel link plus "#" and the file name.
                            items.AppendFormat(@record, Escape(title), Escape(description), p["link"] + "#" + Escape(title), Escape(g.SafeVal(row.body, "created", DateTime.Now.ToString(RssWriter.rsdf))), "");
                        }
                    }
                }
            }
        }
        if (man.Profile.r != 5)
        {
            items.AppendFormat(@record, Escape(Manager.Tiko25app), Escape(Manager.Tiko25app), DateTime.Now.ToString(RssWriter.rsdf), "http://www.cylafen.com/p/buy.html", "cylafen.com");
        }
        p["items"] = items.ToString();

        BaseFileOps fo = new BaseFileOps(man);
        string filename = wo.filename;
        // The extension is only appended, never replaced: "out.xml" becomes "out.xml.rss".
        if (!filename.EndsWith(".rss"))
        { filename += ".rss"; }
        fo.WriteToFile(filename, te.RenderFile(p, "rss"));

        return "Saved into :" + filename;
    }

    public bool OkToSaveAllInOneFile(DStrim data)
    {
        return true;
    }
}
public class CheckCols
{
    public CheckCols(string name, bool isSelected)
    {
        this.Name = name;
        this.IsSelected = isSelected;
    }
    public string Name { set; get; }
    public bool IsSelected { set; get; }
}
public class XmlReplace
{
    public System.Xml.XPath.XPathDocument ReplaceAttributes(System.Xml.XPath.XPathDocument doc, string attrName, int amount) {
        var nav = doc.CreateNavigator();
        nav.MoveToFirst();
        nav.Select("element");
        return doc;
    }
}
public class CsvParser : IParser
{
    Manager m;
    BaseFileOps bp;

    public CsvParser(Manager m) {
        this.m = m;
        bp = new BaseFileOps(m);
    }

    Dset IParser.GetData(string f) {
        var res = new Dset(Path.GetFileNameWithoutExtension(f));
        CsvSeparatorDetector csd = new CsvSeparatorDetector(m);
        // The separator is detected from the file before parsing, so one file cannot mix
        // separators.
        char separator = csd.Detect(f);
        // using normal parser for detected separator
        DelimitedParser fp = new DelimitedParser(new CsvOp(new char[] { separator }));
        var ldict = fp.linesFromFile(f);
        var version1 = new Tbl(f, ldict);
        res.Add(version1, false, false);
        // Wrapping quotes are removed after splitting, so a quoted separator has already split its
        // field.
        UnwrapQuotes uq = new UnwrapQuotes(true); // delete excessive external quotes in fields
        var rese = uq.Process(res, false);
        return rese;
    }
}
public class DbfParser : IParser
{
    Manager m;

    public DbfParser(Manager m) {
        this.m = m;
    }

    public Dset GetData(string f) {
        var d = new Dset(Path.GetFileNameWithoutExtension(f));
        var dbase = new Dbf(m);
        var gTable = dbase.ReadTable(f);
        d.Add(gTable, false, false);
        return d;
    }
}
public class ExcelParser : IParser
{
    Manager m;
    public ExcelParser(Manager m) { this.m = m; }
    public Dset GetData(string f) {
        // get name of file
        var name = Path.GetFileNameWithoutExtension(f);
        // create new parent root Dset
        var rootTable = new Dset(name);
        // parse excel file to get its document structure
        Telvaza.Excel.ZipExcelParser ze = new Telvaza.Excel.ZipExcelParser(m);
        Telvaza.Excel.ExcelFile excelFile = ze.ParseExcelData(f);

        Assertions.IsTrue(excelFile.sheets.Count > 0, "Can't find datasheets into this Excel file.");
        foreach (var sheet in excelFile.sheets)
        {
            //append all datasheets
            ExcelOps eo = new ExcelOps();
            Dictionary<string, string> cols; // indexed by sheet
            // The Opzz option must hold a bool, or the cast throws.
            var data = eo.CreateTable(sheet, out cols, (bool)m.Opzz["FirstRowIsHeader"], false);
            // Each table is named after the file and the sheet, so sheets with the same name in
            // different files stay distinct.
            Tbl sheetTable = new Tbl(name + " " + sheet.sheetName, data, true);
            rootTable.Add(sheetTable, false, false);
        }
        return rootTable;
    }
}
// get data from HTML
// convert online html tables into lines
class HtmlParser : IParser
{
    Manager m;
    public HtmlParser(Manager m) { this.m = m; }
    // filter only TABLE tags from html page
    public Dset GetData(string file) {
        String input = file; // abc.html
        // URLs are downloaded first, and the table name then refers to the downloaded copy.
        if (file.StartsWith("http://") || file.StartsWith("https://"))
        {
            BaseFileOps bf = new BaseFileOps(m);
            input = bf.downloadFile(file);
        }

        Dset data = new Dset(); // table from html page
        Gen g = new Gen();
        HtmlTableParser htp = new HtmlTableParser(m);
        var tbls = htp.ConvertHTMLTablesFromFile(input);
        foreach (var tb in tbls)
        {
            // Tables with no rows, or an empty first row, are dropped.
            if (tb.data.Count > 0 && tb.data[0].Count > 0)
                data.Add(new Tbl(input, tb.data), true, false);
        }
        // Every row is brought to the same column count, since rows in HTML tables can differ in
        // width.
        g.NormalizeColumnsAmountForEveryRow(data, false);

        return data;
    }
}
