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
