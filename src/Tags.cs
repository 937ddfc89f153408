/*
 * Supplies the markup pieces used to render a table as Markdown, Confluence, MediaWiki, HTML or
 * tab-separated text. The constructor first sets the row end and the new line to CRLF, then fills
 * only the fragments its format uses and returns. Every other fragment stays an empty string, so
 * callers can concatenate all of them for any format.
 */
using System;


/// <summary>
/// This class will help producing MediaWiki, Markdown, Confluence, HTML ..tags for tables
/// </summary>
public class Tags
{

    /// <summary>
    /// Type names are matched with ordinary case-sensitive string equality, so html must be passed
    /// as "HTML".
    /// </summary>
    public static string Markdown = "Markdown";
    public static string Confluence = "Confluence";
    public static string MediaWiki = "MediaWiki";
    public static string html = "HTML";
    public static string CleanText = "Text";
    public static string FancyText = "FancyText";
   

    public string currentType;


    internal string table_begin = "";
    internal string table_end = "";

    internal string thead_begin = "";
    internal string thead_end = "";

    internal string th_begin = "";
    internal string th_end = "";

    internal string td_lbl_begin = "";

    internal string td_begin = "";
    internal string td_end = "";

    internal string tr_begin = "";
    internal string tr_end = "";

    internal string end_header_row = "";

    internal string tbody_begin = "";
    internal string tbody_end = "";

    internal string header_begin = "";
    internal string header_end = "";

    internal string new_line = "";

    public Tags(string Type)
    {
        currentType=Type;

        tr_end = "\r\n";
        new_line = "\r\n";

        

        if (Type == Markdown)
        {
            th_begin = "|";
            td_begin = "|";

            tr_begin = "\r\n";
            // Each Markdown row starts on a new line and ends with a pipe; end_header_row holds
            // the --- separator.
            tr_end = "|";

            end_header_row = "---";
            return;
        }
      
        if (Type == Confluence)
        {
            // Confluence header cells open with a double pipe, and data cells with a single one.
            th_begin = "||";
            td_begin = "|";
            return;
        }
        if (Type == MediaWiki)
        {
            table_begin = "\r\n{| class=\"wikitable\"\r\n";
           
            th_begin = "!";
            th_end = "!";
            td_begin = "|";
            td_end = "|";
            tr_begin = "|-\r\n";
            table_end = "\r\n|}";
            return;
        }

        if (Type == html)
        {
            table_begin = "<table>";
            table_end = "</table>";

            thead_begin = "<thead>";
            thead_end = "</thead>";

            th_begin = "<th>";
            th_end = "</th>";

            td_begin = "<td>";
            td_end = "</td>";
            td_lbl_begin = "<td class='lbl'>";

            tr_begin = "<tr>";
            tr_end = "</tr>";

            tbody_begin = "<tbody>";
            tbody_end = "</tbody>";
            // HTML line breaks use a br tag in place of CRLF.
            new_line = "<br/>";
            header_begin = "<h4>";
            header_end = "</h4>";

            return;
        }
       
        if (Type == CleanText)
        {
            td_end = "\t"; // when coping rtf text between programs, relaying on TAB as data separator works very well
            return;
        }
      
        // Reached by any type name that none of the branches above returns for.
        Assertions.Throw("Please select wiki type into options");
    }
}
