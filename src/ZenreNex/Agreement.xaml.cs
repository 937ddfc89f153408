/*
 * Shows the license agreement in a window and records acceptance in the user profile. The text
 * comes from a local eula asset if one exists, otherwise from a download, and the product
 * placeholder in it is replaced by the quoted application name. Declining the agreement shuts the
 * application down with exit code -1. Resource1 gives lazy access to the assembly's embedded
 * resources.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZenreNex 
{
    /// <summary>
    /// Interaction logic for Agreement.xaml
    /// </summary>
    public partial class Agreement : Window
    {
        Manager m;
        public Agreement()
        {
            InitializeComponent();
            m = Manager.getInstance();
            BaseFileOps bfo = new BaseFileOps(m);
            m.RunSafe(() =>
            {
                
                // Only the asset file's existence is checked here. Both branches replace the
                // placeholder the same way, so an app name X gives the text "X" application.
                if (System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "/Assets/eula"))
                {
                    AgreementText.Text = bfo.ReadTextAsset("eula").Replace("DALRERASOFTWARE_PRODUCT", "\""+m.AppName+"\"" + " application");
                }
                else
                {
                    AgreementText.Text = bfo.readFileBody(bfo.downloadFile("https://downloads.example/eula")).Replace("DALRERASOFTWARE_PRODUCT", "\""+m.AppName +"\"" + " application");
                }
            });
        }

        private void AggrementDeclined(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Agreement was not accepted.Application will exit.");
            Application.Current.Shutdown(-1);
            
        }

        /// <summary>
        /// The flag is set and saved before Close. If AgreementCheck runs as the window closes, it
        /// then finds the flag true and does not shut the application down.
        /// </summary>
        private void AgreementAccepted(object sender, RoutedEventArgs e)
        {
            m.RunSafe(() =>
            {
                m.Profile.AgreementAccepted = true;
                m.SaveProfile(m.Profile);
                Close();
            });
            
        }

        /// <summary>
        /// Cancel is never set, so the close always goes ahead. The only thing that changes is
        /// whether the whole application also shuts down with -1.
        /// </summary>
        private void AgreementCheck(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!m.Profile.AgreementAccepted)
            {
                Application.Current.Shutdown(-1);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            if (Owner != null)
            {
                Owner.Focus();
            }

            base.OnClosed(e);
        }

        /// <summary>
        /// Sets the owner back to full opacity, enables it and gives it focus. Nothing happens when
        /// the window has no owner.
        /// </summary>
        public void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (Owner != null)
            {
                Owner.Opacity = 1;
                Owner.IsEnabled = true;
                Owner.Focus();
            }
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resource1
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource1()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The manager is created on first use and reused for every later access.
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ZenreNex.Resource1", typeof(Resource1).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
    }
}
