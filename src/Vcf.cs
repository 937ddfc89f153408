using System.Text;

/// <summary>
/// One contact, printed by ToString as a vCard 3.0 card. N and FN are always written; the other
/// properties only when they have a value.
/// </summary>
public class Vcf
{
    public string HomePage, FirstName, LastName, Organization, JobTitle, StreetAddress, Zip, City, CountryName, Phone, Mobile, Email;

    public override string ToString()
    {
        var sb = new StringBuilder();
        sb.Append("BEGIN:VCARD\r\n");
        sb.Append("VERSION:3.0\r\n");
        sb.Append("N:" + Esc(LastName) + ";" + Esc(FirstName) + ";;;\r\n");
        sb.Append("FN:" + Esc(((FirstName ?? "") + " " + (LastName ?? "")).Trim()) + "\r\n");
        Line(sb, "ORG", Esc(Organization));
        Line(sb, "TITLE", Esc(JobTitle));
        Line(sb, "TEL;TYPE=WORK,VOICE", Esc(Phone));
        Line(sb, "TEL;TYPE=CELL", Esc(Mobile));
        if (!string.IsNullOrWhiteSpace(StreetAddress + City + Zip + CountryName))
        {
            // ADR parts: post office box; extended address; street; locality; region; postal code; country.
            sb.Append("ADR;TYPE=WORK:;;" + Esc(StreetAddress) + ";" + Esc(City) + ";;" + Esc(Zip) + ";" + Esc(CountryName) + "\r\n");
        }
        Line(sb, "EMAIL;TYPE=INTERNET", Esc(Email));
        Line(sb, "URL", HomePage);
        sb.Append("END:VCARD\r\n");
        return sb.ToString();
    }

    static void Line(StringBuilder sb, string name, string value)
    {
        if (!string.IsNullOrWhiteSpace(value))
        {
            sb.Append(name + ":" + value + "\r\n");
        }
    }

    // vCard text escaping: backslash, comma, semicolon and line breaks.
    static string Esc(string s)
    {
        return (s ?? "").Replace("\\", "\\\\").Replace(",", "\\,").Replace(";", "\\;").Replace("\r\n", "\\n").Replace("\n", "\\n");
    }
}
