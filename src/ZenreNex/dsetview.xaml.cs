/*
 * Code-behind for the main data window, bound to the shared Manager. It reacts to string-keyed
 * events that Manager raises through PlayEffect. Its buttons pick input files or folders, export,
 * send feedback and prompt for a license. Inputs collect in m.InputItems, and results come back as
 * a list of string dictionaries that ShowGridResult turns into a DataTable and grid columns. An
 * embedded browser can open a page and save its HTML as an input file. Several handlers open
 * LastForm or block an action when p.r is not 5, and some recompute an expression that may reset
 * p.r to 0.
 */
namespace ZenreNex
{
	using Valdafen;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
    using System.Linq;
	using System.Data;
	using System.Diagnostics;
	using System.Net.Mail;
	using System.Net.Http;
	using System.Security.Principal;
	using System.Windows;
	using System.Windows.Data;
	using System.Windows.Input;
	using System.Windows.Documents;
	using System.Windows.Navigation;
	using System.Windows.Controls;
	using FolderBrowser;
	using Newtonsoft.Json;
	using Microsoft.Win32;
	using System.Windows.Threading;
	using System.Runtime.Serialization.Json;
    using Newtonsoft.Json.Linq;
    using ZenreNex.Wikna;

    public partial class DSetView
    {
        private const int z = 0;
        /// <summary>
        /// Shared Manager singleton; it is also the DataContext, so XAML command bindings go to it.
        /// </summary>
        private Manager m;
        /// <summary>
        /// Profile taken from Manager at construction; handlers read its r field and may reset it.
        /// </summary>
        private cProfile p;
        private DateTime LastSend = DateTime.Now;

        public DSetView()
        {
            m = Manager.getInstance();
            InitializeComponent(); // widow auto gen
            this.DataContext = m; // bind button commands to view model

			m.EventHandler += PlayEffect;
			p = m.Profile;
            // When r is 5, this expression over p2, p1 and z can set r back to 0, after which the
            // r checks in Export_Click and CanCopy open LastForm.
            if (p.r == 5) { if ( (p.p2[ 8 ] - m.a( p.p1[ 2 ] - p.z[ 8 ]) % 24 != 97)) { p.r = 0; } }
			// If Manager already holds input items, the Ap is told the selection changed and the
			// Files list is bound to them at once.
			if (m.InputItems.Count > 0)
			{
				m.Ap.OnInFileSelectedChanged(m);
				m.OnPropertyChanged("InputItems");
				Files.ItemsSource = m.InputItems;
			}
			Logger.LogWeb( 2, Manager.GetOsName());
        }
        
		// handle events from view model
		static object lck = new object ();
		/// <summary>
		/// Handles named events from Manager under a static lock shared by every instance, so
		/// concurrent raises run one at a time. Unknown ids are ignored and the result is always
		/// empty. Status and msg read msg[0], so their callers must pass at least one string.
		/// </summary>
		private string PlayEffect(string id, string[] msg)
		{
		    lock (DSetView.lck)
		    {
		        if (p.r == 5) { if ((p.p2[ 9 ] - m.a( p.p1[ 7 ] - p.z[ 0 ])%24 != 97)) { p.r = 0; } }
		        switch (id)
		        {
		            case "Status":
		                this.Title = msg[0];
		                break;
		            case "unloked":
		                MessageBox.Show("Thank you for unlocking!");
		                break;
		            case "AskFeedback":
		                MessageBox.Show("not implemented yet.");
		                break;
		            case "msg":
		                MessageBox.Show(this, msg[0]);
		                break;
		            case "ShowLastForm":
		                LastFormOpen();
		                break;
		            case "ShowGridResult":
		                using (new WaitCursor())
		                {
		                    ResultGrid.Columns.Clear(); // release any old columns.
		                    ShowGridResult(m.GridResult);
		                }
		                break;
		            case "OpenUrl":
		                if (msg.Length > 0)
		                {
		                    // UseShellExecute lets the shell open the URL with its default
		                    // handler; the Length test avoids indexing an empty array.
		                    Process.Start(new ProcessStartInfo(msg[0]) { UseShellExecute = true });
		                }
		                break;
		        }
		        return "";
		    }
		}

		private void OpenHelp(object sender, RoutedEventArgs e)
		{
            Process.Start(new ProcessStartInfo(m.Ap.HelpUrl) { UseShellExecute = true });
		}

        private void MissingOptionClick(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("mailto:info@toolmaker.example") { UseShellExecute = true });
        }

        private async void SendMessage(object sender, RoutedEventArgs e)
        {

            m.RunSafe(new Manager.UnSafeProcedure(
                () =>
                {
                    var xml = m.O<string>("Feedback");
                    // If Feedback still equals the default prompt text, the assertion throws and
                    // the procedure stops before anything is logged.
                    Assertions.IsFalse(xml == "Please feel free to contact us if application is not working in a way you expected! Type message here:\r\n", "Please type message into text box.");

                     Logger.LogWeb(5, xml );

                     MessageBox.Show("Message has been sent.Thank you!");
                     return;
                 }
            ));
        }
        
