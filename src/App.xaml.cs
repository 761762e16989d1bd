using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace AntivirusProject
{
    public partial class App : Application, ISingleInstanceApp
    {
        private const string Unique = "My_garlaRex_Free_Antivirus";

        MainWindow mainWindow;

        void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                bool quickscan = false;
                string quickScanPath = "";
                for (int i = 0; i != e.Args.Length; ++i)
                {
                    // An unquoted path with spaces arrives split into several arguments, so they
                    // are joined with a space; any non-empty result starts a quick scan.
                    quickScanPath += (i > 0 ? " " : "") + e.Args[i];
                }
                if (quickScanPath.Length > 0)
                {
                    mainWindow = new MainWindow(quickScanPath);
                    quickscan = true;
                }
                else
                {
                    mainWindow = new MainWindow();
                }
                mainWindow.Show();
                if (quickscan)
                    mainWindow.WindowState = WindowState.Minimized;
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #region ISingleInstanceApp Members

        bool ISingleInstanceApp.SignalExternalCommandLineArgs(IList<string> args)
        {
            // handle command line args of second instance
            if (args.Count > 1)
            {
                // The first entry is the program itself; the rest are joined as in
                // Application_Startup.
                string filename = String.Join(" ", args.Skip(1));
                if (filename.Length > 0)
                {
                    mainWindow.ScanSelected(filename);
                }
            }
            return true;
        }

        #endregion

        /// <summary>
        /// WPF requires its UI thread to be a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // Only the first instance builds and runs the App; later launches skip it entirely.
            if (SingleInstance<App>.InitializeAsFirstInstance(Unique))
            {
                var application = new App();

                application.InitializeComponent();
                application.Run();

                // Allow single instance code to perform cleanup operations
                SingleInstance<App>.Cleanup();
            }
        }
    }
}
