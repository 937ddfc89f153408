// Declarations of the types that are still being written. Each block is headed by the issue that
// writes it; that issue moves its types to their real home and deletes them here. Nothing is added
// here after [Build]; the file goes when it is empty.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

// ==== [Start] issue 3 ====
namespace ZenreNex.Wikna
{
    public class AddUrlForm : System.Windows.Window { }
}
namespace FolderBrowser
{
    public class FolderBrowserDialog
    {
        public System.Windows.Window Owner { set { throw new NotImplementedException(); } }
        public System.Windows.WindowStartupLocation WindowStartupLocation { set { throw new NotImplementedException(); } }
        public bool? ShowDialog() { throw new NotImplementedException(); }
        public string SelectedFolder { get { throw new NotImplementedException(); } }
    }
}
namespace ZenreNex.Properties
{
    public class Resources
    {
        public static System.Resources.ResourceManager ResourceManager { get { throw new NotImplementedException(); } }
    }
}

// ==== [Paradox] issue 4 ====
namespace ParadoxReader
{
    public enum ParadoxFieldTypes : byte { Alpha = 1, Date = 2, Short = 3, Long = 4, Currency = 5, Number = 6, Logical = 9, MemoBLOb = 0x0C, BLOb = 0x0D, FmtMemoBLOb = 0x0E, OLE = 0x0F, Graphic = 0x10, Time = 0x14, Timestamp = 0x15, AutoInc = 0x16, BCD = 0x17, Bytes = 0x18 }
    public class ParadoxFile
    {
        public class FieldInfo { public ParadoxFieldTypes fType; public byte fSize; }
        public int FieldCount { get { throw new NotImplementedException(); } }
        public string[] FieldNames { get { throw new NotImplementedException(); } }
        public FieldInfo[] FieldTypes { get { throw new NotImplementedException(); } }
    }
    public class ParadoxRecord { public object[] DataValues { get { throw new NotImplementedException(); } } }
    public class ParadoxTable : ParadoxFile
    {
        public ParadoxTable(string dbFolder, string tableName) { throw new NotImplementedException(); }
        public IEnumerable<ParadoxRecord> Enumerate() { throw new NotImplementedException(); }
    }
}

