// Stand-in for iTextSharp's XML worker (iTextSharp.tool.xml.XMLWorkerHelper), which is a separate
// product and not part of iTextSharp.LGPLv2.Core: a shim over that package's own HtmlWorker. Only the
// two members Pdf.Save(html, file) calls. The HTML's <head>, <style> and <script> are dropped first
// (HtmlWorker would print their text); CSS is not applied.
using System.IO;
using System.Text.RegularExpressions;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;

namespace iTextSharp.tool.xml
{
    public class XMLWorkerHelper
    {
        public static XMLWorkerHelper GetInstance()
        {
            return new XMLWorkerHelper();
        }

        /// <summary>Parses the HTML and adds each element it yields to the open document.</summary>
        public void ParseXHtml(iTextSharp.text.pdf.PdfWriter writer, Document doc, TextReader reader)
        {
            var html = Regex.Replace(reader.ReadToEnd(), @"<(head|style|script)\b.*?</\1\s*>", "",
                RegexOptions.Singleline | RegexOptions.IgnoreCase);
            foreach (var element in HtmlWorker.ParseToList(new StringReader(html), new StyleSheet()))
            {
                doc.Add(element);
            }
        }
    }
}
