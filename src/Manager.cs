/*
 * Holds the application's shared state in a single instance: the app descriptor, the option,
 * resource and visibility dictionaries, the input file list, the displayed result text and the
 * cached profile. It raises property-change events so bound views refresh. Construct must run
 * first, because most members read Ap, Opzz, SuperHash, Viz and StorableConf without null checks.
 * Operations go through RunSafe, which routes exceptions to HandleException; that method turns
 * known exception text into user messages via PlayEffect and logs through Logger.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using ZenreNex;

public class Manager : INotifyPropertyChanged
{
	public bool debug;

    public delegate void UnSafeProcedure();
    public delegate Task UnSafeProcedureAsync();
	/// <summary>
	/// Created when the type initializes, so getInstance never returns null, though the instance
	/// stays empty until Construct is called.
	/// </summary>
	private static Manager ourInstance = new Manager();

	private bool _AddSheetnameField;
	private bool _AddFilenameField;
	private bool _IncludeFileNameIntoTableName;

    /// <summary>
    /// Starting at -1 makes the first getId call return 0, and each later call returns one more.
    /// </summary>
    private int lastId = -1;
	public IAp Ap;
	public string path;
	public ObservableCollectionEx<string> InputItems;

	private cProfile _profile;

	public static string GetOsName()
	{
	    string ret = "";
		// The two stages each have their own try, so a failure in one still keeps the other's
		// text, with the exception text in place of the missing part.
		try
		{
			ret = GetOsName(Environment.OSVersion);
		}
		catch (Exception e)
		{
			ret = e.ToString();
		}
		try
		{
			var a = System.Reflection.Assembly.GetExecutingAssembly();

			ret += GetBuildInfo (a);
		}
		catch (Exception e)
		{
			ret  += e.ToString();
		}
		return ret;

	}

	public static string GetBuildInfo(System.Reflection.Assembly _assembly)
	{
		var sb = new System.Text.StringBuilder();
		try
		{
			// The assembly file's last-write time serves as the build stamp, for example " Build:
			// 05/03/2021 14:20"; if reading it fails, the exception text is appended instead.
			sb.Append (" Build: " + System.IO.File.GetLastWriteTime(_assembly.Location).ToString ("dd/MM/yyyy HH:mm"));
		}
		catch (Exception e)
		{
			sb.AppendLine(e.ToString());
		}

		return sb.ToString();
		
	}

	public static string GetOsName(OperatingSystem os_info)
	{
	    // Only major.minor is kept, for example "10.0", followed by the registry product name when
	    // one is found.
	    string ret = os_info.Version.Major.ToString() + "." + os_info.Version.Minor.ToString();
		try
		{
			ret += " " + FriendlyName();
		}
		catch (Exception e)
		{
			ret += e.ToString();
		}
		return ret;
	}
	public static string HKLM_GetString(string path, string key)
	{
		try
		{
			// A missing key, a missing value or any registry error all yield "", so callers only
			// need to test for an empty result.
			RegistryKey rk = Registry.LocalMachine.OpenSubKey(path);
			if (rk == null) return "";
			return (string)rk.GetValue(key) ?? "";
		}
		catch { return ""; }
	}

	public static string FriendlyName()
	{
		string ProductName = HKLM_GetString("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "ProductName");
		string CSDVersion = HKLM_GetString("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CSDVersion");
		if (ProductName != "")
		{
			// A ProductName of "Windows 10 Pro" with no CSDVersion gives "Microsoft Windows 10
			// Pro"; a name already starting with "Microsoft" is not prefixed again.
			return (ProductName.StartsWith("Microsoft")? "" : "Microsoft ") + ProductName + 
								(CSDVersion != ""? " " + CSDVersion : "");
		}                           
		return "";
	}

	public System.Collections.IEnumerable GridResult { get; set; }
    public Tbl CurrentTable { get; set; }

	public Dictionary<string, string> SuperHash { get; set; }
	public Dictionary<string, Visibility> Viz { get; set; }

	public bool isVisible(string op)
	{
		// Operation names missing from Viz count as not visible rather than throwing.
		var ret = false;
		if (Viz.ContainsKey(op))
		{
			ret = Viz[op] == Visibility.Visible;
		}
		return ret;
	}
	public void LogOps()
	{
		var sb = new System.Text.StringBuilder("\r\n--OPZZ--BEGIN\r\n");
		// Each option is written as key;value between marker lines, and only to the local file,
		// since dbg does not post to the web.
		foreach (var key in Opzz.Keys)
		{
			sb.AppendFormat("\r\n{0};{1}",key, Opzz[key]);
		}
		sb.Append("\r\n--OPZZ--END\r\n");
		Logger.dbg(sb.ToString());
	}

	public void ReadStorableConf()
	{
		// This needs Ap to be set, because the file name comes from Ap.AppName, which is why
		// Construct calls it last.
		StorableConf = Storage.Read(StorableConfFileName);
	}

	public bool AddSheetnameField
	{
		get { return _AddSheetnameField; }
		set
		{
			_AddSheetnameField = value;
			OnPropertyChanged("AddSheetnameField"); 
		}
	}
	public bool AddFilenameField
	{
		get { return _AddFilenameField; }
		set
		{
			_AddFilenameField = value;
			OnPropertyChanged("AddFilenameField"); 
		}
	}

	public bool IncludeFileNameIntoTableName
	{
		get { return _IncludeFileNameIntoTableName; }
		set
		{
			_IncludeFileNameIntoTableName = value;
			OnPropertyChanged("IncludeFileNameIntoTableName"); 
		}
	}

	public Dictionary<string, object> Opzz { get; set; }
	public Dictionary<string, string> StorableConf { get; set; }
	public void SetStorableConf(string key, string value, bool save = true)
	{
		// Passing save as false lets a caller set several keys and write the file once with a
		// final call.
		StorableConf[key] = value;
		if (save)
		{
			SaveStorableConf();
		}
	}

	public string StorableConfFileName
	{
		// An AppName of "Conv" gives the file name "Conv.cnf".
		get { return Ap.AppName + ".cnf" ; }
	}
	private void SaveStorableConf()
	{
		Storage.Write(StorableConf, StorableConfFileName);
	}

	public static Manager getInstance()
	{
		return ourInstance;
	}

	public string AppName
	{
		get { return Ap.AppName; }
	}

	public int a(int value)
	{
		if (value >= 0)
		{
			return value;
		}
		return -value;
	}
	public int Norm(int value) { return a(value); }


	public EventDelegate EventHandler { get; set; }
	public string AbsPath(string stringValue)
	{
		// A value containing ":\" is treated as already rooted at a drive and returned unchanged.
		// Anything else is joined to path by plain concatenation, with forward slashes turned into
		// backslashes. For example, path "C:\data\" and "in/a.csv" give "C:\data\in\a.csv", so
		// path needs its trailing separator.
		if (stringValue.Contains(":\\"))
		{
			return stringValue;
		}
		return path + stringValue.Replace("/", "\\");
	}

	public void AddInputItem(string s)
	{
		// Duplicate paths are ignored, and the app is notified only for a new item; the InputItems
		// change is raised in both cases.
		if (!InputItems.Contains(s))
		{
			InputItems.Add(s);
			Ap.OnInFileSelectedChanged(this);
		}
		OnPropertyChanged("InputItems");
	}

	public void AppendResultFormat(string format, params string[] obj)
	{
        AppendResult(string.Format(format, obj));
	}
	public void AppendResult(string sb)
	{
        // Text longer than PreviewLength is cut to that length and followed by a note naming the
        // OutFile option. Each call adds the text on a new line after the existing Result.
        if (sb.Length > BaseFileOps.PreviewLength)
        {
            sb = sb.Substring(0, BaseFileOps.PreviewLength) + "\r\n...\r\n\r\n\r\n content is to big for preview... Click on Save button to store complete result " + O("OutFile");
        }
		Result = Result+"\r\n" + sb;
		OnPropertyChanged("Result");
	}

	public void ShowResultNoCheck(string sb)
	{
		// Unlike ShowResult, this skips the profile check, so it neither loads the profile nor
		// adds the demo notice.
		if (sb.Length > BaseFileOps.PreviewLength)
		{
			sb = sb.Substring(0, BaseFileOps.PreviewLength) + "\r\n...\r\n\r\n\r\n content is to big for preview... Click on Save button to store complete result " + O("OutFile");
		}
		Result = sb;
		OnPropertyChanged("Result");
	}

	public void ShowResult(string sb)
	{
	    if (sb.Length > BaseFileOps.PreviewLength)
	    {
	        sb = sb.Substring(0, BaseFileOps.PreviewLength) + "\r\n...\r\n\r\n\r\n content is to big for preview... Click on Save button to store complete result " + O("OutFile");
	    }
	    // Reading Profile here may load or create the profile. Any r other than 5 puts the
	    // partial-processing notice in front of the already-truncated text.
	    if (Profile.r != 5)
	    {
	        sb = "Only ~25% of data processed.Please Unlock to get fully functional app!\r\n" + sb;
	    }
		Result = sb;
		OnPropertyChanged("Result");
	}

	public void ShowGridResult(List<Dictionary<string, string>> t)
	{
	    GridResult = t;

		OnPropertyChanged("GridResult");
	}
	public void Construct(IAp Ap)
	{
		// Order matters: Ap must be assigned before the dictionaries are pulled from it and before
		// ReadStorableConf builds its file name from it.
		this.Ap = Ap;
		this.InputItems = new ObservableCollectionEx<string>()
		;
		this.Opzz = Ap.GetOps();
		SuperHash = Ap.GetHash();
        Viz = Ap.GetViz();


        ReadStorableConf();
	}

	public string Rez(string val, string def = "")
	{
		var ret = def;
		// A missing key returns def, which is "" unless the caller supplies another value.
		if (SuperHash.ContainsKey(val))
		{
			ret = SuperHash[val];
		}
		return ret;
	}

	public int getId()
	{
		lastId++;
		return lastId;
	}

    public bool NoProfile()
    {
        return _profile == null;
    }

	public cProfile Profile
	{
		get
		{
			// On first access the profile is loaded from storage. If nothing loads,
			// CreateNewProfile runs through RunSafe, which raises the Profile change while this
			// getter is still running. If Run throws before it fills newProfile, the exception is
			// handled, _profile stays null, and the next access tries again.
			if (_profile == null)
			{
				_profile = Storage.Load();
				if (_profile == null)
				{
					var h = new CreateNewProfile();
					RunSafe(h);
					_profile = h.newProfile;
				}
			}

			return _profile;
		}
	}

	public bool Expired
	{
		get
		{
			// Expired only when more than five days have passed since StartedOn and r is not 5. A
			// profile started six days ago with r 0 is expired; one with r 5 never expires.
			return DateTime.Now.Subtract(Profile.StartedOn).TotalDays > 5 && Profile.r != 5;
		}
	}

	internal void OpenBuyUrl()
	{
		// UseShellExecute lets the operating system open BuyUrl with its default handler.
		System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Ap.BuyUrl) { UseShellExecute = true });
	}

    ZenreNex.LastForm lastForm;
	public void OpenLastForm()
	{
		// A form that was closed or hidden is replaced by a new one; a visible one is reused and
		// brought to the front.
		if (lastForm == null || !lastForm.IsVisible)
		{
            lastForm = new ZenreNex.LastForm();
		}
		lastForm.Show();
		lastForm.Activate();
	}

	public void SaveProfile(cProfile ret)
	{
		Storage.Save(ret);
	}

    public const string CannotOpenFile = "Cannot open input file because file is being used by other app.\r\nClose any other application  that has this file opened and try again.";
    public const string NoAccess = "No permissions to open input file.\r\nClose any other application that has input file opened.\r\n Then close this application  and do right click on app shortcut and select 'Run As administrator'.";
	public async Task<string> PlayEffect(string id, params string[] z)
	{
		var ret = "";
		//check licence even before play
		var p = Profile;
		// Since % binds tighter than -, the test is p2[1] minus (a(p1[3] - z[3]) % 24). When r is
		// 5 and this is not 97, r is reset to 0 on the in-memory profile only; nothing is saved
		// here.
		if (p.r == 5 && (p.p2[1] - a(p.p1[3] - p.z[3]) % 24) != 97)
		{
			p.r = 0;
		}

		// Effects are dispatched only when a handler is attached and id and z are both non-null;
		// otherwise "" is returned. If the handler throws, the error is logged with code 4 and ""
		// is still returned.
		if (EventHandler != null && z != null && id != null)
		{
			try
			{
				ret = EventHandler(id, z);
			}
			catch (Exception e)
			{
   				await Logger.log( 4, "playeffect " + id + string.Join(" ", z) + e.ToString());
 
			}
		}
		return ret;
	}

	public void HandleExceptionNonAsync(Exception e)
	{
	    // Lets synchronous callers start handling; the caller does not wait for the message or the
	    // log.
	    Task.Run(async () =>
	    {
	        await HandleException(e);
	    });
	}
	public async Task HandleException(Exception e)
	{
		if (e is AssertionException)
		{
			// Assertion failures go to the web log with code 10 and are shown with their own
			// message, opening GoUrl when one is set. They skip the lastError check and the
			// Logger.log call below.
			Logger.LogWeb(10, e.ToString());
            await PlayEffect("msg", ((AssertionException)e).Message);
			if (!string.IsNullOrWhiteSpace(((AssertionException)e).GoUrl))
			{
				await PlayEffect("OpenUrl", ((AssertionException)e).GoUrl);
			}
		}
        else if (e is AggregateException)
        {
            // Each inner exception is handled in turn, so one aggregate can show several messages.
            foreach (var el in (e as AggregateException).InnerExceptions)
            {
                await HandleException(el);
            }

        }
		else
		{
			// errcode stays 4 for unmatched errors and for the XLSX-versus-XLS case. Every other
			// recognized case sets it to 8.
			var errcode = 4;
			var stack = e.ToString();
			// A stack text already in lastError was reported before, so it is neither shown nor
			// logged again.
			if (Logger.lastError.Contains(stack))
			{
				return;
			}
            // Each nested switch on a bool tests one marker substring in the exception text, and
            // only the first match shows its message. Order decides overlaps: "OleDbException
            // (0x80040E4D)" is tested before plain "OleDbException", so the password hint wins
            // over the raw message.
            switch (stack.IndexOf("Office 2007+ XML") >= 0)
			{
				//System.Runtime.InteropServices.COMException (0x80004005): No error message is available. ---> System.FormatException: Could not determine file format of file "".
					case true:
					{
						await PlayEffect("msg",  "This is XLSX file not XLS. Please use Excel convertor.");
						await PlayEffect("OpenUrl", "http://www.cylafen.example/search?q=excel");
						break;
					}
                    case false:
                        {
                            switch (stack.IndexOf("'VFPOLEDB.1'") >= 0)
                            {
                                case true:
                                    {
                                        await PlayEffect("msg",
                                            "FoxPro  driver is not installed, please install it 'For Everyone'  from Microsoft site.\r\nClick Ok to upen Url.");
                                        await PlayEffect("OpenUrl",
                                            "https://www.microsoft.com/en-us/download/details.aspx?id=14839");
                                        errcode = 8;
                                        break;
                                    }
                                case false:
                                    {
                                        switch (stack.IndexOf("System.OutOfMemoryException") >= 0)
                                        {
                                            case true:
                                                {
                                                    await PlayEffect("msg",
                                                        "Not enough memory to complete operation.Try to run this operation on computer with more memory.");

                                                    errcode = 8;
                                                    break;
                                                }
                                            case false:
                                                {
                                                    switch (stack.IndexOf("System.IO.FileNotFoundException") >= 0)
                                                    {
                                                        case true:
                                                            {
                                                                await
                                                                    PlayEffect("msg",
                                                                        "Cannot find incoming file.Please make sure incoming file exists.");

                                                                errcode = 8;
                                                                break;
                                                            }
                                                        case false:
                                                            {
                                                                switch (stack.IndexOf("Access is denied") >= 0 ||
                                                                        stack.IndexOf(
                                                                            "because it is being used by another process.") >= 0 ||
                                                                        stack.IndexOf("System.IO.IOException") >= 0 ||
                                                                        stack.IndexOf("System.IO.FileLoadException") >= 0)
                                                                {
                                                                    case true:
                                                                        {
                                                                            await PlayEffect("msg", CannotOpenFile);

                                                                            errcode = 8;
                                                                            break;
                                                                        }
                                                                    case false:
                                                                        {
                                                                            switch (stack.IndexOf(
                                                                                "System.UnauthorizedAccessException") >= 0)
                                                                            {
                                                                                case true:
                                                                                    {
                                                                                        await PlayEffect("msg", NoAccess);
                                                                                        errcode = 8;
                                                                                        break;
                                                                                    }
                                                                                case false:
                                                                                    {
                                                                                        switch (
                                                                                            stack.IndexOf(
                                                                                                "\\Assets\\eula") >= 0)
                                                                                        {
                                                                                            case true:
                                                                                                {
                                                                                                    await
                                                                                                        PlayEffect("msg",
                                                                                                            "Application cannot run standalone.Please install app.");
                                                                                                    errcode = 8;
                                                                                                    break;
                                                                                                }
                                                                                            case false:
                                                                                                {
                                                                                                    switch (
                                                                                                        stack.IndexOf(
                                                                                                            "End of Central Directory record could not be found") >= 0)
                                                                                                    {
                                                                                                        case true:
                                                                                                            {
                                                                                                                await
                                                                                                                    PlayEffect
                                                                                                                        ("msg",
                                                                                                                            "Invalid format of incoming file.");
                                                                                                                errcode = 8;
                                                                                                                break;
                                                                                                            }
                                                                                                        case false:
                                                                                                            {
                                                                                                                switch (
                                                                                                                    stack.IndexOf(
                                                                                                                        "System.Data.OleDb.OleDbException (0x80040E4D)") >= 0)
                                                                                                                {
                                                                                                                    case true:
                                                                                                                        {
                                                                                                                            await
                                                                                                                                PlayEffect
                                                                                                                                    ("msg",
                                                                                                                                        "Cannot open file.Please specify password if file is password protected.");
                                                                                                                            errcode = 8;
                                                                                                                            break;
                                                                                                                        }
                                                                                                                    case false:
                                                                                                                        {
																																switch (
																																	stack.IndexOf(
																																		"YamlDotNet.Core.") >= 0)
																																{
																																	case true:
																																		{
																																			await
																																				PlayEffect
																																					("msg",
																																						"Incorrect Yaml file: " +
																																						e.Message);
																																			errcode = 8;
																																			break;
																																		}

																																	case false:
																																		{
																																			switch (
																																				stack.IndexOf(
																																					"System.Xml.Schema") >= 0)
																																			{
																																				case true:
																																					{
																																						await
																																							PlayEffect
																																								("msg",
																																									"Incorrect Xsd schema file: " +
																																									e.Message);
																																						errcode = 8;
																																						break;
																																					}


																																				case false:
																																					{

																																						switch (
																																							stack.IndexOf(
																																								"DicomImagingException") >= 0)
																																						{
																																							case true:
																																								{
																																									await
																																										PlayEffect
																																											("msg",
																																												"Dmc has no image inside:" +
																																												e.Message);
																																									errcode = 8;
																																									break;
																																								}
																																							case false:
																																								{
																																									switch (
																																										stack.IndexOf(
																																											"OleDbException") >= 0)
																																									{
																																										case true:
																																											{
																																												await
																																													PlayEffect
																																														("msg",
																																															e.Message);
																																												errcode = 8;
																																												break;
																																											}
																																										case false:
																																											{
																																												switch
																																														(
																																														stack.IndexOf(
																																															"Strict OOXML isn't currently supported") >= 0)
																																												{
																																													case true:
																																														{
																																															await
																																																PlayEffect
																																																	("msg",
																																																		"Invalid Excel format, please Save excel file As \"Excel Workbook (.xlsx)\" not as \"Strict Open XML Spreadsheet(.xlsx)\"");
																																															errcode = 8;
																																															break;
																																														}
																																												}
																																												break;
																																											}
																																									}
																																									break;
																																								}

																																						}

																																						break;
																																					}


																																			}
																																			break;
																																		}
																																}


																                                                    break;
                                                                                                                        }
                                                                                                                }
                                                                                                                break;
                                                                                                            }
                                                                                                    }
                                                                                                    break;
                                                                                                }
                                                                                        }
                                                                                        break;
                                                                                    }
                                                                            }
                                                                            break;
                                                                        }
                                                                }
                                                                break;
                                                            }
                                                    }
                                                    break;
                                                }
                                        }
                                        break;
                                    }
                            }
                            break;
                        }

			}
			// This is reached for every other exception that got past the repeat check, whether or
			// not a message was shown. Outside debug mode, LogWeb adds the stack to lastError, so
			// the same stack is handled once per run.
			await Logger.log(errcode, stack);
		}
	}
	public void RunSafe(IOp op)
	{
		try
		{
			// Exceptions are not rethrown. HandleException is started without being awaited, so
			// RunSafe can return before the message appears. The Profile change is raised only
			// when Run succeeds.
			op.Run(this);
			OnPropertyChanged("Profile");
		}
		catch (Exception e)
		{
			HandleException(e);

		}
	}
	public void RunSafe(UnSafeProcedure s)
	{
		try
		{
			s();
		}
		catch (Exception e)
		{
			HandleException(e);

		}
	}

    public async Task RunSafeAsync(UnSafeProcedureAsync s)
    {
        try
        {
            // Only the delegate is awaited; the exception handling that follows is started without
            // being awaited.
            await s();
        }
        catch (Exception e)
        {
            HandleException(e);
        }
    }


	async public Task MoreApps(string k, string k2)
	{
		string url = "http://www.cylafen.example/";
		var url1 = O<string>(k);
		var url2 = O<string>(k2);
		// The first of the two options that is set and not "*" becomes the search query; if
		// neither qualifies, the bare site address is opened.
		if (!string.IsNullOrWhiteSpace(url1) && url1 != "*")
		{
			url += "search?q=" + url1;
		}
		else if (!string.IsNullOrWhiteSpace(url2) && url2 != "*")
		{
			url += "search?q=" + url2;
		}


		await PlayEffect("OpenUrl", url);
	}



	public event PropertyChangedEventHandler PropertyChanged;

	public void OnPropertyChanged(params string[] propertyNames)
    {
        // Raises one event per name, in the order given; with no subscribers, nothing happens.
        var handler = PropertyChanged;
		if (handler != null)
			foreach (var propertyName in propertyNames)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
    }

	public string Result { get; internal set; }

	public string O(string optionName)
	{
		var ret = "";
		// A missing option gives "", and a stored value that is not a string makes the cast throw.
		if (Opzz.ContainsKey(optionName))
		{
			ret = (string)Opzz[optionName];
		}
		return ret;
	}
	public T O<T>(string optionName)
	{
		T ret;
		ret = default(T);
		// A missing option gives default(T), for example null for string or 0 for int. Unboxing
		// needs the exact stored type, so an int read as long throws.
		if (Opzz.ContainsKey (optionName)) {
			ret = (T)Opzz [optionName];
		}
		return ret;
	}
	public T O<T>(string optionName, T deflt)
	{
		// Works like O<T>, but the caller chooses the fallback returned for a missing option.
		T ret = deflt;
		if (Opzz.ContainsKey(optionName))
		{
			ret = (T)Opzz[optionName];
		}
		return ret;
	}

	public static string DemkoDoc = "This is demo file. Unlock app to get complete documentation.";

	public static string Demko = "\r\nThis is demo file, some data may be replaced with 'DEMO' words, please unlock app to get full data file.\r\n";
	public static string Tiko25 = "\r\nThis is demo file, only part of data has been converted, please unlock app to get full data file.\r\n";
	public static string Tiko25app = "\r\nAttention!!! This app is in demo mode - only part of the  data will be processed.\r\nUnlock app to switch to full mode and process all data.\r\n";
}
public class ObservableCollectionEx<T> : ObservableCollection<T>
{
	public ObservableCollectionEx()
	{
	}

	public ObservableCollectionEx(IEnumerable<T> collection) : base(collection)
	{
	}

	/// <summary>
	/// A Reset change tells bound listeners to re-read the whole collection instead of applying
	/// item-level changes.
	/// </summary>
	public void NotifyReset()
	{
		OnCollectionChanged(
								new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
								System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
	}
}
