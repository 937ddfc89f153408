/*
 * Registers a license for a profile by posting its fields to a license server and storing the
 * reply in the profile. The server base address is read from a marked section of a web page, with
 * the built-in constant as fallback. Replies containing "ERROR:" fail the assertion and end up in
 * the catch path.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Windows;
using ZenreNex;
using System.Runtime.Serialization.Json;


public class Reestrator
{
	Assertions assertions = new Assertions();

    public const string VC = "p={0}&c={1}";
    public const string RT = "aid={0}&email={1}&pin={2}&compkey={3}&productId={4}";
	public const string lnk = "h77p://applica7ionver2ioncheck.app2po7.c9m/";
	public const string licName = "One User License for unlocking any CylaFen app";
	public static string urla()
	{
	    string ret = lnk;
		try
		{
			var wc = new WebClient();
			var html = wc.DownloadString("http://www.cylafen.example");
			var bs = new BeSplitter();
			// Takes the first text between the two markers. If the download or the split fails,
			// the constant is kept and the failure is reported with code 15; both outcomes go
			// through the same character replacement.
			ret = bs.Split(html, new Fld("uerl", "//lizab1=", "lizend1//"))[0];
		}
		catch (Exception e)
		{
		    Logger.LogWeb(15, ":liz:" + e.ToString());
		}
		return ret.Replace("7", "t").Replace("8", "p").Replace("9", "o").Replace("5", "e").Replace("2", "s");
	}
	Za4ita protection = new Za4ita();

	public void Na(cProfile k)
	{
		// Posts to the "Zareestruvati" path with the RT fields filled from the profile, the
		// machine value and the license name, then overwrites pidpys with the reply.
		var ret = Na(k.mylo, k.p1n, "Zareestruvati", string.Format(RT, "applikuha", k.mylo, k.p1n, protection.komp(), licName));
		k.pidpys = ret;
	}
	public string Na(string mylo, string p1n, string url, string postParams)
	{
		var ret = "ERROR:Cannot connect to license server";

	    try
	    {
		    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
		    HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(urla() + url);
		    webRequest.Method = "POST";
		    webRequest.ContentType = "application/x-www-form-urlencoded";
		    webRequest.AllowWriteStreamBuffering = true;
		    webRequest.ServicePoint.Expect100Continue = false;
		    if (postParams != string.Empty)
		    {
		        // Convert POST data to a byte array
		        byte[] postData = Encoding.UTF8.GetBytes(postParams);
		        // Set the content length of the string being posted
		        webRequest.ContentLength = postData.Length;

		        using (Stream newStream = webRequest.GetRequestStream())
		        {
		            newStream.Write(postData, 0, postData.Length);
		        }
		    }

		    ret = new StreamReader(webRequest.GetResponse().GetResponseStream()).ReadToEnd();
		    Assertions.IsFalse(ret.IndexOf("ERROR:") >= 0, ret);
	    }
	    catch (Exception e)
	    {
	        Logger.log(6, mylo + "\r\n" + e.ToString());
            // ret here is the default connection-error text when no reply was read, or the
            // server's reply when the assertion failed, and it is handed to Assertions.Throw after
            // logging with code 6.
            Assertions.Throw(ret);
	    }
	    return ret;
	}
}
