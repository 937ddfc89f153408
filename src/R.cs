/*
 * Looks up display strings by key in the app's resources. It falls back to the key and logs when
 * an entry is missing or blank. format fills the text with arguments and returns the bare key when
 * formatting throws.
 */
using System;
using System.Text;
using ZenreNex;

public static class R
{
	public const string d = "Only ~25% of data processed.Please Unlock to get fully functional app!\r\n";

	public static string id(string key)
	{
	    string ret = key;
        ret = ZenreNex.Properties.Resources.ResourceManager.GetString(key);
        if (string.IsNullOrWhiteSpace(ret))
        {
            ret = key;
            Logger.log(4, "resource missing:" + key);
        }
        return ret;
	}

	public static string format(string key, params object[] vals)
	{
	    string ret = key;
        try
        {
            ret = string.Format(id(key), vals);
        }
        catch (Exception e)
        {
            Logger.log(4, "incorrect format/values :" + key + " " + e.ToString());
        }
        return ret;
	}



}
