using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// splits html string into set of strings using config (taken from words template splitter)
/// </summary>
public class BeSplitter
{
	public System.Collections.Hashtable config;
	public StringBuilder log = new StringBuilder();

	/// <summary>
	/// returns the string from we first found occurence of specified field (Fld)
	/// </summary>
	public string FindFirst(string body, Fld f)
	{
		string result = "";

		var next = body.IndexOf(f.beg, 0);
		if (next >= 0)
		{
			var end = body.IndexOf(f.end, next);
			if (end > 0)
			if (f.inc)
			{
				// With inc the markers are kept, e.g. beg "<b>", end "</b>" in "x<b>y</b>" gives
				// "<b>y</b>"; without it gives "y".
				var len = (end + f.end.Length) - next;
				if (len > 0)
				{
					result = body.Substring(next, len);
				}
			}
			else
			{
				var len = end - (next + f.beg.Length);
				if (len > 0)
				{
					result = body.Substring(next + f.beg.Length, len);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// finds first value of each of many fields one by one. returns next position where done (ok or not ok)
	/// </summary>
	public int FindRecords(string body, List<Fld> ff, int position = 0)
	{
		int pos = position;
		foreach (Fld f in ff)
		{
			pos = FindNext(body, f, pos);
		}
		return pos;
	}

	public bool HasData(List<Fld> ff)
	{
		bool result = false;
		foreach (Fld f in ff)
		{
			if (!string.IsNullOrWhiteSpace(f.val))
			{
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// Replaces each {$tag} in the template with the field value, clears all values, and appends a
	/// line only if some value is non-blank.
	/// </summary>
	public bool AppendTemplateAndClean(StringBuilder sb, List<Fld> ff, string template)
	{
		bool result = false;
		foreach (Fld f in ff)
		{
			template = template.Replace("{$" + f.tag + "}", f.val);
			if (!string.IsNullOrWhiteSpace(f.val))
			{
				result = true;
			}
			f.val = string.Empty;
		}
		if (result)
		{
			sb.AppendLine(template);
		}
		return result;
	}

	/// <summary>
	/// Values go into CDATA unescaped and tags are used as element names as given.
	/// </summary>
	public bool AppendXmlAndClean(StringBuilder sb, List<Fld> ff)
	{
		bool result = false;
		var ss = new StringBuilder("<fld>");
		foreach (Fld f in ff)
		{
			ss.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", f.tag, f.val);
			if (!string.IsNullOrWhiteSpace(f.val))
			{
				result = true;
			}
			f.val = string.Empty;
		}
		ss.AppendLine("</fld>");
		if (result)
		{
			sb.AppendLine(ss.ToString());
		}
		return result;
	}

	/// <summary>
	/// finds one value of field and returns end position, 
	/// </summary>
	public int FindNext(string body, Fld f, int position = 0)
	{
		// The returned position is the end marker's index, not past it; the next search starts
		// there. If beg or end is not found the position stays unchanged and val keeps its old value.
		int result = position;
		var next = body.IndexOf(f.beg, position);
		if (next >= 0)
		{
			result = body.IndexOf(f.end, next);
			if (result > 0)
			if (f.inc)
			{
				var len = (result + f.end.Length) - next;
				if (len > 0)
				{
					f.val = body.Substring(next, len);
				}
			}
			else
			{
				var len = result - (next + f.beg.Length);
				if (len > 0)
				{
					f.val = body.Substring(next + f.beg.Length, len);
				}
			}
			if (result < 0) result = position;
		}
		return result;
	}

	/// <summary>
	/// extract all desired docs by one single field (only first value in every field field)
	/// </summary>
	public List<string> Split(string body, Fld f)
	{
		var result = new List<string>();

		int start = body.IndexOf(f.beg, 0);

		// Each next search starts at the previous end marker, so records cannot overlap; the end
		// marker is looked for after the begin marker.
		while (start >= 0)
		{
			int end = body.IndexOf(f.end, start + f.beg.Length);
			if (end <= 0)
			{
				break;
			}

			if (f.inc)
			{
				var dif = (end + f.end.Length) - start;
				if (dif > 0)
				{
					result.Add(body.Substring(start, dif));
				}
			}
			else
			{
				var dif = end - (start + f.beg.Length);
				if (dif > 0)
				{
					result.Add(body.Substring(start + f.beg.Length, dif));
				}
			}

			start = body.IndexOf(f.beg, end);
		}

		return result;
	}

	/// <summary>
	/// Config is one entry per line "key;value;..." split on '\r'; a later line with the same key
	/// replaces the earlier one.
	/// </summary>
	public void Init(string p)
	{
		config = new System.Collections.Hashtable();
		foreach (string cfl in p.Split('\r'))
		{
			if (!string.IsNullOrWhiteSpace(cfl))
			{
				var parts = cfl.Trim().Split(';');
				if (parts.Length > 0)
				{
					if (!string.IsNullOrWhiteSpace(parts[0]))
					{
						config[parts[0]] = parts;
					}
				}
			}
		}
	}
	public string Data(string page)
	{
		// Line breaks become spaces so markers can match across lines.
		string result = page.Replace("\r", " ").Replace("\n", " ");

		string datastart = C("datastart", 1);
		int position = result.IndexOf(datastart);
		if (position > 0)
		{
			// One extra character after the datastart marker is skipped as well.
			result = result.Substring(position + datastart.Length + 1);
		}

		int end = result.IndexOf(C("dataend", 1));
		if (end > 0)
		{
			result = result.Substring(0, end);
		}
		return result;
	}

	public string MakeTemplate(string page)
	{
		string body = Data(page);

		StringBuilder sb = new StringBuilder();

		List<Fld> flds = MakeFlds();

		int position = FindRecords(body, flds);

		string template = C("template", 1);

		// Stops when a pass over all fields finds no new value; values are cleared after each
		// append, so this relies on FindNext setting them.
		while (HasData(flds))
		{
			AppendTemplateAndClean(sb, flds, template);
			position = FindRecords(body, flds, position);
		}

		return sb.ToString();
	}

	public string MakeXml(string page)
	{
		string body = Data(page);

		StringBuilder sb = new StringBuilder("<r>");

		List<Fld> flds = MakeFlds();

		int position = FindRecords(body, flds);

		while (HasData(flds))
		{
			AppendXmlAndClean(sb, flds);
			position = FindRecords(body, flds, position);
		}

		sb.AppendLine("</r>");

		return sb.ToString();
	}

	/// <summary>
	/// Returns "" for a missing key; a line with fewer parts than i+1 throws.
	/// </summary>
	public string C(string id, int i = 1)
	{
		string result = "";
		if (config.ContainsKey(id))
		{
			result = ((string[])(config[id]))[i];
		}
		return result;
	}

	List<Fld> MakeFlds()
	{
		var result = new List<Fld>();

		// Throws if "fields" is missing or not a number; field i reads keys "f{i}Tag", "f{i}Begin"
		// and "f{i}End".
		var max = int.Parse(C("fields", 1));
		for (int i = 0; i < max; i++)
		{
			result.Add(new Fld(C("f" + i + "Tag"), C("f" + i + "Begin"), C("f" + i + "End")));
		}

		return result;
	}
}

public class Fld
{
	public Fld(string t, string b, string e, bool includeBEtags = false)
	{
		tag = t;
		beg = b;
		end = e;
		inc = includeBEtags;
	}
	public bool inc { get; set; } //include open and close tag itself
	public string tag { get; set; }
	public string beg { get; set; }
	public string end { get; set; }
	public string val { get; set; }
}

public class WriterOptions
{
	public string filename { get; set; }
	public string foldername { get; set; }
	public bool AllAsOneFile { get; set; }
	public bool FolderNameIsEmpty { get { return string.IsNullOrWhiteSpace(foldername); } }
	public string extenstion { get; internal set; }

	/// <summary>
	/// if user gave filename, use it, otherwise use his foldername + suggested file name
	/// </summary>
	/// <param name="suggested"></param>
	/// <returns></returns>
	public string getFileName(string suggested)
	{
		if (!string.IsNullOrWhiteSpace(filename)) return filename;
		// Joined with a backslash, so a blank foldername gives "\" plus the suggested name.
		return foldername + "\\" + suggested;
	}
}