// ==== [Money] issue 6 ====
namespace OFXSharp
{
    public enum AccountType { NA }
    public enum BankAccountType { NA }
    public enum TransactionCorrectionAction { NA }
    public class Account
    {
        public string AccountID { get; set; }
        public string AccountKey { get; set; }
        public AccountType AccountType { get; set; }
        public BankAccountType BankAccountType { get; set; }
        public string BankID { get; set; }
        public string BranchID { get; set; }
    }
    public class Balance
    {
        public decimal LedgerBalance { get; set; }
        public DateTime LedgerBalanceDate { get; set; }
        public decimal AvaliableBalance { get; set; }
        public DateTime AvaliableBalanceDate { get; set; }
    }
    public class SignOn
    {
        public DateTime DTServer { get; set; }
        public string IntuBid { get; set; }
        public string Language { get; set; }
    }
    public class Transaction
    {
        public string TransactionID { get; set; }
        public string CheckNum { get; set; }
        public string Currency { get; set; }
        public string IncorrectTransactionID { get; set; }
        public string Memo { get; set; }
        public string Name { get; set; }
        public string PayeeID { get; set; }
        public string ReferenceNumber { get; set; }
        public string ServerTransactionID { get; set; }
        public string Sic { get; set; }
        public decimal Amount { get; set; }
        public DateTime Date { get; set; }
        public DateTime FundAvaliabilityDate { get; set; }
        public DateTime TransactionInitializationDate { get; set; }
        public TransactionCorrectionAction TransactionCorrectionAction { get; set; }
        public Account TransactionSenderAccount { get; set; }
    }
    public class OFXDocument
    {
        public DateTime StatementStart { get; set; }
        public DateTime StatementEnd { get; set; }
        public AccountType AccType { get; set; }
        public string Currency { get; set; }
        public Account Account { get; set; }
        public Balance Balance { get; set; }
        public SignOn SignOn { get; set; }
        public IEnumerable<Transaction> Transactions { get; set; }
    }
    public class OFXDocumentParser
    {
        public OFXDocument Import(FileStream stream) { throw new NotImplementedException(); }
    }
}
namespace Sgml
{
    public class SgmlReader : System.Xml.XmlReader
    {
        public TextReader InputStream { get; set; }
        public string DocType { get; set; }
        public override int AttributeCount { get { throw new NotImplementedException(); } }
        public override string BaseURI { get { throw new NotImplementedException(); } }
        public override int Depth { get { throw new NotImplementedException(); } }
        public override bool EOF { get { throw new NotImplementedException(); } }
        public override bool IsEmptyElement { get { throw new NotImplementedException(); } }
        public override string LocalName { get { throw new NotImplementedException(); } }
        public override string NamespaceURI { get { throw new NotImplementedException(); } }
        public override System.Xml.XmlNameTable NameTable { get { throw new NotImplementedException(); } }
        public override System.Xml.XmlNodeType NodeType { get { throw new NotImplementedException(); } }
        public override string Prefix { get { throw new NotImplementedException(); } }
        public override System.Xml.ReadState ReadState { get { throw new NotImplementedException(); } }
        public override string Value { get { throw new NotImplementedException(); } }
        public override string GetAttribute(int i) { throw new NotImplementedException(); }
        public override string GetAttribute(string name) { throw new NotImplementedException(); }
        public override string GetAttribute(string name, string namespaceURI) { throw new NotImplementedException(); }
        public override string LookupNamespace(string prefix) { throw new NotImplementedException(); }
        public override bool MoveToAttribute(string name) { throw new NotImplementedException(); }
        public override bool MoveToAttribute(string name, string ns) { throw new NotImplementedException(); }
        public override bool MoveToElement() { throw new NotImplementedException(); }
        public override bool MoveToFirstAttribute() { throw new NotImplementedException(); }
        public override bool MoveToNextAttribute() { throw new NotImplementedException(); }
        public override bool Read() { throw new NotImplementedException(); }
        public override bool ReadAttributeValue() { throw new NotImplementedException(); }
        public override void ResolveEntity() { throw new NotImplementedException(); }
    }
}
namespace QFXparser
{
    public class Balance { public decimal Amount { get; set; } public DateTime AsOf { get; set; } }
    public class StatementTransaction
    {
        public string Type { get; set; }
        public DateTime PostedOn { get; set; }
        public decimal Amount { get; set; }
        public string TransactionId { get; set; }
        public string RefNumber { get; set; }
        public string Name { get; set; }
        public string Memo { get; set; }
    }
    public class Statement
    {
        public string AccountNum { get; set; }
        public IEnumerable<StatementTransaction> Transactions { get; set; }
        public Balance LedgerBalance { get; set; }
    }
    public class FileParser
    {
        public FileParser(string path, Manager m) { throw new NotImplementedException(); }
        public Statement BuildStatement() { throw new NotImplementedException(); }
    }
}
public interface IDictorable { Dictionary<string, string> toDict(); }
namespace QifApi.Config
{
    public class Configuration
    {
        public WriteDecimalFormatMode WriteDecimalFormatMode { get; set; }
        public System.Globalization.NumberFormatInfo CustomWriteDecimalFormat { get; set; }
    }
}
namespace QifApi
{
    public enum WriteDecimalFormatMode { Default, Custom }
    public class QifDom
    {
        public QifDom(QifApi.Config.Configuration config) { throw new NotImplementedException(); }
        public void Import(string path) { throw new NotImplementedException(); }
        public void Export(string path, Encoding encoding) { throw new NotImplementedException(); }
        public List<QifApi.Transactions.BasicTransaction> BankTransactions { get; set; }
        public List<QifApi.Transactions.BasicTransaction> CashTransactions { get; set; }
        public List<QifApi.Transactions.BasicTransaction> CreditCardTransactions { get; set; }
        public List<QifApi.Transactions.BasicTransaction> InvestmentTransactions { get; set; }
        public List<QifApi.Transactions.BasicTransaction> AssetTransactions { get; set; }
        public List<QifApi.Transactions.BasicTransaction> LiabilityTransactions { get; set; }
        public List<QifApi.Transactions.BasicTransaction> AccountListTransactions { get; set; }
        public List<QifApi.Transactions.BasicTransaction> CategoryListTransactions { get; set; }
        public List<QifApi.Transactions.BasicTransaction> ClassListTransactions { get; set; }
        public List<QifApi.Transactions.BasicTransaction> MemorizedTransactionListTransactions { get; set; }
    }
}
namespace QifApi.Transactions
{
    public class BasicTransaction : IDictorable
    {
        public string Date { get; set; }
        public decimal Amount { get; set; }
        public string ClearedStatus { get; set; }
        public string Number { get; set; }
        public string Payee { get; set; }
        public string Memo { get; set; }
        public string Category { get; set; }
        public Dictionary<string, string> toDict() { throw new NotImplementedException(); }
    }
}
public class Mt940Flat : IParser
{
    public Mt940Flat(Manager m) { throw new NotImplementedException(); }
    public Dset GetData(string f) { throw new NotImplementedException(); }
}
namespace SwiftMT.Domain.Entities.MT940Message
{
    public class MT940_Header
    {
        public string AccountNumber { get; set; }
        public string AccountOwnerName { get; set; }
        public string OpeningBalance_DebitCredit { get; set; }
        public string OpeningBalance_Currency { get; set; }
        public DateTime OpeningBalance_Date { get; set; }
        public decimal OpeningBalance_Amount { get; set; }
    }
    public class MT940_TransactionBlock
    {
        public DateTime TransactionLine_ValueDate { get; set; }
        public DateTime TransactionLine_BookingDate { get; set; }
        public string TransactionLine_DebitCredit { get; set; }
        public string TransactionCodeDescription { get; set; }
        public string TransactionDetail_TransactionCode { get; set; }
        public string TransactionDetail_TransactionType { get; set; }
        public string TransactionDetail_SequenceNumber { get; set; }
        public string TransactionDetail_TransactionTitle { get; set; }
        public string TransactionLine_CurrencyChar { get; set; }
        public decimal TransactionLine_Amount { get; set; }
    }
    public class MT940_Footer
    {
        public string ClosingBalance_DebitCredit { get; set; }
        public string ClosingBalance_Currency { get; set; }
        public string AvailableBalance_DebitCredit { get; set; }
        public string AvailableBalance_Currency { get; set; }
        public DateTime ClosingBalance_Date { get; set; }
        public DateTime AvailableBalance_Date { get; set; }
        public decimal ClosingBalance_Amount { get; set; }
        public decimal AvailableBalance_Amount { get; set; }
    }
    public class MT940_Message
    {
        public MT940_Header MT940_Header { get; set; }
        public List<MT940_TransactionBlock> MT940_TransactionBlocks { get; set; }
        public MT940_Footer MT940_Footer { get; set; }
        public override string ToString() { throw new NotImplementedException(); }
    }
}
namespace SwiftMT.Domain.Entities.SwiftFile
{
    public class SwiftFile_HeaderBlock { public override string ToString() { throw new NotImplementedException(); } }
    public class SwiftFile_TextBlock { public override string ToString() { throw new NotImplementedException(); } }
}

