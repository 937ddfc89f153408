// Stand-in for the FolderBrowser library (a WPF folder-picker dialog, not served by any registry):
// a thin wrapper over WPF's own Microsoft.Win32.OpenFolderDialog with the members the callers use
// (BaseAp.OutFolder, MainWindow.FileSelected, DSetView.PickFilesButton_Click). WPF: Windows only.
namespace FolderBrowser
{
    using System.Windows;
    using Microsoft.Win32;

    public class FolderBrowserDialog
    {
        public Window Owner { get; set; }

        /// <summary>
        /// Kept for the callers; the system folder dialog places itself.
        /// </summary>
        public WindowStartupLocation WindowStartupLocation { get; set; }

        public string SelectedFolder { get; private set; }

        /// <summary>
        /// True when a folder was chosen (SelectedFolder is set), false when cancelled.
        /// </summary>
        public bool? ShowDialog()
        {
            var dialog = new OpenFolderDialog();
            bool? result = Owner != null ? dialog.ShowDialog(Owner) : dialog.ShowDialog();
            if (result == true)
            {
                SelectedFolder = dialog.FolderName;
            }
            return result;
        }
    }
}
