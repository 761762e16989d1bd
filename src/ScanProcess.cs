using System;
using System.Diagnostics;
using System.IO;

namespace AntivirusProject
{
    /// <summary>
    /// Runs ClamAV's clamscan or freshclam, found beside the program or on PATH. ClamProcess exists
    /// from construction on, so that MainWindow can attach its handlers before a Start call.
    /// </summary>
    public class ScanProcess
    {
        public Process ClamProcess = new Process();
        private RegistryTools regtools = new RegistryTools();

        public ScanProcess()
        {
            this.ClamProcess.StartInfo.UseShellExecute = false;
            this.ClamProcess.StartInfo.RedirectStandardOutput = true;
            this.ClamProcess.StartInfo.CreateNoWindow = true;
            this.ClamProcess.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Scans PathScan, and the temp folder when TempFiles is 1, as the settings say, into
        /// scan.log, with the signatures in the database folder that the update fills.
        /// </summary>
        public void StartScan()
        {
            string data = this.regtools.GetMyAppData();
            string arguments = Quote(Convert.ToString(this.regtools.Read("PathScan")).Trim('"'));
            if (Convert.ToInt32(this.regtools.Read("TempFiles")) == 1)
                arguments += " " + Quote(Path.GetTempPath());
            if (Convert.ToInt32(this.regtools.Read("ScanRecursivity")) == 1)
                arguments += " -r";
            switch (Convert.ToInt32(this.regtools.Read("DoWithFiles")))
            {
                case 1:
                    arguments += " --remove";
                    break;
                case 2:
                    string quarantine = Convert.ToString(this.regtools.Read("MoveFilesTo"));
                    Directory.CreateDirectory(quarantine);
                    arguments += " --move=" + Quote(quarantine);
                    break;
            }
            arguments += " --log=" + Quote(Path.Combine(data, "scan.log")) + " --database=" + Quote(Path.Combine(data, "database"));
            this.Start("clamscan", arguments);
        }

        /// <summary>
        /// Fills the database folder with freshclam, configured by freshclam.conf, into update.log.
        /// </summary>
        public void StartUpdate()
        {
            string data = this.regtools.GetMyAppData();
            this.Start("freshclam", "--datadir=" + Quote(Path.Combine(data, "database")) + " --log=" + Quote(Path.Combine(data, "update.log")) + " --config-file=" + Quote(Path.Combine(data, "freshclam.conf")));
        }

        /// <summary>
        /// Ends the running program; does nothing when it never started or has already exited.
        /// </summary>
        public void StopScan()
        {
            try
            {
                if (!this.ClamProcess.HasExited)
                    this.ClamProcess.Kill();
            }
            catch (InvalidOperationException)
            {
                // No process was ever started on this object.
            }
        }

        public void StopUpdate()
        {
            this.StopScan();
        }

        private void Start(string program, string arguments)
        {
            this.ClamProcess.StartInfo.FileName = program;
            this.ClamProcess.StartInfo.Arguments = arguments;
            this.ClamProcess.Start();
            this.ClamProcess.BeginOutputReadLine();
        }

        /// <summary>
        /// Wraps a path in double quotes. A trailing backslash, as in C:\, is doubled, since a
        /// backslash before the closing quote would escape it.
        /// </summary>
        private static string Quote(string path)
        {
            return "\"" + path + (path.EndsWith("\\") ? "\\" : "") + "\"";
        }
    }
}
