/*
 * Profile data serialized as XML under the root element "p". Public fields are written by
 * XmlSerializer, while the XmlIgnore properties derive character arrays from them. When a field is
 * blank, the arrays fall back to the constant p1c.
 */
using System;
using System.Xml.Serialization;

[Serializable]
[XmlRoot("p")]
public class cProfile
{
    [XmlIgnore]
    public static string p
    {
        get
        {
            return Manager.getInstance().Ap.AppName;
        }
    }

    [XmlIgnore]
    public const string p1c = "placeholde-rhere";

    /// <summary>
    /// This field is private, so XmlSerializer does not write it; z fills it on first use.
    /// </summary>
    string komp1;
    public string DailyAward = "";
    public string Award1 = "";
    public string mylo;
    public string p1n;

    public string pidpys;

   

    public string tpidpys;    

    public string td;
    public DateTime StartedOn;
    public int r = 0;
    public string Title;
    public bool FeedbackSent = false;

    public int Runs = 0;
    public bool Z4itanoZServaka = false;
    public bool AgreementAccepted = false;

    [XmlIgnore]
    public char[] p2
    {
        get
        {
            if (string.IsNullOrWhiteSpace(pidpys))
                return p1c.ToCharArray();

            return pidpys.ToCharArray();
        }
    }

    [XmlIgnore]
    public char[] z
    {
        get
        {
            // The value from Za4ita.komp() is cached here, so later reads reuse it instead of
            // calling komp again.
            if (string.IsNullOrWhiteSpace(komp1))
            {
                Za4ita z = new Za4ita();
                komp1 = z.komp();
            }

            return komp1.ToCharArray();
        }

    }

    [XmlIgnore]
    public char[] p1
    {
        get
        {
            if (string.IsNullOrWhiteSpace(p1n))
                return p1c.ToCharArray();

            return p1n.ToCharArray();
        }

    }
}
