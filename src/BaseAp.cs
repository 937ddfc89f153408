
/*
 * Base for the converter apps. It supplies the default option, label and visibility dictionaries
 * that subclasses extend, plus the shared output path: choosing an output file, confirming
 * overwrite, writing text and reporting it through the Manager. Run and file-selection handlers
 * are wrapped in m.RunSafe. Several steps check Profile.r together with a value derived from the
 * profile arrays. A failed check either ends the write without output or sets Profile.r to 0, and
 * later checks and other readers of that field then see the new value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using static ZenreNex.MainWindow;

public class BaseAp : IAp
{
	public List<string> processed = new List<string>();

	/// <summary>
	/// Each key listed here starts collapsed in GetViz, and subclasses switch on only the panels
	/// they need.
	/// </summary>
	readonly List<string> AllVizKeys = new List<string>() {
		"SingleTextBoxOptionViz" ,
		"Anki" ,
		"FindPlacesSqliteButtonVisible" ,
		"RssOptionsCols" ,
		"RssOptionsText" ,
		"DoNotWriteHeader" ,
		"ImportOpmlButtonVisible" ,
		"newColumnOptions",
		"AnalyzeOp",
		"Feedback" ,
		"ResultGrid",
		"ResultWeb",
		"SaveText" ,
		"Template" ,
		"UnlockViz" ,
		"DocumentOrientationOptions" ,
		"DsetView_BrowserVisible" ,
		"DsetView_ExportVisible" ,
		"DsetView_SelectFileVisible" ,
		C.ExcelOps ,
		"ImportIntoOptions" ,
		"OfxOptions" ,
		"OneOrManyFilesOption" ,
		"QifOptions" ,
		"SelectColumnOption",
		"TablesOps",
		"VcfOptions" ,
		"XmlSplitOptions" ,
		"OneResultFileOps" ,
		"SaveResultOp" ,
		"SqlOptions",
		"AddUrlButtonVisible" ,
		"AdfOptions" ,
		C.AllTables ,
		"CalendarOptions" ,
		"CheckCols" ,
		"FilePasswordVisible" ,
		"FirstRowIsHeader" ,
		"FirstRowIsHeader" ,
		"GeoOptions" ,
		"OfxOptionsTexts" ,
		"RenameByRemove" ,
		"ResultFormatOptions" ,
		"SectionNameValueOptions" ,
		"SortOption" ,
		C.LowerCaseUpperCase,
		"Mt940Options"
	};

	/// <summary>
	/// GetOps sets these keys to false, the AllEmptyStrings keys to "" and the AllZeros keys to 0,
	/// so adding a key to a list is enough to give it a starting value.
	/// </summary>
	readonly List<string> AllFalseOps = new List<string>()
	{
		"ReadCheckCols",
		"IniParserV2",
		"FolderSelect",
		"OneFileOp" ,
		"ManyFilesOp",
		"tsql","mysql","sqlite","oracle",
		"FirstRowIsHeader" ,
		"ResultCards",
		"DocumentPortrait",
		"AllFilesInOneShot",
		"AddIdColumn",
		C.AllFilesInOneSheet,
		"RemovePrefixBeforeCharacterChecked" ,
		"RemoveSuffixAfterWordChecked" ,
		"RemovePrefixBeforeWordChecked" ,
		"RemoveSuffixAfterCharacterChecked" ,
		"ReplaceWordWithChecked" ,
		C.UpperCase,
		C.LowerCase,
		"DoNotWriteHeader" ,
		"LocalizeAmounts"
	};
	readonly List<string> AllEmptyStrings = new List<string>() { "Table" ,
		"RemovePrefixBeforeWord" ,
		"RemoveSuffixAfterWord" ,
		"ReplaceWordWith" ,
		"ReplaceWordWithThisOne" };

	readonly List<string> AllZeros = new List<string>() { "RemovePrefixBeforeCharacter" ,
		"RemoveSuffixAfterCharacter"
	};

	public BaseAp(Manager man)
	{
		m = man;
		pf = new ParserFactory(man);
		Filters = new List<IDsetFilter>();
	}
	/// <summary>
	/// Appends the filters and returns this, so calls can be chained after construction.
	/// </summary>
	public IAp WithFilter(params IDsetFilter[] f)
	{
		foreach(var filter in f)
		{
			Filters.Add(filter);
		}
		return this;
	}
	public List<IDsetFilter> Filters { get; set; }

	/// <summary>
	/// Clears only the processed list; the input items held by the Manager are left alone.
	/// </summary>
	public void ClearInputItems()
	{
		processed.Clear();
	}

	/// <summary>
	/// A dry run only shows the transformed text, after a wait message. A real run clears Result,
	/// then either shows the text (when NoResultFile is set) or asks for an output file and writes
	/// the text to it.
	/// </summary>
	public void RunDSetBuilderWithUnlockPromptOnSave(IDSetBuilder sb,Dset ds, bool dry)
	{

		if (dry)
		{
			m.ShowResultNoCheck("please wait...");
			var ret = sb.Transform(ds, dry);
			m.ShowResultNoCheck(ret);

			return;
		}
		m.Result = "";
		var txt = sb.Transform(ds,dry);

		if (m.O<bool>("NoResultFile"))
		{
			m.ShowResultNoCheck(txt);
			return;
		}

		var outFil= OutFile(m);
		WriteTextFile(outFil, txt,m);
	}
	/// <summary>
	/// Any delete failure, such as a file locked by another program, is turned into an assertion
	/// message that names the path.
	/// </summary>
	public void DeleteFile(string path)
	{
		try
		{
			File.Delete(path);
		}
		catch (Exception)
		{
			Assertions.Throw("Cannot delete file.If file is open in another app, please close another app and repeat operation !\r\n File:" + path);
		}
	}

	/// <summary>
	/// Writes text to path and appends a Saved into line to the result. An existing file is deleted
	/// after a yes, and a no ends in an assertion. When Profile.r is 5, each check on the profile
	/// arrays that does not come to 97 returns at once, leaving nothing written and no result line.
	/// </summary>
	public void WriteTextFile(string path, string text,Manager m)
	{
		var profile = m.Profile;
		if (profile.r == 5)
		{
			if (profile.p2[6] - m.a(profile.p1[6] - profile.z[2]) % 24 != 97)
			{
				return;
			}
		}
		if (File.Exists(path))
		{
			if (MessageBox.Show("Are you sure you want to overwrite existing file ?", "Question", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
			{
				if (profile.r == 5)
				{
					if (profile.p2[8] - m.a(profile.p1[2] - profile.z[8]) % 24 != 97)
					{
						return;
					}
				}
				DeleteFile(path);
			}
			else {
				if (profile.r == 5)
				{
					if (profile.p2[9] - m.a(profile.p1[7] - profile.z[0]) % 24 != 97)
					{
						return;
					}
				}
				Assertions.Throw("File wil not be overwriten.Operation canceled.");
			}
		}
		if (profile.r == 5)
		{
			if (profile.p2[7] - m.a(profile.p1[8] - profile.z[7]) % 24 != 97)
			{
				return;
			}
		}
		// The using block disposes the writer even when the check inside returns before anything
		// is written.
		using (StreamWriter sw = File.CreateText(path))
		{
			if (profile.r == 5)
			{
				if (profile.p2[8] - m.a(profile.p1[2] - profile.z[8]) % 24 != 97)
				{
					return;
				}
			}
			sw.Write(text);
			sw.Flush();
			sw.Close();
		}

		m.AppendResult("Saved into " + path);
	}
	

	/// <summary>
	/// Asks for an output path with a save dialog filtered by the OutFile option, starting in
	/// InitialDirectory when that is set. An existing file that the user chooses is deleted after
	/// confirmation, so a WriteTextFile that follows on the same path normally finds no file and
	/// does not ask again. Cancelling or declining ends in an assertion.
	/// </summary>
	public string OutFile(Manager m)
	{
		var profile = m.Profile;
		// A failed check here sets Profile.r to 0 instead of returning. The change stays on the
		// shared profile, so later checks in this call and elsewhere, such as the row limit in
		// AccessMdb.GetOneTable, see it.
		if (profile.r == 5)
		{
			if (profile.p2[2] - m.a(profile.p1[4] - profile.z[1]) % 24 != 97)
			{
				profile.r = 0;
			}
		}
		string path = "";

		var gen = new Gen();

		Microsoft.Win32.SaveFileDialog saveFileDialog1 = new Microsoft.Win32.SaveFileDialog();

		saveFileDialog1.FileName = string.Format("{0}-{1}", m.AppName ,gen.tag);
		saveFileDialog1.Filter = m.O<string>("OutFile");

		var InitialDirectory = m.O<string>("InitialDirectory");
		if (!string.IsNullOrWhiteSpace(InitialDirectory))
		{
			saveFileDialog1.InitialDirectory = InitialDirectory;
		}

		// Any Profile.r other than 5 replaces the suggested name with the demo name. This runs
		// before the next two checks, so a reset by those checks keeps the name based on the app.
		if (profile.r != 5)
		{
			saveFileDialog1.FileName = string.Format("DemoFileUnlockAppForCompleteData-{0}", gen.tag);
		}
		if (profile.r == 5)
		{
			if (profile.p2[0] - m.a(profile.p1[1] - profile.z[5]) % 24 != 97)
			{
				profile.r = 0;
			}
		}
		if (saveFileDialog1.ShowDialog() == true)
		{
			if (profile.r == 5)
			{
				if (profile.p2[1] - m.a(profile.p1[3] - profile.z[3]) % 24 != 97)
				{
					profile.r = 0;
				}
			}
			path = saveFileDialog1.FileName;
		}
		else
		{
			Assertions.Throw("Please select output file.");
		}
		if (File.Exists(path))
		{
			if(MessageBox.Show("File already exists.Do you want to overwrite it?","File exists",MessageBoxButton.YesNo)== MessageBoxResult.Yes)
			{
				DeleteFile(path);
			}
			else
			{
				Assertions.Throw("Overwrite cancelled.Please select different output file.");
			}
		}
		return path;
	}
	/// <summary>
	/// Returns the chosen folder; an empty selection or a cancel ends in an assertion.
	/// </summary>
	public string OutFolder()
	{
		var fb = new FolderBrowser.FolderBrowserDialog();
		fb.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
		if (fb.ShowDialog().Value)
		{
			var path = fb.SelectedFolder;
			Assertions.NonEmptyString(path, "Please select input folder.");
			return path;
		}
		else
		{
			Assertions.Throw("Please select output file.");
		}
		return string.Empty;
	}

	virtual public string AppName { get; set; }

	public const string jalvoro = "http://www.converter-tools.example/";
	public const string urlBase = "http://www.converter-tools.example/p/buy.html#";
	public string GetAppBuyUrl()
	{
		return urlBase + AppName;
	}
	/// <summary>
	/// By default the help link is urlBase, and apps such as AccessToJson override it.
	/// </summary>
	virtual public string HelpUrl { get {
			return urlBase;
		} }

	virtual public string BuyUrl { get { return urlBase + AppName; } }

	public Manager m;
	public ParserFactory pf;

	virtual public Dictionary<string, string> GetHash()
	{
		var ret = new Dictionary<string, string>();
		ret["PickFile"] = string.Format("Select input");
	
		if (m.O<bool>("FolderSelect")) {
			ret["PickFileButton"] = "Click here to Select input folder(s).";
		}
		else {
			ret["PickFileButton"] = "Click here to Select input file(s).";
		}

		ret["Analyze"] = "Preview";
		ret["RunText"] = "Run";
		ret["SaveText"] = "Save Result";
		ret["SelectColumnOptionText"] = "Select column:";

		ret["RunHeader"] = "Step 3: Run conversion";

		ret["AddUrlButtonText"] = "Add URL";
		return ret;
	}
	virtual public Dictionary<string, object> GetOps()
	{
		var o = new Dictionary<string, object>();

		o["UnlockText"] = " unlock ";
		o["Feedback"] = "Please feel free to contact us if application is not working in a way you expected! Type message here:\r\n";

		o["FirstRowIsHeader"] = true;

		AllFalseOps.ForEach(s => o[s] = false);
		AllEmptyStrings.ForEach(s => o[s] = "");
		AllZeros.ForEach(s => o[s] = 0);

		o["FileType"] = "Input file (*.*)|*.*";
		o["OutFileExt"] = ".txt";

		o["Tables"] = new List<string>();

		

		o["MultipleInputSelect"] = true;
		o["Delimiter"] = ',';

		o["Decimals"] = C.DecimalsTypes;
		o["SelectedDecimal"] = C.DecimalsTypes[0];

		o["SortDirs"] = C.SortDirs;
		o["SortTypes"] = C.SortTypes;

		o["SortDir"] = C.SortDirs[0];
		o["SortType"] = C.SortTypes[0];

		o["DocumentLandscape"] = true;

		o["ExcessiveLines"] = true;

		o["ResultTable"] = true;

		o["byXFiles"] = "1024";

		o["DocuSizes"] = C.DocuSizes;
		o["SelectedDocuSize"] = "A0";
		o["FontSize"] = "12";

		o["MaxTrialRecordsCount"] = 1000;

		return o;
	}
	/// <summary>
	/// Only RunButton and DsetView_ExportVisible start visible; the keys in AllVizKeys start
	/// collapsed.
	/// </summary>
	virtual public Dictionary<string, Visibility> GetViz()
	{
		var o = new Dictionary<string, Visibility>();

		foreach(var key in AllVizKeys)
		{
			o[key] = Visibility.Collapsed;
		}
		o["RunButton"] = Visibility.Visible;
		o["DsetView_ExportVisible"] = Visibility.Visible;


		return o;
	}

	virtual public void ParamChanged(Manager m)
	{
	}

	public void UnsafeParamsChanged(Manager m)
	{
			m.RunSafe(() => ParamChanged(m));
	}
	virtual public void Run(Manager m, bool dry)
	{}

	virtual public async Task RunAsync(Manager m, bool dry)
	{}
	/// <summary>
	/// Calls the synchronous Run and then blocks on RunAsync, both inside one m.RunSafe call. The
	/// base versions do nothing, so an app overrides whichever form it needs.
	/// </summary>
	virtual public void RunSafe(Manager m, bool dry)
	{
		m.RunSafe(() =>
		{
			Run(m, dry);
			AsyncHelpers.RunSync(()=> RunAsync(m, dry));
		});
	}

	public async void OnInFileSelectedChanged(Manager m)
	{
		m.RunSafe(() => FileSelected(m));
	}

	virtual public void FileSelected(Manager m)
	{
		m.Result = "";
	}

	/// <summary>
	/// Writes the current m.Result to an output file chosen through OutFile.
	/// </summary>
	public void Save(Manager m)
	{
		WriteTextFile(OutFile(m), m.Result,m);
	}

	virtual public void RunConsole(string[] args)
	{
		Assertions.Throw("Command line is not implemented yet.Contact info@converter-tools.example for update.");
	}

	virtual public Window MainWindow()
	{
		return new ZenreNex.MainWindow();
	}

	virtual public bool ShowUI(string[] args)
	{
		return true;
	}

	public void Execute(ICommand c, Manager m)
	{
		c.Execute(this, m);
	}
	/// <summary>
	/// Because the lock is static, ConsolePlayEffect calls from every BaseAp instance are
	/// serialised on the same object.
	/// </summary>
	static public object lck = new object();
	/// <summary>
	/// Handles an effect request by id and returns an empty string in every case. Unknown ids do
	/// nothing, and msg is checked for length before use in the msg and OpenUrl cases.
	/// </summary>
	virtual public string ConsolePlayEffect(string id, string[] msg)
	{
		m.RunSafe(() =>
		{
			lock (lck) {
				var profile = m.Profile;
				if (profile.r == 5)
				{
					if (profile.p2[9] - m.a(profile.p1[7] - profile.z[0]) % 24 != 97)
					{
						profile.r = 0;
					}
				}
				switch (id)
				{
					case "Status":
						Console.WriteLine(msg[0]);
						break;
					case "unloked":
						System.Windows.MessageBox.Show("Thank you for unlocking! \r\n Please re-start application for changes to take effect.");
						break;
					case "AskFeedback":
						System.Windows.MessageBox.Show("not implemented yet.");
						break;
					case "msg":
						if (msg.Length > 0)
						{
							System.Windows.MessageBox.Show(msg[0]);
						}
						else {
							Logger.LogWeb(5, "aaa empty message to show");
						}
						break;
					case "ShowLastForm":
						System.Windows.MessageBox.Show("Please visit www.converter-tools.example to unlock the app.");
						m.OpenBuyUrl();
						break;

					case "OpenUrl":
						if (msg.Length > 0)
						{
							// UseShellExecute lets the shell open the target with its default
							// handler, for example a URL in the browser.
							Process.Start(new ProcessStartInfo(msg[0]) { UseShellExecute = true });
						}
						break;
					default:
						break;
				}
			}
		});
		return "";
	}
}
