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

// ==== [DBF] issue 5 ====
public class DbfFile
{
    public DbfFile(Encoding enc) { throw new NotImplementedException(); }
    public DbfHeader Header { get { throw new NotImplementedException(); } }
    public void Open(string path, FileMode mode) { throw new NotImplementedException(); }
    public void Write(DbfRecord rec) { throw new NotImplementedException(); }
    public void WriteHeader() { throw new NotImplementedException(); }
    public void Close() { throw new NotImplementedException(); }
    public bool ReadNext(DbfRecord rec) { throw new NotImplementedException(); }
}
public class DbfHeader
{
    public void AddColumn(DbfColumn c) { throw new NotImplementedException(); }
    public int ColumnCount { get { throw new NotImplementedException(); } }
    public DbfColumn this[int i] { get { throw new NotImplementedException(); } }
}
public class DbfRecord
{
    public DbfRecord(DbfHeader header) { throw new NotImplementedException(); }
    public bool AllowDecimalTruncate { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
    public string this[int i] { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
    public bool IsDeleted { get { throw new NotImplementedException(); } }
    public int ColumnCount { get { throw new NotImplementedException(); } }
    public DbfColumn Column(int i) { throw new NotImplementedException(); }
    public DateTime GetDateValue(int i) { throw new NotImplementedException(); }
}
namespace dBASE.NET
{
    public interface IEncoder
    {
        byte[] Encode(DbfField field, object data, Encoding encoding);
        object Decode(byte[] buffer, byte[] memoData, Encoding encoding);
    }
    public class DbfField
    {
        public DbfField(string name, DbfFieldType type, byte length, byte precision) { throw new NotImplementedException(); }
        public string Name { get { throw new NotImplementedException(); } }
        public DbfFieldType Type { get { throw new NotImplementedException(); } }
        public byte Length { get { throw new NotImplementedException(); } }
        public byte Precision { get { throw new NotImplementedException(); } }
        public string DefaultValue { get { throw new NotImplementedException(); } }
    }
    public class DbfRecord
    {
        public List<object> Data { get { throw new NotImplementedException(); } }
        public object this[int index] { get { throw new NotImplementedException(); } }
    }
    public class DbfFile
    {
        public DbfFile(Encoding encoding) { throw new NotImplementedException(); }
        public List<DbfField> Fields { get { throw new NotImplementedException(); } }
        public List<DbfRecord> Records { get { throw new NotImplementedException(); } }
        public DbfRecord CreateRecord() { throw new NotImplementedException(); }
        public void Read(string path) { throw new NotImplementedException(); }
        public void Write(string path, DbfVersion version) { throw new NotImplementedException(); }
    }
    public enum DbfFieldType { Character, Currency, Numeric, Float, Date, DateTime, Double, Integer, Logical, NullFlags, General, Memo, Picture }
    public enum DbfVersion { VisualFoxPro }
}
namespace dBASE.NET.Encoders
{
    internal class DateTimeEncoder : IEncoder
    {
        public static DateTimeEncoder Instance { get { throw new NotImplementedException(); } }
        public byte[] Encode(DbfField field, object data, Encoding encoding) { throw new NotImplementedException(); }
        public object Decode(byte[] buffer, byte[] memoData, Encoding encoding) { throw new NotImplementedException(); }
    }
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

// ==== [Office] issue 9 ====
public class WordZipWriter : IWriter
{
    public WordZipWriter(Manager m) { throw new NotImplementedException(); }
    public Task CreateWordFile(string file, Dset ds) { throw new NotImplementedException(); }
    public Task<string> CreateWordFileIntoFolder(string folder, Dset ds) { throw new NotImplementedException(); }
    public bool SupportManyTablesInOneFile { get { throw new NotImplementedException(); } }
    public bool OkToSaveAllInOneFile(Dset data) { throw new NotImplementedException(); }
    public string Save(Dset ds, WriterOptions wp) { throw new NotImplementedException(); }
}
namespace iTextSharp.tool.xml
{
    public class XMLWorkerHelper
    {
        public static XMLWorkerHelper GetInstance() { throw new NotImplementedException(); }
        public void ParseXHtml(iTextSharp.text.pdf.PdfWriter writer, iTextSharp.text.Document doc, TextReader reader) { throw new NotImplementedException(); }
    }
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
