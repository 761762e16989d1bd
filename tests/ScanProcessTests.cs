using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace AntivirusProject.Tests
{
    /// <summary>
    /// Drives Debian's clamscan and freshclam through ScanProcess as MainWindow does: settings
    /// written through RegistryTools, handlers attached, then Start.
    /// </summary>
    public class ScanProcessTests : IDisposable
    {
        private const string Infection = "GARLAREX-TEST-INFECTED";
        private RegistryTools regtools = new RegistryTools();
        private string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private string data;
        private string signature;

        public ScanProcessTests()
        {
            this.data = this.regtools.GetMyAppData();
            Directory.CreateDirectory(this.folder);
            this.signature = Path.Combine(this.folder, "garlarex.ndb");
            File.WriteAllText(this.signature, "Garlarex.Test:0:*:" + BitConverter.ToString(Encoding.ASCII.GetBytes(Infection)).Replace("-", "") + "\n");
            File.Copy(this.signature, Path.Combine(Directory.CreateDirectory(Path.Combine(this.data, "database")).FullName, "garlarex.ndb"), true);
            this.regtools.Write("TempFiles", 0);
        }

        public void Dispose()
        {
            Directory.Delete(this.folder, true);
        }

        /// <summary>
        /// Stand-in for ClamAV's servers, which can't be reached here: freshclam.conf is replaced
        /// for the run by one that brings the signature file from this machine.
        /// </summary>
        [Fact]
        public void UpdateBringsTheSignatureThatTheScanFinds()
        {
            string database = Path.Combine(this.data, "database");
            if (Directory.Exists(database))
                Directory.Delete(database, true);
            File.Delete(Path.Combine(this.data, "update.log"));
            string conf = Path.Combine(this.data, "freshclam.conf");
            string shipped = File.ReadAllText(conf);
            File.WriteAllText(conf, "DatabaseOwner " + Environment.UserName + "\nDatabaseMirror localhost\nExcludeDatabase main\nExcludeDatabase daily\nExcludeDatabase bytecode\nDatabaseCustomURL file://" + this.signature + "\n");
            List<string> lines;
            try
            {
                lines = this.Run(scan => scan.StartUpdate());
            }
            finally
            {
                File.WriteAllText(conf, shipped);
            }
            Assert.NotEmpty(lines);
            Assert.True(File.Exists(Path.Combine(database, "garlarex.ndb")));
            Assert.Contains("garlarex.ndb updated", File.ReadAllText(Path.Combine(this.data, "update.log")));

            string infected = this.Write("infected.txt", Infection);
            Assert.Contains(infected + ": Garlarex.Test.UNOFFICIAL FOUND", this.Scan(this.folder, 0, 0));
        }

        [Fact]
        public void ScanListsRemovesOrMovesAsTheSettingsSay()
        {
            string infected = this.Write("infected.txt", Infection);
            string nested = this.Write(Path.Combine("sub", "infected.txt"), Infection);
            string clean = this.Write("clean.txt", "clean");

            string log = this.Scan(this.folder + Path.DirectorySeparatorChar, 0, 0);
            Assert.Contains(infected + ": Garlarex.Test.UNOFFICIAL FOUND", log);
            Assert.DoesNotContain(clean + ": Garlarex", log);
            Assert.DoesNotContain(nested, log);
            Assert.True(File.Exists(infected));

            log = this.Scan(this.folder, 1, 1);
            Assert.Contains(nested + ": Garlarex.Test.UNOFFICIAL FOUND", log);
            Assert.False(File.Exists(infected));
            Assert.False(File.Exists(nested));
            Assert.True(File.Exists(clean));

            this.Write("infected.txt", Infection);
            string quarantine = Path.Combine(this.folder, "Quarantine");
            this.regtools.Write("MoveFilesTo", quarantine);
            this.Scan(this.folder, 0, 2);
            Assert.False(File.Exists(infected));
            Assert.True(File.Exists(Path.Combine(quarantine, "infected.txt")));
        }

        [Fact]
        public void StopEndsARunningScanAndIgnoresAnIdleOne()
        {
            this.regtools.Write("PathScan", "\"/usr\"");
            this.regtools.Write("ScanRecursivity", 1);
            this.regtools.Write("DoWithFiles", 0);
            ScanProcess scan = new ScanProcess();
            scan.StartScan();
            Thread.Sleep(1000);
            Assert.False(scan.ClamProcess.HasExited);
            scan.StopScan();
            Assert.True(scan.ClamProcess.WaitForExit(10000));

            ScanProcess idle = new ScanProcess();
            idle.StopScan();
        }

        private string Write(string name, string text)
        {
            string path = Path.Combine(this.folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Scans the path with the given settings and gives back scan.log.
        /// </summary>
        private string Scan(string path, int recursivity, int doWithFiles)
        {
            this.regtools.Write("PathScan", "\"" + path + "\"");
            this.regtools.Write("ScanRecursivity", recursivity);
            this.regtools.Write("DoWithFiles", doWithFiles);
            string log = Path.Combine(this.data, "scan.log");
            File.Delete(log);
            this.Run(scan => scan.StartScan());
            return File.ReadAllText(log);
        }

        /// <summary>
        /// Attaches the handlers, starts, and gives back the output lines once Exited has fired.
        /// </summary>
        private List<string> Run(Action<ScanProcess> start)
        {
            ScanProcess scan = new ScanProcess();
            List<string> lines = new List<string>();
            ManualResetEvent exited = new ManualResetEvent(false);
            scan.ClamProcess.OutputDataReceived += (sender, e) =>
            {
                if (e.Data != null)
                    lock (lines)
                        lines.Add(e.Data);
            };
            scan.ClamProcess.Exited += (sender, e) => exited.Set();
            start(scan);
            Assert.True(exited.WaitOne(60000));
            scan.ClamProcess.WaitForExit();
            return lines;
        }
    }
}