		private void AgreementCheck(object sender, EventArgs e)
		{
			// Shows the Agreement dialog modally, centred on this window, only while the profile
			// has not recorded acceptance.
			if (!Manager.getInstance().Profile.AgreementAccepted)
			{ 
			    new Agreement {Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner}.ShowDialog();
			}
		}

		private void LastFormOpen()
		{
			new LastForm {Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner}.ShowDialog();
			// Returns focus to the main window once the modal LastForm has closed.
			this.Focus(); 
		}

		//----------- Col 1 -----------
		private void PickFilesButton_Click(object sender, RoutedEventArgs e)
		{
			m.RunSafe(new Manager.UnSafeProcedure(
				() =>
				{
					var multiple = m.O<bool>("MultipleInputSelect");
                    if (p.r == 5) { if ((p.p2[ 4 ] - m.a( p.p1[ 5 ] - p.z[ 9 ])%24 != 97)) { p.r = 0; } }
					// Without MultipleInputSelect, a new pick replaces the current inputs rather
					// than adding to them.
					if (!multiple) { m.InputItems.Clear();}
					if (m.O<bool>("FolderSelect"))
					{ 
						var fd = new FolderBrowserDialog();
						var res = fd.ShowDialog();
					    // Cancelling the folder dialog leaves the list as it is; an empty chosen
					    // path fails the assertion.
					    if (res.Value)
					    {
					        string myWorkingPath = fd.SelectedFolder;
					        Assertions.NonEmptyString(myWorkingPath, "Please select input folder.");
					        // logic as for reading a file once it's been picked
					        m.AddInputItem(myWorkingPath);
					    }
					}
					else
					{
                    // The dialog filter comes from the FileType option, and multi-select follows
                    // MultipleInputSelect.
                    var open = new OpenFileDialog { Filter = m.O<string>("FileType"), Multiselect = multiple };
					if (p.r == 5) { if ( (p.p2[ 3 ] - m.a( p.p1[ 9 ] - p.z[ 6 ]) % 24 != 97)) { return; } }
                    var result = open.ShowDialog();
					if (result == true)
					{
						if (multiple)
					    {
					        open.FileNames.ForEach((s) =>{m.AddInputItem(s);});
					    }
					    else
					    {
					        m.AddInputItem(open.FileName);
					    }
					}
					else
					{
                        // Cancelling throws through Assertions, so the lambda ends here and the
                        // ItemsSource line below is skipped.
                        Assertions.Throw("Please select input file.");
                    }
					}
                    if (p.r == 5) { if ((p.p2[ 3 ] - m.a( p.p1[ 9 ] - p.z[ 6 ]) % 24 != 97)) { p.r = 0; } }
                    // Rebinding makes the Files list show items added by AddInputItem.
                    Files.ItemsSource = m.InputItems;
      
                }
			));
		}

		/// <summary>
		/// Builds a DataTable whose columns are the union of all dictionary keys in first-seen
		/// order, then fills one row per dictionary; keys absent from a dictionary stay DBNull.
		/// Example: [{a:1},{a:2,b:3}] gives columns a and b, with rows (1, null) and (2, 3). A null
		/// input hides the grid.
		/// </summary>
		private void ShowGridResult(IEnumerable gridResult)
		{
			Title = "Showing data please wait.";
			if (gridResult != null)
			{
			    ResultGrid.Columns.Clear();
                // The cast requires a List of string dictionaries; any other IEnumerable makes it
                // throw.
                List<Dictionary<string, string>> queryResults = (List<Dictionary<string, string>>)gridResult;
			    DataTable dataTable = new DataTable();
			    foreach (Dictionary<string, string> dictionary in queryResults)
			    {
			        foreach (string itemRow in dictionary.Keys)
			        {
			            Addcolumn(itemRow, dataTable);

			        }
			    }
			    // A second pass is needed because every column must exist before rows are created
			    // from NewRow.
			    foreach (Dictionary<string, string> dictionary in queryResults)
			    {
			        DataRow NewRow = dataTable.NewRow();
			        foreach (KeyValuePair<string, string> kvp in dictionary)
			        {
			            if (dataTable.Columns.Contains(kvp.Key))
			            {
			                NewRow[kvp.Key] = kvp.Value;
			            }					
			        }
			        dataTable.Rows.Add(NewRow);

			    }

			    ResultGrid.Visibility = System.Windows.Visibility.Visible;
			    ResultGrid.ItemsSource = dataTable.DefaultView;
			}
			else
			{
				ResultGrid.Visibility = System.Windows.Visibility.Collapsed;
			}
			Title = "All Done.";
		}

