/*
 * Dialog that checks entered license text and email and, on success, marks the shared profile as
 * unlocked. Submit stores both fields in the profile, sets r to 5, passes the profile to
 * Reestrator.Na and saves it. It then raises the unloked event, which DSetView answers with a
 * thank-you box. Close_Click instead closes the dialog and runs an export named from the txtP1n
 * text.
 */
namespace ZenreNex
{
    using System;
    using System.Windows;
    using System.Diagnostics;


    public partial class LastForm
    {
        /// <summary>
        /// Messages shown when the field assertions in Submit_Click fail.
        /// </summary>
        public const string a = "Please make sure Email and License entered!";
        public const string i = "Entered License is invalid.Please make sure you have entered exact as in order email.";
        private Manager man;
        
        public LastForm()
        {
            man = Manager.getInstance();
            InitializeComponent();
        }
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
            String outputname = txtP1n.Text.Trim();
            // Capitalises the first letter and lowers the rest: " cSV " becomes "Csv", giving the
            // export name "Save as Csv". The trimmed text must not be empty, or indexing [0]
            // throws.
            outputname = outputname[0].ToString().ToUpper() + outputname.Substring(1).ToLower();
            outputname = "Save as " + outputname;
            ExportTbl saveAs = new ExportTbl(man,outputname);
            man.Ap.Execute(saveAs, man);
        }
        private void Submit_Click(object sender, RoutedEventArgs e)
        {

            man.RunSafe(new Manager.UnSafeProcedure(
                () =>
                {
                    var mail = txtP1n.Text.Trim();
                    var p1n = txtMail.Text.Trim();
                    // Both fields must be non-empty. The txtP1n value must have no @ past its
                    // first character and must pass Za4ita.p, or RunSafe stops before the profile
                    // changes.
                    Assertions.AllNonEmptyString(LastForm.a, new object[]
                    {
                        p1n,
                        mail
                    });
                    // does the license look like it's actually an eMail address?
                    Assertions.IsFalse(mail.LastIndexOf("@") > 0, "It looks like email entered into license field.");
                    // does the license look real, if not exit with warning
                    Assertions.IsTrue(new Za4ita().p(mail), LastForm.i);
                    Reestrator reestrator = new Reestrator();
                    cProfile profile = man.Profile;
                    profile.mylo = txtMail.Text.Trim();
                    profile.p1n = txtP1n.Text.Trim();
                    // r equal to 5 is the value DSetView checks before it allows export and copy.
                    profile.r = 5;
                    reestrator.Na(profile);
                    man.SaveProfile(profile);
                    man.PlayEffect("unloked", "");
                    // web log
                    Logger.LogWeb(7, "unlocked");
                    // The dialog closes only after every check has passed and the profile has been
                    // saved.
                    Close();
                }
            ));
        }

        private void OpenForgotUrl(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("http://www.toolmaker.example/p/contacts.html") { UseShellExecute = true });
        }

        private void OpenLicenseUrl(object sender, RoutedEventArgs e)
        {
            man.OpenBuyUrl();
        }

    }
}
