namespace ZenreNex.Wikna
{
    using System.Windows;

    /// <summary>
    /// Modal Add-URL dialog opened by DSetView and MainWindow. The entered URL becomes an input
    /// item, as a picked file does; Cancel adds nothing.
    /// </summary>
    public partial class AddUrlForm : Window
    {
        private Manager m;

        public AddUrlForm()
        {
            m = Manager.getInstance();
            InitializeComponent();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            m.RunSafe(new Manager.UnSafeProcedure(
                () =>
                {
                    var url = txtUrl.Text.Trim();
                    // An empty entry is turned into a user-facing assertion, not added as an input.
                    Assertions.NonEmptyString(url, "Please enter URL.");
                    m.AddInputItem(url);
                    // Setting DialogResult closes the modal window.
                    DialogResult = true;
                }));
        }
    }
}
