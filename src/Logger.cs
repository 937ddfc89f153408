/*
 * Records diagnostic messages in two ways: it appends them to a log file in the user's
 * application-data folder, and it posts them on a background task as form fields to a remote
 * endpoint. The post also carries the app name, a machine value and the profile's mylo value. The
 * static lastError list is read by both paths and by the manager's exception handler to suppress
 * repeats. In debug mode, console output replaces the web post.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ZenreNex;

public class Logger:  INotifyPropertyChanged
{
    public static class Priority { public const int DEBUG = 1; public const int TRACE = 2; }
    public static List<string> lastError = new List<string>();
	public const string doklnk = "h7782://d9c2.g99gl5.c9m/28r5ad2h557/f9rmR5289n25?f9rmk5y=";
	public Logger()
	{
	}
	public void OnPropertyChanged(string propertyName = null)
	{
		if (PropertyChanged != null)
		{
			PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

	}
	public event PropertyChangedEventHandler PropertyChanged;

	public string logtext { get; set; }

	/// <summary>
	/// Nothing is awaited here; the web post runs on its own task, so awaiting log finishes once
	/// the file write is done.
	/// </summary>
	public static async Task log(int id, params string[] p)
	{

	    LogWeb (id, string.Join(" ", p));
		dbg(id+"", p);
	}

	static private string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "dalrera.log");

	public static void dbg(string id)
	{
		WriteIntoFile(id);

	}
	public static void dbg(string id, string[] p)
	{
		WriteIntoFile(id + " " + string.Join(" ", p));
	}

	public static void WriteIntoFile(string m)
	{
		try
		{
		    // Only LogWeb fills lastError. Text that log passes here carries an id prefix, so it
		    // normally differs from the stored bare text and is still written.
		    if (lastError.Contains(m))
		    {
		        return;
		    }
			if (!File.Exists(path))
			{
				using (StreamWriter sw = File.CreateText(path))
				{
					sw.WriteLine(m);
					sw.Flush();
					sw.Close();
				}
			}
			else
			{
				using (StreamWriter sw = File.AppendText(path))
				{
					sw.WriteLine(m);
					sw.Flush();
					sw.Close();
				}
			}
		}
		catch (Exception e)
		{

		}
	}
	public static string doka()
	{
		return doklnk.Replace("7", "t").Replace("8", "p").Replace("9", "o").Replace("5", "e").Replace("2", "s");
	}
    public static void LogWeb(int e, string txt)
    {
        if (lastError.Contains(txt))
        {
            return;
        }
        if (Manager.getInstance().debug)
        {
            Console.Out.Write(txt);
            return;
        }

	    Task.Run(async () =>
		{
		    try
		    {
		        // The text is recorded before posting, so each message is sent at most once per
		        // run, even when the post then fails.
		        lastError.Add(txt);

		        var m = Manager.getInstance();
		        var doka = Logger.doka() + "YOUR_FORM_KEY&amp;ifq";
		        var dict = new Dictionary<string, string>
		        {
		            {"entry.0.single", e + ""},
		            {"entry.1.single", m.Ap.AppName},
		            {"entry.2.single", new Za4ita().komp()},
		            {"entry.3.single", txt},
		        };
		        var mylo = "";
		        if (m.Profile != null && !string.IsNullOrWhiteSpace(m.Profile.mylo))
		        {
		            mylo = m.Profile.mylo;
		        }
		        dict.Add("entry.4.single", mylo);
		        var c = new HttpClient();


		        HttpContent hc = new FormUrlEncodedContent(dict);
		        hc.Headers.Add("ContentType", "application/x-www-form-urlencoded");
		        c.DefaultRequestHeaders.Accept.Add(
		            new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
		        await c.PostAsync(doka, hc);
		    }
		    catch (Exception k)
		    {
		        dbg(k.ToString());
		    }
		});
	}

    internal static void Debug(string v)
    {
        dbg(v);
    }

    internal static void Trace(string v)
    {
        dbg(v);
    }
}
