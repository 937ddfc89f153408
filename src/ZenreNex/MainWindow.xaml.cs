/*
 * Drives the main window of a multi-step tool. The constructor binds the window to the shared
 * Manager singleton, subscribes PlayEffect to its events and keeps its profile in p. The click
 * handlers switch tabs, gather input paths and URLs into m.InputItems through file, folder and
 * OPML dialogs, and call m.Ap.RunSafe to fill the result grid. Settings are read with m.O and
 * written to the m.Opzz dictionary, followed by OnPropertyChanged so bound controls refresh. Many
 * handlers repeat a check built from p.r and values in p.p1, p.p2 and p.z, which either returns
 * early or sets p.r to 0.
 */
using Valdafen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;

namespace ZenreNex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Shared Manager instance; it is also the DataContext, so XAML bindings resolve against
        /// it.
        /// </summary>
        Manager m;
        /// <summary>
        /// Profile object captured once in the constructor; handlers using p keep working on that
        /// same object.
        /// </summary>
        cProfile p;
        const int z = 0;
        /// <summary>
        /// Serializes the bodies of PlayEffect so two events never run their switch at the same
        /// time.
        /// </summary>
        static readonly object lck = new object();
        DateTime LastSend = DateTime.Now;
        /// <summary>
        /// Prefix to which DownloadTemplate appends the configured template name.
        /// </summary>
        private const string github_samples = "http://samples.example/f1/Test/Test/Samples/";

        public MainWindow()
        {
            // Fetched before InitializeComponent so the later DataContext assignment and the event
            // subscription have an instance to use.
            m = Manager.getInstance();
            InitializeComponent();
            this.DataContext = m;
            // From here on, events raised through m.EventHandler are routed to PlayEffect with an
            // id and its arguments.
            m.EventHandler += PlayEffect;
            p = m.Profile;
            // Because % binds tighter than -, this computes p.p2[8] - (m.a(p.p1[2] - p.z[8]) %
            // 24); when p.r is 5 and the result differs from 97, p.r is reset to 0. The same
            // pattern recurs below with other indexes.
            if(p.r==5 && (p.p2[8] - m.a(p.p1[2] - p.z[8]) % 24) != 97)
            {
                p.r = 0;
            }
            Logger.LogWeb(2, Manager.GetOsName());
            // The Files list shows m.InputItems, which the handlers below add to and clear.
            Files.ItemsSource = m.InputItems;
        }

        /// <summary>
        /// Acts on a Manager event: id selects the action and msg carries its arguments. The whole
        /// body runs through m.RunSafe under lck, and the method returns an empty string whatever
        /// id it receives.
        /// </summary>
        private string PlayEffect(string id,string[] msg)
        {
           
                m.RunSafe(() =>
                {
                   lock(lck)
                   {
                    if(p.r==5 && (p.p2[9] - m.a(p.p1[7] - p.z[0]) % 24) != 97)
                     {
                        p.r = 0;
                     }
                    switch(id)
                    {
                        // Ids are matched as exact strings, so this case fires only if the raiser
                        // passes this exact spelling.
                        case "unloked":
                            {
                                MessageBox.Show("Thank you for unlocking! \r\n Please re-start application for changes to take effect.");
                                break;
                            }
                        case "AskFeedback":
                            {
                                MessageBox.Show("not implemented yet.");
                                break;
                            }
                            
                        case "msg":
                            {
                                // An empty argument array is logged instead of shown, so an empty
                                // message never produces a blank dialog.
                                if(msg.Length >0)
                                  MessageBox.Show(this,msg[0]);
                                else
                                  Logger.LogWeb(5, "aaa empty message to show");
                                break;
                            }  

                        case "ShowLastForm":
                            {
                                LastFormOpen();
                                break;
                            }

                        case "OpenUrl":
                            {
                                if (msg.Length > 0)
                                {
                                    // UseShellExecute is needed so the URL opens in its registered
                                    // handler rather than being started as an executable.
                                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(msg[0]) { UseShellExecute = true });
                                }
                                break;
                            }
                            

                            case "Status":
                                {

                                    // Pushes the text update onto the window's dispatcher, so a
                                    // Status event can be raised from a non-UI thread.
                                    this.Dispatcher.Invoke(DispatcherPriority.Background,new Action(() =>
                                    {
                                        txtStatus.Text = msg[0];
                                    }));
                                    
                                    break;
                                }
                        // Unknown ids are ignored without an error.
                        default:{ break;}
                    }
                   }
                });
                return "";
        }

        /// <summary>
        /// Lets the window be dragged with the left button. Any other button only puts a hint in
        /// the status bar, and when the check fails the press is ignored.
        /// </summary>
        void TopMouseDown(object sender, MouseButtonEventArgs e)
        {
            if(p.r == 5 && (p.p2[0] - m.a(p.p1[1] - p.z[5]) % 24) != 97 ) return;

            if( e.ChangedButton == MouseButton.Left )
                      this.DragMove();
            else
                      txtStatus.Text ="Use left mouse button to drag window.";
        }

        void CloseApp(object sender, RoutedEventArgs e)
        {
            // If the check fails, the click returns and the application keeps running.
            if(p.r == 5 && (p.p2[1] - m.a(p.p1[3] - p.z[3]) % 24) != 97 ) return;
            Application.Current.Shutdown();
        }
        
        void OpenLastForm(object sender, RoutedEventArgs e)
        {
             LastFormOpen();
        }
        
        /// <summary>
        /// Shared by PlayEffect, OpenLastForm and Save; the form is modal and centred over this
        /// window.
        /// </summary>
        void LastFormOpen()
        {
             LastForm form = new LastForm();
             form.Owner = this;
             form.WindowStartupLocation = WindowStartupLocation.CenterOwner;
             form.ShowDialog();
        } 

       

        /// <summary>
        /// The Step handlers select tabs 0, 1 and 2. BeginInvoke queues the change to run after the
        /// current click has finished processing.
        /// </summary>
        private void Step1_Click(object sender, RoutedEventArgs e)
        {
            if(p.r == 5 && (p.p2[7] - m.a(p.p1[8] - p.z[7]) % 24) != 97 ) p.r = 0;
            this.Dispatcher.BeginInvoke(new Action(()=>{
                tabControl.SelectedIndex = 0;
            }));
        }

        private void Step2_Click(object sender, RoutedEventArgs e)
        {
            if(p.r == 5 && (p.p2[6] - m.a(p.p1[6] - p.z[2]) % 24) != 97 ) p.r = 0;
            this.Dispatcher.BeginInvoke(new Action(()=>{
                tabControl.SelectedIndex = 1;
            }));
        }

        private void Step3_Click(object sender, RoutedEventArgs e)
        {
            if(p.r == 5 && (p.p2[5] - m.a(p.p1[0] - p.z[4]) % 24) != 97 ) p.r = 0;
            this.Dispatcher.BeginInvoke(new Action(()=>{
                tabControl.SelectedIndex = 2;
            }));
        }

        private void Review(object sender, RoutedEventArgs e)
        {
        }

        private void NoEmail(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Moves to the tab named by the clicked button's CommandParameter; for example, a
        /// parameter of "2" selects the third tab.
        /// </summary>
        private void NextClick(object sender, RoutedEventArgs e)
        {
            m.RunSafe(() =>
                {
                    if (p.r == 5 && (p.p2[2] - m.a(p.p1[4] - p.z[1]) % 24) != 97) return;
                    // This assumes the original source is a Button with a numeric parameter;
                    // otherwise the cast or int.Parse throws inside m.RunSafe.
                    int indx = int.Parse(((Button)e.OriginalSource).CommandParameter.ToString());

                    this.Dispatcher.BeginInvoke(new Action(()=>{
                        tabControl.SelectedIndex = indx;
                    }));

                        if (p.r == 5 && (p.p2[5] - m.a(p.p1[0] - p.z[4]) % 24) != 97) 
                                       return;
                
                });
        }

        /// <summary>
        /// Opens a sample input file in the browser. The "Template" option names the file, so a
        /// value such as "a.csv" opens github_samples followed by "a.csv".
        /// </summary>
        private void DownloadTemplate(object sender, RoutedEventArgs e)
        {
            string t = m.O<string>("Template");
            // With no template configured, a general examples page opens instead and the case is
            // logged.
            if (string.IsNullOrEmpty(t))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://www.vendor.example/2020/07/input-file-examples.html") { UseShellExecute = true });
                Logger.LogWeb(5, "Empty template url");
                return;
            }
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(github_samples+t) { UseShellExecute = true });
            Logger.LogWeb(5, "example downloaded"+t);
        }

        /// <summary>
        /// Collects input for the run. "MultipleInputSelect" decides whether the new choice adds to
        /// or replaces m.InputItems, and "FolderSelect" picks a folder browser instead of a file
        /// dialog.
        /// </summary>
        private async Task FileSelected()
        {
            Boolean multiple = m.O<bool>("MultipleInputSelect");
            if(p.r == 5 && (p.p2[4] - m.a(p.p1[5] - p.z[9]) % 24) != 97 ) p.r = 0;
            // The list is cleared before any dialog opens, so in single-select mode a cancelled
            // dialog still leaves it empty.
            if (!multiple) m.InputItems.Clear();
            if (m.O<bool>("FolderSelect"))
            {
                FolderBrowser.FolderBrowserDialog dialog = new FolderBrowser.FolderBrowserDialog();
                dialog.Owner = this;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                Boolean? result = dialog.ShowDialog();
                if (result.Value)
                {
                    String folder = dialog.SelectedFolder;
                    Assertions.NonEmptyString(folder, "Please select input folder.");
                    // Remembers the chosen folder under "InitialDirectory" before it is added as
                    // an input item.
                    m.Opzz["InitialDirectory"] = folder;
                    m.AddInputItem(folder);
                }

            }
            else
            {
                var dlg = new OpenFileDialog();
                // The "FileType" option must be a valid filter string such as "Text
                // (*.txt)|*.txt".
                dlg.Filter = m.O<String>("FileType");
                
                dlg.Multiselect = multiple;
                if(p.r == 5 && (p.p2[3] - m.a(p.p1[9] - p.z[6]) % 24) != 97 ) return;
                Boolean? result = dlg.ShowDialog();
                if (result.HasValue && result.Value == true)
                {
                    if (multiple)
                    {
                        // Each selected file is passed to m.AddInputItem in the order the dialog
                        // returns them.
                        dlg.FileNames.ForEach(s => { m.AddInputItem(s); });
                    }
                    else
                    {
                        m.AddInputItem(dlg.FileName);
                    }
                }
                else
                {
                    // Cancelling the file dialog raises an assertion, while cancelling the folder
                    // browser just adds nothing.
                    Assertions.Throw("Please select input file.");
                }
            }
            if(p.r == 5 && (p.p2[3] - m.a(p.p1[9] - p.z[6]) % 24) != 97 ) p.r = 0;
            // Re-assigning ItemsSource and clearing the status shows the updated list without a
            // leftover message.
            Files.ItemsSource = m.InputItems;

            txtStatus.Text = "";
        }

        private async void PickFilesButton_Click(object sender, RoutedEventArgs e)
        {
            // Hands FileSelected to m.RunSafeAsync rather than calling it directly.
            m.RunSafeAsync(FileSelected);
        }

        private void MoreToolsClick(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("http://www.vendor.example/") { UseShellExecute = true });
        }

        private void MissingOptionClick(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("mailto:info@vendor.example") { UseShellExecute = true });
        }

        private void Analyze(object sender, RoutedEventArgs e)
        {
            // Analyze passes true and Run passes false to m.Ap.RunSafe; both then render whatever
            // m.GridResult holds.
            m.Ap.RunSafe(m, true);
            ShowGridResult(m.GridResult);
        }

        private void ContactDeveloper(object sender, RoutedEventArgs e)
        {
        }

        private void Run(object sender, RoutedEventArgs e)
        {
            // Run only proceeds if the check passes.
            if(p.r == 5 && (p.p2[4] - m.a(p.p1[5] - p.z[9]) % 24) != 97 ) 
                return;
           m.Ap.RunSafe(m, false);
           ShowGridResult(m.GridResult);
        }

        /// <summary>
        /// Renders rows of key/value pairs in ResultGrid, and a null result hides the grid. A
        /// non-null value must be a List&lt;Dictionary&lt;string,string&gt;&gt; or the cast throws,
        /// and an empty list fails the assertion.
        /// </summary>
        private void ShowGridResult(IEnumerable gridResult)
        {
            if (gridResult != null)
            {
                var data = (List<Dictionary<string, string>>)gridResult;
                Assertions.IsTrue(data.Count > 0, "No data converted from input files.");
                DataTable dataTable = new DataTable();
                ResultGrid.Columns.Clear();
                //Add all columns first
                data.ForEach(x =>
                {
                    x.Keys.ForEach(y =>
                    {
                        Addcolumn(y, dataTable);
                    });
                });
                // The second pass fills one DataRow per dictionary; keys missing from a dictionary
                // leave that cell empty.
                data.ForEach(x =>
                {
                    DataRow dataRow = dataTable.NewRow();
                    x.ForEach(y =>
                    {
                        if (dataTable.Columns.Contains(y.Key))
                        {
                            dataRow[y.Key] = y.Value;
                        }
                    });
                    dataTable.Rows.Add(dataRow);
                });
                ResultGrid.Visibility = Visibility.Visible;
                ResultGrid.ItemsSource = dataTable.DefaultView;
            }
            else
            {
                ResultGrid.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Keeps the DataGrid columns and the DataTable columns in step. The table check also
        /// prevents a duplicate grid column.
        /// </summary>
        void Addcolumn(String columnname, DataTable table)
        {
            if (!table.Columns.Contains(columnname))
            {
                DataGridTextColumn column = new DataGridTextColumn();

                column.Header = columnname;
                // The "[name]" path indexes the DataRowView by column name, which is why the
                // DataTable column must carry the same name.
                column.Binding = new Binding(String.Format("[{0}]", columnname));
                column.SortMemberPath = columnname;
                column.IsReadOnly = true;
                ResultGrid.Columns.Add(column);
                DataColumn column2 = new DataColumn();
                column2.Caption = columnname;
                column2.ColumnName = columnname;
                table.Columns.Add(column2);
            }
        }

        private void OpenHelp(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Shows the agreement modally while it is not accepted. Afterwards, a profile r above 0
        /// sets "UnlockText" and raises the Opzz change. The profile is read fresh from the
        /// singleton each time rather than through p.
        /// </summary>
        private void AgreementCheck(Object sender, EventArgs e)
        {
            m.RunSafe(() =>
            {
                if (!Manager.getInstance().Profile.AgreementAccepted)
                {
                    Agreement ag = new Agreement();
                    ag.Owner = this;
                    ag.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    ag.ShowDialog();
                }
                if (Manager.getInstance().Profile.r > 0)
                {
                    m.Opzz["UnlockText"] = "unlocked";
                    m.OnPropertyChanged(new []{"Opzz"});
                }
            }
           );
        }

        private void Save(object sender, RoutedEventArgs e)
        {
            m.RunSafe(() =>
            {
                // When p.r is not 5, Save only opens LastForm. Otherwise it calls m.Ap.RunSafe
                // with false and, unlike Run, does not refresh the grid.
                if(m.Profile.r != 5)
                {
                    LastFormOpen();
                }
                else
                {
                    m.Ap.RunSafe(m, false);
                }

            });
        }

        private async void SendMessage(object sender, RoutedEventArgs e)
        {
            m.RunSafe(() =>
            {
               string t = m.O<string>("Feedback");
               // Rejects the unedited default prompt; the comparison is exact, including the
               // trailing CRLF, so any change to the text passes.
               Assertions.IsFalse(t=="Please feel free to contact us if application is not working in a way you expected! Type message here:\r\n","Please type message into text box.");

               // The message text is logged at level 5 and then confirmed to the user.
               Logger.LogWeb(5, t);
                MessageBox.Show("Message has been sent.Thank you!");
            });
        }

        private void SelectExistingFile(object sender, RoutedEventArgs e)
        {
           m.RunSafe(() =>
           {
            OpenFileDialog dlg = new OpenFileDialog();
            // Uses the "OutFile" filter and stores the chosen path under both "FileforInjection"
            // and "FileForInjectionName" before notifying bindings.
            dlg.Filter = m.O<String>("OutFile");
            Boolean? result = dlg.ShowDialog();
            if (result.HasValue && result.Value == true)
            {
                String path = dlg.FileName;
                m.Opzz["FileforInjection"] = path;
                m.Opzz["FileForInjectionName"] = path;
                m.OnPropertyChanged(new[] { "Opzz" });
            }
            else
            {
                Assertions.Throw("Please select input file.");
            }
           });
        }

        /// <summary>
        /// Clears the input list and the column choices ("CheckCols", "Cols"), notifies bindings,
        /// then calls m.Ap.ClearInputItems.
        /// </summary>
        private void ClearSelection(object sender, RoutedEventArgs e)
        {
            m.InputItems.Clear();
            m.Opzz.Remove("CheckCols");
            m.Opzz.Remove("Cols");
            m.OnPropertyChanged(new[] { "Opzz" });
            m.Ap.ClearInputItems();
        }

        private void AddUrlButton_Click(object sender, RoutedEventArgs e)
        {
            ZenreNex.Wikna.AddUrlForm dialog = new ZenreNex.Wikna.AddUrlForm();
            dialog.Owner = this;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.ShowDialog();
        }

        /// <summary>
        /// Reads one or more OPML files with the parser chosen by ParserFactory and merges their
        /// tables into one Dset. Non-blank "xmlUrl" values are added to m.InputItems once each, so
        /// a URL found in two files appears once.
        /// </summary>
        private async void ImportOpmlButton_Click(object sender, RoutedEventArgs e)
        {
            m.RunSafe(() =>
            {
                var dlg = new OpenFileDialog();
                dlg.Filter = "Opml file (*.opml)|*.opml";

                dlg.Multiselect = true;
                if (p.r == 5 && (p.p2[3] - m.a(p.p1[9] - p.z[6]) % 24) != 97) return;
                Boolean? result = dlg.ShowDialog();
                if (result.HasValue && result.Value == true)
                {
                    ParserFactory parser = new ParserFactory(m);
                    Dset dataset = new Dset();
                    foreach (var item in dlg.FileNames)
                    {
                        dataset.Add(parser.CreateParser(item).GetData(item));
                    }
                    foreach (var tbl in dataset.tables)
                    {
                        foreach (var row in tbl.data)
                        {
                            if (row.ContainsKey("xmlUrl"))
                            {
                                var url = row["xmlUrl"];
                                if (!String.IsNullOrWhiteSpace(url))
                                {
                                    if (!m.InputItems.Contains(url))
                                    {
                                        m.InputItems.Add(url);
                                    }
                                }
                            }
                        }
                    }

                }
                else
                {
                    // Cancelling the dialog raises an assertion inside m.RunSafe.
                    Assertions.Throw("Please select input opml file.");
                }
                if (p.r == 5 && (p.p2[3] - m.a(p.p1[9] - p.z[6]) % 24) != 97) p.r = 0;
                Files.ItemsSource = m.InputItems;
            });
            // After the list is built, the InputItems change and m.Ap.OnInFileSelectedChanged run
            // on a thread-pool thread.
            await Task.Run(() =>
            {
                m.OnPropertyChanged(new[] { "InputItems" });
                m.Ap.OnInFileSelectedChanged(m);
            });
        }

        /// <summary>
        /// Requires "CheckCols" to exist, which only holds after input has been loaded. It marks
        /// every entry selected, and NotifyReset makes bound views redraw the changed items.
        /// </summary>
        private void SelectAllChecks(object sender, RoutedEventArgs e)
        {
            m.RunSafe(() => {
                Assertions.IsTrue(m.Opzz.ContainsKey("CheckCols"), PleaseSelectInputFile);
                var checkCols = (ObservableCollectionEx<CheckCols>)m.Opzz["CheckCols"];
                checkCols.ForEach(t => { t.IsSelected = true; });
                checkCols.NotifyReset();
                // Writing the same collection back and raising the Opzz change makes bindings on
                // Opzz refresh as well.
                m.Opzz["CheckCols"] = checkCols;
                m.OnPropertyChanged(new[] { "Opzz" });
            });
        }
        /// <summary>
        /// Shared assertion text for the select and deselect handlers.
        /// </summary>
        public const string PleaseSelectInputFile = "Select and add input file first!";
        /// <summary>
        /// Mirror of SelectAllChecks, setting every IsSelected to false.
        /// </summary>
        private void DeselectAllChecks(object sender, RoutedEventArgs e)
        {
            m.RunSafe(() =>
            {
                Assertions.IsTrue(m.Opzz.ContainsKey("CheckCols"), PleaseSelectInputFile);
                var checkCols = (ObservableCollectionEx<CheckCols>)m.Opzz["CheckCols"];
                checkCols.ForEach(t => { t.IsSelected = false; });
                checkCols.NotifyReset();
                m.Opzz["CheckCols"] = checkCols;
                m.OnPropertyChanged(new[] { "Opzz" });
            });
        }

        private async void MoreInputAppsClick(object sender, RoutedEventArgs e)
        {
            // The two MoreApps handlers differ only in the option keys they pass: input extension
            // and title, or output extension and title.
            await m.MoreApps("InputExt", "InpFileTitle");
        }

        private async void MoreOutputAppsClick(object sender, RoutedEventArgs e)
        {
            await m.MoreApps("OutputExt", "OutFileTitle");
        }

        /// <summary>
        /// Moves to tab 3 through the dispatcher and logs the click at level 4, with a check
        /// guarding each step.
        /// </summary>
        private void Lame_Click(object sender, RoutedEventArgs e)
        {
            m.RunSafe(() =>
            {
                if(p.r == 5 && (p.p2[2] - m.a(p.p1[4] - p.z[1]) % 24) != 97 ) return;

                this.Dispatcher.BeginInvoke(new Action(()=>{
                    tabControl.SelectedIndex = 3;
                }));

                if(p.r == 5 && (p.p2[5] - m.a(p.p1[0] - p.z[4]) % 24) != 97 ) return;
                Logger.LogWeb(4,"Lame");

            });
        }

        private void MoreApps_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Builds the path of places.sqlite inside the folder returned by g.ReadFirefoxProfile,
        /// copies it to a temporary location and adds the copy's path, not the original, as an
        /// input item.
        /// </summary>
        private void FindPlacesSqliteButton_Click(object sender, RoutedEventArgs e)
        {
            m.RunSafe(() =>
            {
                Gen g = new Gen();
                String placesFile = g.ReadFirefoxProfile() + "\\places.sqlite";
                BaseFileOps fileOps = new BaseFileOps();
                String file = fileOps.CopyFileToTemp(placesFile);
                m.AddInputItem(file);
                
            });
        }
        
    }
}
