using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace Z.Y.Writers
{
    /// <summary>
    /// 
    /// Transform into http://www.quetek.com/pf-doc/rdoc3.10/bookmarks/BookmarksFileFormat.htm
    ///  
    /// 		<META HTTP-EQUIV="Content-Type" CONTENT="text/html; charset=UTF-8">
    /// 
    /// uses variety of text properties/columns :
    ///  htmlUrl, xmlUrl, url(first one found)
    /// and at least one of
    /// title, text, description(first one found)
    /// 
    /// </summary>
    class HtmlBookMark : IWriter
    {
        Manager man;
        Gen g;
        private const string header = @"<!DOCTYPE NETSCAPE-Bookmark-file-1>
<!-- This is an automatically generated file.
     It will be read and overwritten.
     DO NOT EDIT! -->
<META HTTP-EQUIV=""Content-Type"" CONTENT=""text/html; charset=UTF-8"">
<TITLE>Bookmarks</TITLE>
<H1>Bookmarks</H1>
<DL><p>
";

        private const string row = @"
<DT><A HREF=""{0}"" >{1}</A>";

        public HtmlBookMark(Manager man)
        {
            this.man = man;
            g = new Gen();
        }

        public bool SupportManyTablesInOneFile
        {
            get { return true; }
        }

        public bool OkToSaveAllInOneFile(Dset data)
        {
            return true;
        }

        public string Save(Dset ds, WriterOptions wp)
        {
            StringBuilder sb = new StringBuilder(header);
            foreach (Tbl t in ds.tables)
            {
                SaveTable(sb, t);
            }
            sb.AppendLine("</DL><p>");
            BaseFileOps b = new BaseFileOps(man);
            b.WriteToFile(wp.filename, sb.ToString());
            return "Saved into " + wp.filename;
        }

        void SaveTable(StringBuilder sb, Tbl t)
        {
            foreach (var r in t.data)
            {
                AppendRow(sb, r);
            }
        }

        void AppendRow(StringBuilder sb, Dictionary<string, string> r)
        {
            man.RunSafe(() =>
            {
                var htmlUrl = g.getFirstNonEmptyField(r, "htmlUrl", "xmlUrl", "url");
                var title = g.getFirstNonEmptyField(r, "title", "answer");
                var text = g.getFirstNonEmptyField(r, "text", "description");
                bool skipDescription = string.IsNullOrWhiteSpace(text);
                if (String.IsNullOrWhiteSpace(title) == true)
                {
                    if( skipDescription ) text = g.Host(htmlUrl);
                    sb.AppendFormat(row, WebUtility.HtmlEncode(htmlUrl), WebUtility.HtmlEncode(text));
                }
                else
                {
                    sb.AppendFormat(row, WebUtility.HtmlEncode(htmlUrl), WebUtility.HtmlEncode(text + " | " + title));
                }

            });
        }
    }

}
