/*
 * Adds a StringBuilder helper that starts a new CRLF line before writing its arguments joined by
 * single spaces.
 */
using System.Text;

namespace Valdafen
{
    public static class StringBuilderExtensions
    {
        //sb.AppendJoinedLine("foo", "bar", 3);
        //  foo bar 3
        public static StringBuilder AppendJoinedLine(this StringBuilder sb, params object[] s)
        {
            sb.Append("\r\n");
            sb.Append(string.Join(" ", s));
            return sb;
        }
    }
}
