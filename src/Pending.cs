// Declarations of the types that are still being written. Each block is headed by the issue that
// writes it; that issue moves its types to their real home and deletes them here. Nothing is added
// here after [Build]; the file goes when it is empty.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;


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