// ==== [Bank] issue 7 ====
namespace BankFileParsers
{
    public class BaiFile { }
    public class TranslatedBaiFile { }
    public class BaiParser { public BaiFile Parse(string fileName) { throw new NotImplementedException(); } }
    public class SummaryHeader
    {
        public DateTime Date { get; set; }
        public DateTime CreationDate { get; set; }
        public decimal Amount { get; set; }
        public string SenderIdentification { get; set; }
        public string ReceiverIndetification { get; set; }
        public string FileIdentificationNumber { get; set; }
        public string CurrencyCode { get; set; }
        public string CustomerAccountNumber { get; set; }
        public string Count { get; set; }
        public string FundType { get; set; }
        public string TypeCode { get; set; }
        public string TypeDescription { get; set; }
    }
    public class DetailSummary
    {
        public DateTime Date { get; set; }
        public DateTime CreationDate { get; set; }
        public decimal Amount { get; set; }
        public string FileIdentificationNumber { get; set; }
        public string CustomerAccountNumber { get; set; }
        public string SenderIdentification { get; set; }
        public string BankReferenceNumber { get; set; }
        public string CustomerReferenceNumber { get; set; }
        public string Text { get; set; }
        public string TypeCode { get; set; }
        public string TypeDescription { get; set; }
        public string FundType { get; set; }
        public string Immediate { get; set; }
        public string OneDay { get; set; }
        public string TwoOrMoreDays { get; set; }
    }
    public static class BaiTranslator
    {
        public static TranslatedBaiFile Translate(BaiFile file) { throw new NotImplementedException(); }
        public static IEnumerable<SummaryHeader> GetSummaryInformation(TranslatedBaiFile file) { throw new NotImplementedException(); }
        public static IEnumerable<DetailSummary> GetDetailInformation(TranslatedBaiFile file) { throw new NotImplementedException(); }
    }
}
namespace CodaParser
{
    public class Parser { public IEnumerable<CodaParser.Statements.Statement> ParseFile(string path) { throw new NotImplementedException(); } }
}
namespace CodaParser.Statements
{
    public class AccountOtherParty
    {
        public string Name { get; set; }
        public string CurrencyCode { get; set; }
        public string Number { get; set; }
        public string Bic { get; set; }
    }
    public class Transaction
    {
        public int StatementSequence { get; set; }
        public int TransactionSequence { get; set; }
        public decimal Amount { get; set; }
        public DateTime TransactionDate { get; set; }
        public CodaParser.Values.SepaDirectDebit SepaDirectDebit { get; set; }
        public AccountOtherParty Account { get; set; }
    }
    public class Statement { public IEnumerable<Transaction> Transactions { get; set; } }
}
namespace CodaParser.Values
{
    public class SepaDirectDebit
    {
        public string CreditorIdentificationCode { get; set; }
        public string MandateReference { get; set; }
        public int PaidReason { get; set; }
        public int Scheme { get; set; }
        public int Type { get; set; }
        public DateTime SettlementDate { get; set; }
    }
}
namespace ACH_Decomp
{
    public class Conversion
    {
        public Tbl tbl;
        public int g;
        public int PECount;
        public int ADCount;
        public Conversion(Manager m) { throw new NotImplementedException(); }
        public void FHRConv(string line) { throw new NotImplementedException(); }
        public void BHRConv(string line) { throw new NotImplementedException(); }
        public void SECCheck(string line) { throw new NotImplementedException(); }
        public void ARConv(string line) { throw new NotImplementedException(); }
        public void BCRConv(string line) { throw new NotImplementedException(); }
        public void FCRConv(string line) { throw new NotImplementedException(); }
        public void WIRE_FileHeader(string line) { throw new NotImplementedException(); }
        public void WIRE_GroupHeader(string line) { throw new NotImplementedException(); }
        public void WIRE_AcctID(string line) { throw new NotImplementedException(); }
        public void WIRE_TransDetail(string line) { throw new NotImplementedException(); }
        public void WIRE_Continuation(string line) { throw new NotImplementedException(); }
        public void WIRE_AccountTrailer(string line) { throw new NotImplementedException(); }
        public void WIRE_GroupTrailer(string line) { throw new NotImplementedException(); }
        public void WIRE_FileTrailer(string line) { throw new NotImplementedException(); }
    }
}

