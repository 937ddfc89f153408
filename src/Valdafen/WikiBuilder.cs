/*
 * Writes wiki table rows from the begin and end strings held in Tags, varying by wiki type.
 * MediaWiki rows leave the end tag off the last cell. Confluence rows end with one extra begin
 * tag. Any type whose Tags has an end_header_row gets a separator row after the header.
 */
using System.Collections.Generic;

namespace Valdafen
{
    public class WikiBuilder : HtmlBuilder
    {
        /// <summary>
        /// Compared with Tags.MediaWiki and Tags.Confluence; any other value gets the plain form,
        /// where every cell has begin and end tags.
        /// </summary>
        internal string wikitype;

        public WikiBuilder(Tags theTags, string theWikitype, Manager m ) : base(theTags,  m, true, ConvTypes.FlatTable)
        {
            wikitype = theWikitype;
        }

        /// <summary>
        /// Writes one cell per key, in the dictionary's enumeration order, holding that key's
        /// value.
        /// </summary>
        public override void MakeLine(System.Text.StringBuilder sb, Dictionary<string, string> cols)
        {
            AddIfNotEmpty(sb, tags.tr_begin);
            var i = 0;
            foreach (var c in cols.Keys)
            {
                i++;
                // For MediaWiki, every cell but the last gets td_end, so three columns give two
                // end tags.
                if (wikitype == Tags.MediaWiki)
                    if (i < cols.Keys.Count)
                        sb.AppendFormat("{1} {0} {2}", cols[c], tags.td_begin, tags.td_end);
                    else
                        sb.AppendFormat("{1} {0}", cols[c], tags.td_begin);
                else
                    sb.AppendFormat("{1} {0} {2}", cols[c], tags.td_begin, tags.td_end);
            }
            // For Confluence, the row is closed by an extra begin tag after the last cell.
            if (wikitype == Tags.Confluence)
                sb.Append(tags.td_begin);
            AddIfNotEmpty(sb, tags.tr_end);
        }

        public override void MakeHeader(System.Text.StringBuilder sb, Dictionary<string, string> cols)
        {
            AddIfNotEmpty(sb, tags.tr_begin);
            var i = 0;
            foreach (var c in cols.Keys)
            {
                i++;
                // The last MediaWiki header cell gets a trailing space instead of th_end, unlike
                // the last data cell in MakeLine.
                if (wikitype == Tags.MediaWiki)
                    if (i < cols.Keys.Count)
                        sb.AppendFormat("{1} {0} {2}", c, tags.th_begin, tags.th_end);
                    else
                        sb.AppendFormat("{1} {0} ", c, tags.th_begin);
                else
                    sb.AppendFormat("{1} {0} {2}", c, tags.th_begin, tags.th_end);
            }

            if (wikitype == Tags.Confluence)
                sb.Append(tags.th_begin);
            AddIfNotEmpty(sb, tags.tr_end);
            // Markdown's separator row follows the header, one end_header_row a column.
            if (!string.IsNullOrWhiteSpace(tags.end_header_row))
            {
                AddIfNotEmpty(sb, tags.tr_begin);
                // Each column gets one header cell holding end_header_row, so the separator row
                // matches the header's width.
                foreach (var c in cols.Keys)
                    sb.AppendFormat("{1} {0} {2}", tags.end_header_row, tags.th_begin, tags.th_end);
                AddIfNotEmpty(sb, tags.tr_end);
            }
        }
    }
}
