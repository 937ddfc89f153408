// Stand-in for the MixERP.Net.VCards library (not served by any registry): only the string
// extension that HtmlTableParser calls.
namespace MixERP.Net.VCards.Extensions
{
    public static class StringExtensions
    {
        /// <summary>The string itself, or the fallback when it is blank.</summary>
        public static string Or(this string str, string or)
        {
            return string.IsNullOrWhiteSpace(str) ? or : str;
        }
    }
}