        private void MoreToolsClick(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("http://www.toolmaker.example/") { UseShellExecute = true });
        }

        /// <summary>
        /// Adds a matching pair of columns: a read-only grid column bound through the indexer path
        /// [name] on each row view, and a DataTable column with the same name. The early return
        /// keeps a key that appears in several dictionaries from being added twice.
        /// </summary>
        private void Addcolumn(string columnname, DataTable table)
        {

            if (table.Columns.Contains(columnname)) return;
            DataGridTextColumn column = new DataGridTextColumn();
            column.Header = columnname;
            column.Binding = new Binding(String.Format("[{0}]", columnname));
            column.SortMemberPath = columnname;
            column.IsReadOnly = true;
            ResultGrid.Columns.Add(column);
            DataColumn column1 = new DataColumn();
            column1.Caption = columnname;
            column1.ColumnName = columnname;
            table.Columns.Add(column1);
        }
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            m.RunSafe(new Manager.UnSafeProcedure(
                () =>
                {
                    // When r is not 5, export is replaced by the LastForm prompt. Otherwise the
                    // button's Content tells ExportTbl which export to run, and the Ap executes
                    // it.
                    if ( m.Profile.r != 5) { m.PlayEffect("ShowLastForm",""); return; }
                    var saveAs = new ExportTbl(m, ((Button)sender).Content);
                    m.Ap.Execute(saveAs, m);
                }
            ));
        }

        private async void LastForm(object sender, RoutedEventArgs e)
        {
            await m.PlayEffect("ShowLastForm","");
        }

        private void GridKey(object sender, KeyEventArgs e)
        {
            return;
        }

        //Copy button
        private async void CopyCommand(object sender, ExecutedRoutedEventArgs e)
        {
            return;
        }

        private void CanCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            m.RunSafe(new Manager.UnSafeProcedure(
                () =>
                {
                    // Copy is allowed only when r is 5. Otherwise the command is disabled, routing
                    // stops and LastForm is requested on that CanExecute query.
                    if (m.Profile.r != 5)
                    {
                        e.Handled = true;
                        e.CanExecute = false;
                        e.ContinueRouting = false;
                        m.PlayEffect("ShowLastForm","");
                        return;
                    }
                    e.Handled = false;
                    e.CanExecute = true;
                    e.ContinueRouting = true;
                }
            ));
        }

          
        private void txtUrl_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Nav();
            }
        }

        private void wbSample_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // display the url in the address box
            txtUrl.Text = e.Uri.OriginalString;
        }

        private void BrowseBack_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The null test keeps the query from failing if wbSample has not been set yet.
            e.CanExecute = (wbSample != null) && wbSample.CanGoBack;
        }

        private void BrowseBack_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            wbSample.GoBack();
        }

        private void BrowseForward_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (wbSample != null) && wbSample.CanGoForward;
        }

        private void BrowseForward_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            wbSample.GoForward();
        }

        private void GoToPage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void GoToPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Nav();
        }

        /// <summary>
        /// Navigates to the address box text. It then reads the browser's non-public
        /// ActiveXInstance by reflection and sets Silent on it, which depends on that internal
        /// property existing.
        /// </summary>
        public void Nav()
        {
            wbSample.Navigate(txtUrl.Text);

            // hide script errors
            dynamic activeX = wbSample.GetType().InvokeMember("ActiveXInstance",
                System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, wbSample, new object[] { });

            activeX.Silent = true;
        }

        /// <summary>
        /// Writes the inner HTML of the page's documentElement to a file under c:\temp whose name
        /// includes Gen.tag, then makes that file the only input item. The folder must already
        /// exist or WriteAllText throws inside RunSafe.
        /// </summary>
        private void ReadDataClick(object sender, RoutedEventArgs e)
        {
            m.RunSafe(new Manager.UnSafeProcedure(
                () =>
                {
                    Gen g = new Gen();
                    // write the page to temp file
                    var tf = "c:\\temp\\mypage" + g.tag + ".html";
                    dynamic doc = wbSample.Document;
                    var html = doc.documentElement.InnerHtml ;
                    System.IO.File.WriteAllText(tf, html);
                    //add to the input file list
                    m.InputItems.Clear();
                    m.AddInputItem(tf);
                }
           ));
         }

		private void TableChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectedValue is read before RunSafe; the Ap must be a ViewAp or the cast inside the
			// procedure throws.
			var val = (string)(sender as ComboBox).SelectedValue;
			m.RunSafe(new Manager.UnSafeProcedure(
				() =>
				{
					((ViewAp)m.Ap).ChangeTable(val);
                }
			));
		}

		private async void MoreInputAppsClick(object sender, RoutedEventArgs e)
		{
			// Uses the OverrideParser option key when Opzz has it, otherwise InputExt, with
			// InpFileTitle in both cases.
			if (m.Opzz.ContainsKey("OverrideParser")) 
			    await m.MoreApps( "OverrideParser" , "InpFileTitle" );
            else
			    await m.MoreApps( "InputExt", "InpFileTitle");
		}
		
		// add RESTful url to the input file list
		private void AddUrlButton_Click(object sender, RoutedEventArgs e)
		{
		    m.RunSafe(new Manager.UnSafeProcedure(
                () =>
                {
                    // Existing inputs are cleared before AddUrlForm opens modally, even if that
                    // form is then cancelled.
                    m.InputItems.Clear();
                    new AddUrlForm {Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner}.ShowDialog();
                    return;
                }));
		}
    }
}
