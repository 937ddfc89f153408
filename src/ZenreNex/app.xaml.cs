/*
 * Starts the application. The constructor sends every unhandled dispatcher exception to the shared
 * Manager. Startup registers the OleDb provider, builds the Ap through Apz.CreateAp and hands it
 * to Manager.Construct. It then opens windows or runs the console path with the command-line
 * arguments.
 */
namespace ZenreNex
{
	using System;
	using System.Windows;
	using System.Windows.Threading;

    /// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
        public App ()
		{
			DispatcherUnhandledException += App_DispatcherUnhandledException;
        }

		private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			Manager.getInstance().HandleException(e.Exception);
			// Marking the exception handled keeps the dispatcher from ending the application after
			// Manager has dealt with it.
			e.Handled = true;
		}

        private void Application_Startup(object sender, StartupEventArgs e)
		{
			var m = Manager.getInstance();
			// .NET has no machine-wide provider list: OleDbOps.ReadTablesList finds OleDb by name.
			System.Data.Common.DbProviderFactories.RegisterFactory("System.Data.OleDb", System.Data.OleDb.OleDbFactory.Instance);

		    m.Ap = Apz.CreateAp(m);
		    m.Construct(m.Ap);
		    // ShowUI decides from the startup arguments whether to open windows; false selects the
		    // console run instead.
		    if (m.Ap.ShowUI(e.Args))
		    {
		        m.RunSafe(new Manager.UnSafeProcedure(
		            () =>
		            {
		                new System.Windows.SplashScreen("splash.png").Show(true);
		            }));
		        m.Ap.MainWindow().Show();
		    }
		    else
		    {
		        try
		        {
                    m.Ap.RunConsole(e.Args);


		        }
                catch (AssertionException oe)
		        {
		            Console.Out.WriteLine(oe.ToString());
		        }
		        catch (Exception oe)
		        {
		            m.HandleException(oe);
		        }

		    }
		}
    }

}