// ==== [EDI] issue 8 ====
namespace OopFactory.X12.Parsing
{
    public class X12ParserWarningEventArgs : EventArgs { public string Message { get { throw new NotImplementedException(); } } }
    public class X12Parser
    {
        public delegate void X12ParserWarningEventHandler(object sender, X12ParserWarningEventArgs args);
        public event X12ParserWarningEventHandler ParserWarning;
        public X12Parser(bool throwExceptionOnSyntaxErrors) { throw new NotImplementedException(); }
        public List<OopFactory.X12.Parsing.Model.Interchange> ParseMultiple(Stream stream, Encoding encoding) { throw new NotImplementedException(); }
        public List<OopFactory.X12.Parsing.Model.Interchange> ParseMultiple(string x12) { throw new NotImplementedException(); }
    }
    public class X12FlatTransaction
    {
        public string IsaSegment { get { throw new NotImplementedException(); } }
        public string GsSegment { get { throw new NotImplementedException(); } }
        public List<string> Transactions { get { throw new NotImplementedException(); } }
        public int GetSize() { throw new NotImplementedException(); }
    }
    public class X12StreamReader
    {
        public X12StreamReader(Stream stream, Encoding encoding) { throw new NotImplementedException(); }
        public X12FlatTransaction ReadNextTransaction() { throw new NotImplementedException(); }
    }
}
namespace OopFactory.X12.Parsing.Model
{
    public class Interchange
    {
        public string SegmentId { get { throw new NotImplementedException(); } }
        public void Serialize(Stream stream) { throw new NotImplementedException(); }
    }
}
public static class X12Extensions
{
    public static void FillRow(this OopFactory.X12.Parsing.Model.Interchange i, string name, object value, Tbl t) { throw new NotImplementedException(); }
}
namespace csmatio.types
{
    public class MLArray { }
}
namespace csmatio.io
{
    public class MatFileReader
    {
        public MatFileReader(string fileName) { throw new NotImplementedException(); }
        public IEnumerable<csmatio.types.MLArray> Data { get { throw new NotImplementedException(); } }
    }
}
public static class MLArrayExtensions
{
    public static Tbl toTbl(this csmatio.types.MLArray a) { throw new NotImplementedException(); }
}
public class Tdms : IParser
{
    public Tdms(Manager m) { throw new NotImplementedException(); }
    public Dset GetData(string f) { throw new NotImplementedException(); }
}

