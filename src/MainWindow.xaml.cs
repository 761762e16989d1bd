using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Windows.Threading;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;



namespace AntivirusProject
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Always stored wrapped in double quotes, and written to PathScan whenever it changes.
        /// </summary>
        public string ScanPath { get; set; }
        /// <summary>
        /// 1 while a scan or update is running, 0 otherwise; Window_Closing and every start path
        /// check these.
        /// </summary>
        private int scanStatus = 0, updateStatus = 0;
        /// <summary>
        /// Placeholder child added to unexpanded nodes so the tree shows an expand arrow;
        /// item_Expanded replaces it with real entries. Because it is null, a node still waiting to
        /// load is the one holding exactly one null child.
        /// </summary>
        private object dummyNode = null;
        private DispatcherTimer timer = new DispatcherTimer();
        private DispatcherTimer timer_update = new DispatcherTimer();
        private ScanProcess objScan = new ScanProcess();
        private RegistryTools regtools = new RegistryTools();
        private System.Windows.Forms.NotifyIcon m_notifyIcon;
        private WindowState m_storedWindowState = WindowState.Normal;
        private const String MenuName = @"Folder\shell\garlaRex Free Antivirus";
        public const String Command = @"Folder\shell\garlaRex Free Antivirus\command";
        private const String MenuNameFile = @"*\shell\garlaRex Free Antivirus";
        public const String CommandFile = @"*\shell\garlaRex Free Antivirus\command";
        /// <summary>
        /// icon_state is shared by both timers and flips between 0 and 1 on each tick. dowithfiles
        /// is 0 to list, 1 to remove, 2 to quarantine infected files.
        /// </summary>
        private int icon_state = 0, dowithfiles = 0;
        private Splash splashDlg = null;
        private Boolean closeSplash = false;

        public MainWindow()
        {
            InitializeComponent();
            ResizeWindow(false);
            //Scan Timer
            timer.Tick += new EventHandler(timer_Tick);
            timer.Interval = new TimeSpan(0, 0, 1);
            //Update Timer
            timer_update.Tick += new EventHandler(timer_update_Tick);
            timer_update.Interval = new TimeSpan(0, 0, 1);
            // Create form with notify icon
            this.m_notifyIcon = new System.Windows.Forms.NotifyIcon();
            this.m_notifyIcon.BalloonTipText = "garlaRex Free Antivirus has been minimised. Click the tray icon to show.";
            this.m_notifyIcon.BalloonTipTitle = "garlaRex Free Antivirus";
            this.m_notifyIcon.Text = "garlaRex Free Antivirus";
            this.m_notifyIcon.Icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("main.ico", UriKind.RelativeOrAbsolute)).Stream);
            this.m_notifyIcon.Click += new EventHandler(m_notifyIcon_Click);
            this.m_notifyIcon.Visible = true;

            // If scan.log is missing or unreadable, the error is only written to the console and
            // the log box stays empty.
            txtScanLog.Text = "";
            try
            {
                String line;
                // Read the file and display it line by line.
                System.IO.TextReader file = new System.IO.StreamReader(regtools.GetMyAppData() + "\\scan.log");
                while ((line = file.ReadLine()) != null)
                {
                    txtScanLog.Text += line + Environment.NewLine;
                }
                file.Close();

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            // Scan stays disabled, with the greyed image, until a drive, folder or file is
            // selected in the tree.
            this.btnScan.IsEnabled = false;
            this.imgScan.Source = new PngBitmapDecoder(new Uri("pack://application:,,,/garlaRex Free Antivirus;component/Images/start_d.png"), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0];
            txtUpdateInfo.Text = "Last Update was do at: " + Convert.ToString(regtools.Read("LastUpdate"));
            imgFinder.Visibility = System.Windows.Visibility.Hidden;

            LoadSettings();
            
        }
        /// <summary>
        /// Starts a scan of the given path straight away; the Explorer menu command passes the
        /// clicked item as the only argument. LoadSettings runs first, so if it started an
        /// automatic update, the raised click finds updateStatus at 1 and the scan is refused with
        /// a message.
        /// </summary>
        public MainWindow(string value)
        {
            InitializeComponent();
            ResizeWindow(false);
            //Scan Timer
            timer.Tick += new EventHandler(timer_Tick);
            timer.Interval = new TimeSpan(0, 0, 1);
            //Update Timer
            timer_update.Tick += new EventHandler(timer_update_Tick);
            timer_update.Interval = new TimeSpan(0, 0, 1);
            
            LoadSettings();
            // Create form with notify icon
            this.m_notifyIcon = new System.Windows.Forms.NotifyIcon();
            this.m_notifyIcon.BalloonTipText = "garlaRex Free Antivirus has been minimised. Click the tray icon to show.";
            this.m_notifyIcon.BalloonTipTitle = "garlaRex Free Antivirus";
            this.m_notifyIcon.Text = "garlaRex Free Antivirus";
            this.m_notifyIcon.Icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("main.ico", UriKind.RelativeOrAbsolute)).Stream);
            this.m_notifyIcon.Click += new EventHandler(m_notifyIcon_Click);
            this.m_notifyIcon.Visible = true;

            txtScanLog.Text = "";
            try
            {
                String line;
                // Read the file and display it line by line.
                System.IO.TextReader file = new System.IO.StreamReader(regtools.GetMyAppData() + "\\scan.log");
                while ((line = file.ReadLine()) != null)
                {
                    txtScanLog.Text += line + Environment.NewLine;
                }
                file.Close();

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            txtUpdateInfo.Text = "Last Update was do at: " + Convert.ToString(regtools.Read("LastUpdate"));
            
            this.ScanPath = "\"" + value + "\"";
            regtools.Write("PathScan", this.ScanPath);
            // A raised Click also starts the ScanAnimation storyboard, since the window's
            // EventTrigger listens for the routed event, not for mouse input.
            this.btnScan.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Each drive starts with a placeholder child; its folders are read only when the drive
            // is expanded.
            foreach (string s in System.IO.Directory.GetLogicalDrives())
            {
                TreeViewItem item = new TreeViewItem();
                item.Header = s;
                item.Tag = s;
                item.FontWeight = FontWeights.Normal;
                item.Items.Add(dummyNode);
                item.Expanded += new RoutedEventHandler(item_Expanded);
                foldersItem.Items.Add(item);
            }
        }

        /// <summary>
        /// Minimising hides the window, leaving only the tray icon to bring it back. Any other
        /// state is remembered, so m_notifyIcon_Click restores it rather than always Normal.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {

                this.Hide();

                if (this.m_notifyIcon != null)
                    this.m_notifyIcon.ShowBalloonTip(2000);
            }
            else
                m_storedWindowState = WindowState;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // cleanup
            this.m_notifyIcon.Dispose();
            this.m_notifyIcon = null;
            if (this.objScan != null)
            {
                this.objScan.StopScan();
                this.objScan.StopUpdate();
                this.objScan = null;
            }
            this.timer = null;
            this.timer_update = null;

            if (this.splashDlg != null)
            {
                this.splashDlg.Close();
                this.splashDlg = null;
            }
        }

        /// <summary>
        /// Closing is refused while either status is 1.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (scanStatus == 1 || updateStatus == 1)
            {
                MessageBox.Show("Please wait until the scan/update process is over.", "garlaRex Free Antivirus", MessageBoxButton.OK, MessageBoxImage.Error);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Shows the update splash modally on the first activation only. The flag is set before
        /// ShowDialog because that call blocks, and the window is activated again when the dialog
        /// closes, which must not reopen it.
        /// </summary>
        private void CustomWindow_Activated(object sender, EventArgs e)
        {
            if (this.splashDlg != null && !this.closeSplash)
            {
                this.closeSplash = true;
                this.splashDlg.ShowDialog();
            }
        }
        private void m_notifyIcon_Click(object sender, EventArgs e)
        {
            this.Show();
            WindowState = m_storedWindowState;
        }
        
        /// <summary>
        /// Blinks the tray icon once a second during an update. Any state other than 0 or 1 falls
        /// back to the main icon and resets to 0.
        /// </summary>
        private void timer_update_Tick(object sender, EventArgs e)
        {
                this.m_notifyIcon.Icon.Dispose();
                switch (icon_state)
                {
                    case 0:
                        this.m_notifyIcon.Icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("update_icon.ico", UriKind.RelativeOrAbsolute)).Stream);
                        icon_state = 1;
                        break;
                    case 1:
                        this.m_notifyIcon.Icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("main.ico", UriKind.RelativeOrAbsolute)).Stream);
                        icon_state = 0;
                        break;
                    default:
                        this.m_notifyIcon.Icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("main.ico", UriKind.RelativeOrAbsolute)).Stream);
                        icon_state = 0;
                        break;
                }
        }
        /// <summary>
        /// Same blinking for a scan, using the scan icon.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            this.m_notifyIcon.Icon.Dispose();
            switch (icon_state)
            {
                case 0:
                    this.m_notifyIcon.Icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("scan_icon.ico", UriKind.RelativeOrAbsolute)).Stream);
                    icon_state = 1;
                    break;
                case 1:
                    this.m_notifyIcon.Icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("main.ico", UriKind.RelativeOrAbsolute)).Stream);
                    icon_state = 0;
                    break;
                default:
                    this.m_notifyIcon.Icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("main.ico", UriKind.RelativeOrAbsolute)).Stream);
                    icon_state = 0;
                    break;
            }
        }
        /// <summary>
        /// 500 pixels while a scan or update runs, 430 when idle, matching the Height set in the
        /// XAML.
        /// </summary>
        private void ResizeWindow(bool normalView)
        {
            if (normalView)
                this.Height = 500;
            else
                this.Height = 430;
        }
        private void btnScan_Click(object sender, RoutedEventArgs e)
        {
            txtScanLog.Text = "";
            if (scanStatus == 0)
            {
                // Inside this branch scanStatus is 0, so only a running update blocks a new scan
                // here.
                if (scanStatus == 1 || updateStatus == 1)
                {
                    MessageBox.Show("Please wait until the scan/update process is over.", "garlaRex Free Antivirus", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                imgFinder.Source = new PngBitmapDecoder(new Uri("pack://application:,,,/garlaRex Free Antivirus;component/Images/finder.png"), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0];
                imgFinder.Visibility = System.Windows.Visibility.Visible;
                // Handlers are attached to the new process object before StartScan runs, so they
                // are in place for its first output line and its exit.
                objScan = new ScanProcess();
                WriteEventProcessScan();
                this.imgScan.Source = new PngBitmapDecoder(new Uri("pack://application:,,,/garlaRex Free Antivirus;component/Images/stop.png"), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0];
                scanStatus = 1;
                this.timer.Start();
                objScan.StartScan();
                
                ResizeWindow(true);
            }
            else
            {
                imgFinder.Visibility = System.Windows.Visibility.Hidden;
                this.timer.Stop();
                // After stopping, the handlers are removed and the object is dropped, so
                // Window_Closed finds objScan null and does not stop it again.
                objScan.StopScan();
                this.m_notifyIcon.Icon.Dispose();
                this.m_notifyIcon.Icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("main.ico", UriKind.RelativeOrAbsolute)).Stream);
                icon_state = 0;
                this.imgScan.Source = new PngBitmapDecoder(new Uri("pack://application:,,,/garlaRex Free Antivirus;component/Images/start.png"), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0];
                scanStatus = 0;
                DeleteEventProcessScan();
                this.objScan = null;
                txtScanLog.Text = "Scan Aborted!";
                txtScanInfo.Text = "Scan Aborted!";
                ResizeWindow(false);
            }


        }
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            txtUpdateLog.Text = "";
            if (updateStatus == 0)
            {
                // Inside this branch updateStatus is 0, so only a running scan blocks a new update
                // here.
                if (scanStatus == 1 || updateStatus == 1)
                {
                    MessageBox.Show("Please wait until the scan/update process is over.", "garlaRex Free Antivirus", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                imgFinder.Source = new PngBitmapDecoder(new Uri("pack://application:,,,/garlaRex Free Antivirus;component/Images/update_virus.png"), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0];
                imgFinder.Visibility = System.Windows.Visibility.Visible;
                objScan = new ScanProcess();
                WriteEventProcessUpdate();
                objScan.StartUpdate();
                this.timer_update.Start();
                this.imgUpdate.Source = new PngBitmapDecoder(new Uri("pack://application:,,,/garlaRex Free Antivirus;component/Images/stop.png"), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0];
                updateStatus = 1;
                ResizeWindow(true);
            }
            else
            {
                imgFinder.Visibility = System.Windows.Visibility.Hidden;
                this.timer_update.Stop();
                objScan.StopUpdate();
                this.m_notifyIcon.Icon.Dispose();
                this.m_notifyIcon.Icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("main.ico", UriKind.RelativeOrAbsolute)).Stream);
                icon_state = 0;
                this.imgUpdate.Source = new PngBitmapDecoder(new Uri("pack://application:,,,/garlaRex Free Antivirus;component/Images/start.png"), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0];
                updateStatus = 0;
                DeleteEventProcessUpdate();
                this.objScan = null;
                txtUpdateLog.Text = "Update Aborted!";
                ResizeWindow(false);
            }


        }
        private void btnFolder_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fd = new System.Windows.Forms.FolderBrowserDialog();
            fd.Description = "Select Quarantine Folder";
            if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The assignment sets the text box and stores the same path in one step.
                regtools.Write("MoveFilesTo", txtQuarantine.Text = fd.SelectedPath);
            }
        }
        /// <summary>
        /// Rebuilds the full path by walking from the selected node up to the tree root and putting
        /// each header in front. Drive headers such as "C:\" already end in a backslash, so no
        /// separator is added after them. Selecting notepad.exe under Windows under C:\ gives
        /// C:\Windows\notepad.exe, which is then wrapped in double quotes and stored as PathScan.
        /// </summary>
        void foldersItem_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem item = ((TreeView)sender).SelectedItem as TreeViewItem;
            if (item == null)
                return;
            ScanPath = "";
            string str = "";
            string sep = "";
            while (true)
            {
                str = item.Header.ToString();
                if (str.Contains("\\"))
                    sep = "";
                ScanPath = str + sep + ScanPath;
                if (item.Parent.GetType().Equals(typeof(TreeView)))
                    break;
                item = (TreeViewItem)item.Parent;
                sep = "\\";
            }
            ScanPath = "\"" + ScanPath + "\"";
            regtools.Write("PathScan", ScanPath);
            this.btnScan.IsEnabled = true;
            if (this.scanStatus == 0)
                this.imgScan.Source = new PngBitmapDecoder(new Uri("pack://application:,,,/garlaRex Free Antivirus;component/Images/start.png"), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0];
        }
        /// <summary>
        /// Loads a node's children on its first expansion only, recognised by the single
        /// placeholder child. Subfolders get their own placeholder so they can expand later; files
        /// get none and stay leaves. If listing fails, for example on an unreadable folder or an
        /// empty drive, the exception is swallowed and the node stays empty, because the
        /// placeholder was already cleared.
        /// </summary>
        void item_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)sender;
            if (item.Items.Count == 1 && item.Items[0] == dummyNode)
            {
                item.Items.Clear();
                try
                {
                    foreach (string s in System.IO.Directory.GetDirectories(item.Tag.ToString()))
                    {
                        TreeViewItem newitem = new TreeViewItem();
                        newitem.Header = s.Substring(s.LastIndexOf("\\") + 1);
                        newitem.Tag = s;
                        newitem.FontWeight = FontWeights.Normal;
                        newitem.Items.Add(dummyNode);
                        newitem.Expanded += new RoutedEventHandler(item_Expanded);
                        item.Items.Add(newitem);
                    }
                    foreach (string s in System.IO.Directory.GetFiles(item.Tag.ToString()))
                    {
                        TreeViewItem newitem = new TreeViewItem();
                        newitem.Header = s.Substring(s.LastIndexOf("\\") + 1);
                        newitem.Tag = s;
                        newitem.FontWeight = FontWeights.Normal;
                        item.Items.Add(newitem);
                    }
                }
                catch (Exception) { }
            }
        }
        /// <summary>
        /// Each radio handler stores its choice and enables the quarantine folder controls only for
        /// option 2.
        /// </summary>
        private void radioList_Checked(object sender, RoutedEventArgs e)
        {
            regtools.Write("DoWithFiles", dowithfiles = 0);
            GBInfectedFileElement(false);
        }

        private void radioRemove_Checked(object sender, RoutedEventArgs e)
        {
            regtools.Write("DoWithFiles", dowithfiles = 1);
            GBInfectedFileElement(false);
        }

        private void radioMove_Checked(object sender, RoutedEventArgs e)
        {
            regtools.Write("DoWithFiles", dowithfiles = 2);
            GBInfectedFileElement(true);
        }
        private void GBInfectedFileElement(bool value)
        {
            txtQuarantine.IsEnabled = value;
            btnFolder.IsEnabled = value;
        }
        /// <summary>
        /// Reads every setting from the registry and mirrors it into the controls. Setting
        /// IsChecked or Text here raises the same Checked and TextChanged handlers the user
        /// triggers, so those handlers write the value back. An unknown DoWithFiles value therefore
        /// ends up stored as 0.
        /// </summary>
        private void LoadSettings()
        {
            // Convert turns a null value into 0, so a missing setting reads as "only list" here
            // and as unchecked for the boxes below.
            dowithfiles = Convert.ToInt16(regtools.Read("DoWithFiles"));
            switch (dowithfiles)
            {
                case 0:
                    radioList.IsChecked = true;
                    GBInfectedFileElement(false);
                    break;
                case 1:
                    radioRemove.IsChecked = true;
                    GBInfectedFileElement(false);
                    break;
                case 2:
                    radioMove.IsChecked = true;
                    GBInfectedFileElement(true);
                    break;
                default:
                    GBInfectedFileElement(false);
                    radioList.IsChecked = true;
                    break;
            }
            String path = Convert.ToString(regtools.Read("MoveFilesTo"));
            // An empty value falls back to a Quarantine folder under the application data path,
            // which is then saved.
            if (path.Length == 0)
                regtools.Write("MoveFilesTo", txtQuarantine.Text = regtools.GetMyAppData() + "\\Quarantine");
            else
                txtQuarantine.Text = path;
            //Recursiv
            int checkvalue = Convert.ToInt16(regtools.Read("ScanRecursivity"));
            if (checkvalue == 1)
                checkRecursiv.IsChecked = true;
            //TempFile
            checkvalue = Convert.ToInt16(regtools.Read("TempFiles"));
            if (checkvalue == 1)
                checkTempFile.IsChecked = true;
            //After Day
            checkvalue = Convert.ToInt32(regtools.Read("AfterDay"));
            // Values below 1, including a missing value read as 0, are shown as 1, and the
            // TextChanged handler then stores that 1.
            if (checkvalue < 1)
                txtDay.Text = "1";
            else
                txtDay.Text = checkvalue.ToString();
            //update
            checkvalue = Convert.ToInt16(regtools.Read("AutoUpdate"));
            // A null value converts to DateTime.MinValue, so with no recorded update the automatic
            // update is always due.
            DateTime lastupdate = Convert.ToDateTime(regtools.Read("LastUpdate"));
            if (checkvalue == 1)
            {
                checkUpdate.IsChecked = true;
                checkvalue = Convert.ToInt32(regtools.Read("AfterDay"));
                // The test is strictly greater: with AfterDay at 3, an update 3.5 days old
                // triggers a new one, but one exactly 3 days old does not.
                if (DateTime.Now.Subtract(lastupdate).TotalDays > checkvalue)
                {

                    
                    // The splash is only created here. CustomWindow_Activated shows it once, and
                    // ClamProcess_Exited_Update closes it.
                    splashDlg = new Splash();
                    this.tabControl1.SelectedIndex = 1;
                    
                    this.btnUpdate.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    
                }
            }
            //explorer
            checkvalue = Convert.ToInt16(regtools.Read("MenuExplorer"));
            if (checkvalue == 1)
                checkMenu.IsChecked = true;

            // Runs last; with help.rtf missing the help tab stays empty.
            if (File.Exists(regtools.GetMyAppData() + "\\help.rtf"))
                LoadFile(regtools.GetMyAppData() + "\\help.rtf", richTextHelp);
        }



        /// <summary>
        /// Registers or removes the Explorer verb under HKEY_CLASSES_ROOT: Folder\shell covers
        /// folders and *\shell covers every file type. The command quotes both the executable path
        /// and %1, so paths with spaces arrive as one argument. If writing there fails, the
        /// checkbox and MenuExplorer are reset to off.
        /// </summary>
        private void checkMenu_Click(object sender, RoutedEventArgs e)
        {
            if (checkMenu.IsChecked == true)
            {
                Microsoft.Win32.RegistryKey hk = null;
                Microsoft.Win32.RegistryKey hk2 = null;
                try
                {
                    hk = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(MenuName);
                    if (hk != null)
                    {
                        hk.SetValue("", "Scan with garlaRex Free Antivirus!");
                        // ",0" selects the first icon resource in the executable.
                        hk.SetValue("Icon", System.Windows.Forms.Application.ExecutablePath + ",0");
                    }
                    hk2 = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(Command);
                    if (hk2 != null)
                    {
                        hk2.SetValue("", "\"" + System.Windows.Forms.Application.ExecutablePath + "\" \"%1\"");
                    }

                    if (hk != null)
                        hk.Close();
                    if (hk2 != null)
                        hk2.Close();
                    hk = null;
                    hk2 = null;
                    hk = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(MenuNameFile);
                    if (hk != null)
                    {
                        hk.SetValue("", "Scan with garlaRex Free Antivirus!");
                        hk.SetValue("Icon", System.Windows.Forms.Application.ExecutablePath + ",0");
                    }
                    hk2 = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(CommandFile);
                    if (hk2 != null)
                    {
                        hk2.SetValue("", "\"" + System.Windows.Forms.Application.ExecutablePath + "\" \"%1\"");
                    }
                    
                    regtools.Write("MenuExplorer", 1);
                }
                catch (Exception exe)
                {
                    MessageBox.Show(exe.Message, "garlaRex Free Antivirus", MessageBoxButton.OK, MessageBoxImage.Error);
                    regtools.Write("MenuExplorer", 0);
                    checkMenu.IsChecked = false;
                }
                finally
                {
                    if (hk != null)
                        hk.Close();
                    if (hk2 != null)
                        hk2.Close();

                }
            }
            else
            {
                // Each command key is deleted before its parent because DeleteSubKey throws on a
                // key that still has subkeys. On failure the checkbox and the MenuExplorer flag
                // are set back to on.
                try
                {
                    Microsoft.Win32.RegistryKey hk = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(Command);
                    if (hk != null)
                    {
                        hk.Close();
                        Microsoft.Win32.Registry.ClassesRoot.DeleteSubKey(Command);
                    }
                    hk = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(MenuName);
                    if (hk != null)
                    {
                        hk.Close();
                        Microsoft.Win32.Registry.ClassesRoot.DeleteSubKey(MenuName);
                    }

                    hk = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(CommandFile);
                    if (hk != null)
                    {
                        hk.Close();
                        Microsoft.Win32.Registry.ClassesRoot.DeleteSubKey(CommandFile);
                    }
                    hk = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(MenuNameFile);
                    if (hk != null)
                    {
                        hk.Close();
                        Microsoft.Win32.Registry.ClassesRoot.DeleteSubKey(MenuNameFile);
                    }
                    regtools.Write("MenuExplorer", 0);
                }
                catch (Exception exe)
                {
                    MessageBox.Show(exe.Message, "garlaRex Free Antivirus", MessageBoxButton.OK, MessageBoxImage.Error);
                    checkMenu.IsChecked = true;
                    regtools.Write("MenuExplorer", 1);
                }
            }
        }
        private void checkUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (checkUpdate.IsChecked == true)
            {
                regtools.Write("AutoUpdate", 1);
                txtDay.IsEnabled = true;
            }
            else
            {
                regtools.Write("AutoUpdate", 0);
                txtDay.IsEnabled = false;
            }

        }
        private void checkRecursiv_Click(object sender, RoutedEventArgs e)
        {
            if (checkRecursiv.IsChecked == true)
                regtools.Write("ScanRecursivity", 1);
            else
                regtools.Write("ScanRecursivity", 0);
        }

        private void checkTempFile_Click(object sender, RoutedEventArgs e)
        {
            if (checkTempFile.IsChecked == true)
                regtools.Write("TempFiles", 1);
            else
                regtools.Write("TempFiles",  0);
        }
        /// <summary>
        /// Stores the update interval in days. Empty, non-numeric or overflowing text ("", "abc",
        /// "99999999999") and values below 1 are all stored as 1.
        /// </summary>
        private void txtDay_TextChanged(object sender, TextChangedEventArgs e)
        {
            int value;
            try
            {
                if (Convert.ToInt32(txtDay.Text) < 1)
                {
                    value = 1;
                }
                else
                {
                    value = Convert.ToInt32(txtDay.Text);
                }
            }
            catch (Exception)
            {
                value = 1;
            }

            regtools.Write("AfterDay", value);
        }
        private void txtDay_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }

        /// <summary>
        /// The pattern matches any run of non-digits, so only text made entirely of digits gets
        /// through.
        /// </summary>
        private static bool IsTextAllowed(string text)
        {
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }
        /// <summary>
        /// If starting the link through the shell throws, it retries with Internet Explorer.
        /// </summary>
        private void HomeSite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.scanner-home.example");
            }
            catch (Exception)
            {
                System.Diagnostics.Process.Start(new ProcessStartInfo("iexplore", "http://www.scanner-home.example"));
            }
        }
        private static void LoadFile(string filename, RichTextBox richTextBox)
        {
            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentNullException();
            }

            if (!File.Exists(filename))
            {
                throw new FileNotFoundException();
            }

            using (FileStream fs = File.OpenRead(filename))
            {
                
                TextRange tr = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
                tr.Load(fs, DataFormats.Rtf);
            }
        }
        /// <summary>
        /// Refused while a scan or update runs. The button is enabled first because it starts
        /// disabled until something is selected in the tree.
        /// </summary>
        public void ScanSelected(string path)
        {
            if (scanStatus == 1 || updateStatus == 1)
            {
                MessageBox.Show("Please wait until the scan/update process is over.", "garlaRex Free Antivirus", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            this.ScanPath = "\"" + path + "\"";
            regtools.Write("PathScan", this.ScanPath);
            this.btnScan.IsEnabled = true;
            this.btnScan.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            this.tabControl1.SelectedIndex = 0;
        }
        public void WriteEventProcessScan()
        {
            objScan.ClamProcess.OutputDataReceived += new DataReceivedEventHandler(ClamProcess_OutputDataReceived);
            objScan.ClamProcess.Exited += new EventHandler(ClamProcess_Exited);
        }
        /// <summary>
        /// Removing a new delegate instance works because delegates compare equal by target and
        /// method. This must run against the same objScan the handlers were added to, before it is
        /// set to null.
        /// </summary>
        public void DeleteEventProcessScan()
        {
            objScan.ClamProcess.OutputDataReceived -= new DataReceivedEventHandler(ClamProcess_OutputDataReceived);
            objScan.ClamProcess.Exited -= new EventHandler(ClamProcess_Exited);
        }
        /// <summary>
        /// Process.Exited normally arrives on a thread-pool thread, so the Invoke branch is the
        /// usual path, and Invoke waits until the UI update finishes. The log box was cleared when
        /// the scan started, so scan.log is appended to an empty box, and then the Log tab (index
        /// 3) is shown.
        /// </summary>
        private void ClamProcess_Exited(object sender, EventArgs e)
        {
            if (this.txtScanInfo.Dispatcher.CheckAccess())
            {
                txtScanInfo.Text = "Completed!";
                ResizeWindow(false);
                return;
            }
            this.txtScanInfo.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
            {
                txtScanInfo.Text = "Completed!";
                try
                {
                    String line;
                    // Read the file and display it line by line.
                    System.IO.TextReader file = new System.IO.StreamReader(regtools.GetMyAppData() + "\\scan.log");
                    while ((line = file.ReadLine()) != null)
                    {
                        txtScanLog.Text += line + Environment.NewLine;
                    }
                    file.Close();

                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
                imgFinder.Visibility = System.Windows.Visibility.Hidden;
                this.timer.Stop();
                this.m_notifyIcon.Icon.Dispose();
                this.m_notifyIcon.Icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("main.ico", UriKind.RelativeOrAbsolute)).Stream);
                icon_state = 0;
                this.imgScan.Source = new PngBitmapDecoder(new Uri("pack://application:,,,/garlaRex Free Antivirus;component/Images/start.png"), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0];
                scanStatus = 0;
                this.objScan = null;
                this.tabControl1.SelectedIndex = 3;
                ResizeWindow(false);

            }));
        }
        /// <summary>
        /// Shows only the latest output line. e.Data is null once the output stream closes, which
        /// leaves the box empty.
        /// </summary>
        private void ClamProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (this.txtScanInfo.Dispatcher.CheckAccess())
            {
                this.txtScanInfo.Text = e.Data;
                return;
            }
            this.txtScanInfo.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
            {
                txtScanInfo.Text = e.Data;

            }));
        }

        public void WriteEventProcessUpdate()
        {
            objScan.ClamProcess.OutputDataReceived += new DataReceivedEventHandler(ClamProcess_OutputDataReceived_Update);
            objScan.ClamProcess.Exited += new EventHandler(ClamProcess_Exited_Update);
        }
        public void DeleteEventProcessUpdate()
        {
            objScan.ClamProcess.OutputDataReceived -= new DataReceivedEventHandler(ClamProcess_OutputDataReceived_Update);
            objScan.ClamProcess.Exited -= new EventHandler(ClamProcess_Exited_Update);
        }
        /// <summary>
        /// Records LastUpdate as now whenever the update process exits, whatever its outcome, so
        /// the next automatic update is counted from this moment.
        /// </summary>
        private void ClamProcess_Exited_Update(object sender, EventArgs e)
        {
            if (this.txtScanInfo.Dispatcher.CheckAccess())
            {
                txtScanInfo.Text = "Completed!";

                ResizeWindow(false);
                return;
            }
            this.txtScanInfo.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
            {
                 
                if (this.splashDlg != null)
                {
                    this.splashDlg.Close();
                    this.splashDlg = null;
                }

                txtUpdateInfo.Text = "Last Update was do at: " + DateTime.Now;
                regtools.Write("LastUpdate", DateTime.Now);
                    try
                    {
                        String line;
                        // Read the file and display it line by line.
                        System.IO.TextReader file = new System.IO.StreamReader(regtools.GetMyAppData() + "\\update.log");
                        while ((line = file.ReadLine()) != null)
                        {
                            if (line.Contains("ClamAV"))
                                line = line.Replace("ClamAV", "garlaRex Free Antivirus");
                            txtUpdateLog.Text += line + Environment.NewLine;
                        }
                        file.Close();

                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                    imgFinder.Visibility = System.Windows.Visibility.Hidden;
                    this.timer_update.Stop();
                    this.m_notifyIcon.Icon.Dispose();
                    this.m_notifyIcon.Icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("main.ico", UriKind.RelativeOrAbsolute)).Stream);
                    icon_state = 0;
                    this.imgUpdate.Source = new PngBitmapDecoder(new Uri("pack://application:,,,/garlaRex Free Antivirus;component/Images/start.png"), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0];
                    updateStatus = 0;
                    this.objScan = null;
                    ResizeWindow(false);

            }));
        }
        /// <summary>
        /// e.Data is null at the end of output, hence the check before Contains. The engine name in
        /// each line is replaced before display.
        /// </summary>
        private void ClamProcess_OutputDataReceived_Update(object sender, DataReceivedEventArgs e)
        {
            String line = e.Data;
            if (line != null)
            {
                if (line.Contains("ClamAV"))
                    line = line.Replace("ClamAV", "garlaRex Free Antivirus");
            }
            if (txtUpdateLog.Dispatcher.CheckAccess())
            {
                txtUpdateLog.Text = line;
                return;
            }
            this.txtUpdateLog.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
            {

                this.txtUpdateLog.Text = line;
            }));
        }


    }
}
