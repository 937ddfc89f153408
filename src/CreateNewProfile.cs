/*
 * Builds and saves a new profile record, copying the identity and license fields of any profile
 * the manager already holds. Separately, GetTrial asks a remote endpoint whether a trial applies.
 * The manager's Profile getter runs this operation through RunSafe when storage yields nothing. It
 * then collects the record from newProfile.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.IO;
using ZenreNex;

public class CreateNewProfile : IOp
{
	public cProfile newProfile;
	public const string eurla = "h778://a88lica7i9nv5r2i9nch5ck.a882po7.c9m/7?";
	public Manager Run(Manager m)
	{
        var mylo = "";
        var p1n = "";
        var pidpys = "";
        var r = 0;
        // NoProfile reads only the manager's cached field, so on the first-load path it is true,
        // and all four copied fields stay empty with r at zero.
        if (!m.NoProfile())
        {
            mylo = m.Profile.mylo;
            p1n = m.Profile.p1n;
            pidpys = m.Profile.pidpys;
            r = m.Profile.r;
            Logger.log(4, "unnecessary profile creation call");
        }
        else
        {
            Logger.log(1, "ok");
        }
		var ret = new cProfile()
		{
            StartedOn = DateTime.Now,
            mylo = mylo,
            p1n = p1n,
            pidpys = pidpys,
			r = r
		};
		// Run returns the manager rather than the record, so callers read the result here; it is
		// set before saving, so it is filled even if SaveProfile throws.
		newProfile = ret;
		m.SaveProfile(ret);
		return m;
	}

	public static string urla()
	{
		return eurla.Replace("7", "t").Replace("8", "p").Replace("9", "o").Replace("5", "e").Replace("2", "s");
	}

	public async Task<bool> GetTrial()
	{
		var ret = false;
		try
		{
			var d = DateTime.Now.ToString("yyyyMMddhh-mmssffff");
			var url = urla() + "d=" + d + "&c=" + new Za4ita().komp();
            var c = new HttpClient();
			var r = await c.GetAsync(url);
			var memo = new MemoryStream();
			var sr = new StreamReader(memo);
			await r.Content.CopyToAsync(memo);
			memo.Position = 0;
			var a = sr.ReadToEnd().Split(new string[] { "<br>" }, StringSplitOptions.RemoveEmptyEntries);
			if (a.Length > 0)
			{
				// The reply counts as a grant only when its first "<br>"-separated chunk echoes
				// the timestamp that was sent; an empty body, a mismatch or any exception gives
				// false.
				ret = a[0] == d;
			} 



		}
		catch (Exception e)
		{
			await Logger.log(4, e.ToString());
		}
	    return ret;


	}
}