// ==== [Cards] issue 10 ====
namespace AnkiSharp
{
    public class Anki
    {
        public Anki(string deckName) { throw new NotImplementedException(); }
        public void AddItem(string front, string back) { throw new NotImplementedException(); }
        public void CreateApkgFile(string folder) { throw new NotImplementedException(); }
    }
}
namespace BilSimser.GeoJson { }
namespace BilSimser.GeoJson.GeoJson
{
    public class GeoJsonRootObject { public string ConvertFrom(System.Xml.XmlDocument doc) { throw new NotImplementedException(); } }
}
namespace Dicom.Imaging
{
    public class DicomImagingException : Exception { }
    public class DicomImage
    {
        public DicomImage(string fileName) { throw new NotImplementedException(); }
        public DicomImage RenderImage() { throw new NotImplementedException(); }
    }
    public static class DicomImageExtensions
    {
        public static System.Drawing.Bitmap AsClonedBitmap(this DicomImage image) { throw new NotImplementedException(); }
    }
}
public class VcfParser : IParser
{
    public VcfParser(Manager m) { throw new NotImplementedException(); }
    public Dset GetData(string f) { throw new NotImplementedException(); }
}
public class Vcf
{
    public string HomePage, FirstName, LastName, Organization, JobTitle, StreetAddress, Zip, City, CountryName, Phone, Mobile, Email;
    public override string ToString() { throw new NotImplementedException(); }
}
namespace iCalendar
{
    public enum iCalendarVersion { V2 }
    public class CalendarParser
    {
        public CalendarParser(string icsText) { throw new NotImplementedException(); }
        public Calendar Parse() { throw new NotImplementedException(); }
    }
}

// ==== [Convert] issue 11 ====
namespace Microsoft.Xml.XMLGen
{
    public class XmlSampleGenerator
    {
        public XmlSampleGenerator(System.Xml.Schema.XmlSchemaSet schemas, System.Xml.XmlQualifiedName rootElement) { throw new NotImplementedException(); }
        public int MaxThreshold { set { throw new NotImplementedException(); } }
        public int ListLength { set { throw new NotImplementedException(); } }
        public void WriteXml(System.Xml.XmlWriter writer) { throw new NotImplementedException(); }
    }
}
namespace JsonFx.Xml
{
    public class XmlWriter { public string Write(object data) { throw new NotImplementedException(); } }
}
public class XmlFile
{
    public System.Xml.Linq.XDocument document;
    public XmlFile(string rootName, IEnumerable<System.Xml.Linq.XAttribute> attrs) { throw new NotImplementedException(); }
    public long GetSize() { throw new NotImplementedException(); }
    public IEnumerable<XmlFile> Split(int maxSize) { throw new NotImplementedException(); }
}
