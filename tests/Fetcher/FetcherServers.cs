/*
 * Brings up a loopback sshd that only serves SFTP, the dispatcher stub reading a text data file,
 * and the service under mono-service, each on a port from FreePort, and then hands tests a WCF
 * client. The constructor's order matters: each server is started and seen listening before the
 * next one that needs its address, and the service's copied config is rewritten with the
 * dispatcher URL and its own address before it is launched. Start records every launched process
 * in _processes, so Dispose can stop them in reverse whether the constructor finished or failed.
 * AddStudy and DispatcherCalls let tests add remote files and count the lookups the dispatcher
 * logged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using MelsaTia.StudyViewerService;

namespace Tests.Fetcher
{
    /// <summary>
    /// Runs, in a temp folder, what the fetcher service works with: sshd on 127.0.0.1 with its own config
    /// (account studystore from .ci/setup.d/fetcher.sh) holding the study files, the Dispatcher stand-in with
    /// its data file, and the service itself under mono-service from a copy of its build output; and a WCF
    /// client of the service's endpoint. Everything started here is stopped in Dispose.
    /// </summary>
    public sealed class FetcherServers : IDisposable
    {
        /// <summary>
        /// Each fixture gets its own folder, because the GUID ("N" is 32 hex digits without
        /// hyphens) is new each time; all files and servers live under it, and Dispose deletes it
        /// recursively.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "fetcher-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Not created here; it is only written into the service's StudiesFolder setting, and tests
        /// look for fetched files in it.
        /// </summary>
        public string Studies { get { return Path.Combine(Root, "Studies"); } }
        public IStudyInfo Client { get; private set; }
        /// <summary>
        /// Default scanner folder under srv, used by AddStudy whenever the caller passes no
        /// scanner.
        /// </summary>
        readonly Guid _scanner = Guid.NewGuid();
        /// <summary>
        /// Filled from the process output event threads while tests read it, so every access locks
        /// the list.
        /// </summary>
        readonly List<string> _dispatcherLines = new List<string>();
        readonly List<Process> _processes = new List<Process>();

        public FetcherServers()
        {
            // Walks up from the test binaries until the folder holding the solution file is found;
            // TrimEnd('/') makes GetDirectoryName drop a whole folder rather than only a trailing
            // slash.
            string repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "Quavinia.sln"))) repo = Path.GetDirectoryName(repo.TrimEnd('/'));
            Directory.CreateDirectory(Path.Combine(Root, "srv", _scanner.ToString()));
            Run("bash", Path.Combine(repo, ".ci/setup.d/fetcher.sh"));
            // Lets other accounts, such as the one sshd logs in, enter the temp folder; AddStudy
            // opens srv itself with chmod a+rX.
            Run("chmod", "755 " + Root);
            try
            {
                // Each port comes from a listener that is closed again, so it is only free at the
                // moment it was picked.
                int sshPort = FreePort(), dispatcherPort = FreePort(), servicePort = FreePort();
                // -N "" gives the host key an empty passphrase so sshd can load it without a
                // prompt.
                Run("ssh-keygen", "-q -t ed25519 -N \"\" -f " + Root + "/hostkey");
                // Loopback only, password login for that one account, and every session forced
                // into internal-sftp; the trailing "" ends the file with a newline.
                File.WriteAllText(Path.Combine(Root, "sshd_config"), string.Join("\n", "ListenAddress 127.0.0.1", "Port " + sshPort,
                    "HostKey " + Root + "/hostkey", "PidFile " + Root + "/sshd.pid", "UsePAM no", "PasswordAuthentication yes", "PubkeyAuthentication no",
                    "KbdInteractiveAuthentication no", "AllowUsers studystore", "Subsystem sftp internal-sftp", "ForceCommand internal-sftp", ""));
                // -D keeps sshd in the foreground so this Process stays its handle, and -e sends
                // its log to stderr, where Start looks for "Server listening".
                Start("/usr/sbin/sshd", "-D -e -f " + Root + "/sshd_config", "Server listening", null);

                // The storage line named test gives sshd's address, the login name and password,
                // and srv as the root; AddStudy appends study lines that point to it by that name.
                File.WriteAllText(Path.Combine(Root, "dispatcher.txt"), string.Format("storage test 127.0.0.1:{0} studystore studystore {1}/srv\n", sshPort, Root));
                string url = "http://127.0.0.1:" + dispatcherPort + "/Dispatcher.asmx";
                // The dispatcher's output is kept in _dispatcherLines, which is what
                // DispatcherCalls counts.
                Start("mono", Path.Combine(repo, "stubs/Dispatcher/bin/Debug/Dispatcher.exe") + " " + url + " " + Root + "/dispatcher.txt", "listening", _dispatcherLines);

                string svc = Path.Combine(Root, "svc");
                Directory.CreateDirectory(svc);
                // The service runs from a copy, so the config rewrite below never touches the
                // build output itself.
                foreach (string f in Directory.GetFiles(Path.Combine(repo, "001_MelsaTiaStudyViewerService/bin/Debug")))
                    File.Copy(f, Path.Combine(svc, Path.GetFileName(f)));
                string config = Path.Combine(svc, "MelsaTia.StudyViewerService.exe.config");
                XDocument doc = XDocument.Load(config);
                // Only StudiesFolder and DispatcherURL are changed; a key that is missing is not
                // added.
                foreach (XElement add in doc.Root.Element("appSettings").Elements("add"))
                    if ((string)add.Attribute("key") == "StudiesFolder") add.SetAttributeValue("value", Studies);
                    else if ((string)add.Attribute("key") == "DispatcherURL") add.SetAttributeValue("value", url);
                string address = "http://127.0.0.1:" + servicePort + "/StudyInfo";
                // Single throws unless the config has exactly one baseAddresses element; the
                // client below uses this same address.
                doc.Descendants("baseAddresses").Single().Element("add").SetAttributeValue("baseAddress", address);
                doc.Save(config);
                // No ready line is given, so Start returns at once; readiness is found by polling
                // the endpoint below.
                Start("mono-service", "--no-daemon -l:" + Root + "/svc.lock -d:" + svc + " MelsaTia.StudyViewerService.exe", null, null);

                Client = new ChannelFactory<IStudyInfo>(new BasicHttpBinding(), address).CreateChannel();
                // The service reads its settings before it opens its endpoint; an empty order is answered
                // once it listens.
                Until(() => { try { Client.OrderStudies(new List<MelsaTia.StudyViewerService.Model.StudyInfo>()); return true; } catch (CommunicationException) { return false; } }, 20);
            }
            catch
            {
                // Stops whatever was already started and removes Root, then the original exception
                // goes on to xUnit.
                Dispose();
                throw;
            }
        }

        /// <summary>Puts a study file on the storage server, in the given scanner's folder or the fixture's, and tells the dispatcher where it lies.</summary>
        public Guid AddStudy(string name, byte[] content, Guid scanner = default(Guid))
        {
            // Every call makes a new study id, even for a name used before, which overwrites the
            // file.
            Guid id = Guid.NewGuid();
            if (scanner == Guid.Empty) scanner = _scanner;
            Directory.CreateDirectory(Path.Combine(Root, "srv", scanner.ToString()));
            File.WriteAllBytes(Path.Combine(Root, "srv", scanner.ToString(), name), content);
            // Runs after each write so the sftp account can read new files; X adds execute only to
            // folders.
            Run("chmod", "-R a+rX " + Root + "/srv");
            // Links the new id to the storage named test and to the scanner folder the file was
            // written into.
            File.AppendAllText(Path.Combine(Root, "dispatcher.txt"), string.Format("study {0} test {1}\n", id, scanner));
            return id;
        }

        /// <summary>How often the dispatcher was asked where the study lies.</summary>
        public int DispatcherCalls(Guid studyId)
        {
            // A lookup counts when a logged line contains "GetStudyUrl " followed by the id, so
            // this depends on the stub printing that text.
            lock (_dispatcherLines) return _dispatcherLines.Count(l => l.Contains("GetStudyUrl " + studyId));
        }

        /// <summary>
        /// Checks done at least once, then every 200 ms; it returns false only after a failed check
        /// once more than the given seconds have passed, so 30 seconds means about 150 checks.
        /// </summary>
        public static bool Until(Func<bool> done, int seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.Elapsed.TotalSeconds > seconds) return false;
                Thread.Sleep(200);
            }
            return true;
        }

        /// <summary>
        /// Port 0 lets the OS choose a free loopback port, which is read back from the bound
        /// endpoint.
        /// </summary>
        static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Throws if the command has not exited within 20 s or exits with a nonzero code.
        /// </summary>
        static void Run(string file, string args)
        {
            using (Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false }))
                if (!p.WaitForExit(20000) || p.ExitCode != 0) throw new InvalidOperationException(file + " " + args + " failed");
        }

        /// <summary>Starts a server; waits for the line that says it listens, and keeps its lines if asked.</summary>
        void Start(string file, string args, string ready, List<string> lines)
        {
            Process p = new Process { StartInfo = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true } };
            // Already set when there is no ready text, so the Wait at the end returns at once.
            ManualResetEventSlim seen = new ManualResetEventSlim(ready == null);
            DataReceivedEventHandler onLine = (s, e) =>
            {
                // A null line marks the end of that stream.
                if (e.Data == null) return;
                if (lines != null) lock (lines) lines.Add(e.Data);
                if (ready != null && e.Data.Contains(ready)) seen.Set();
            };
            p.OutputDataReceived += onLine;
            p.ErrorDataReceived += onLine;
            p.Start();
            // Added before waiting, so a server that never prints its ready line is still stopped
            // by Dispose.
            _processes.Add(p);
            // Reading must begin after Start, or the event handlers never get lines.
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            if (!seen.Wait(20000)) throw new InvalidOperationException(file + " did not start");
        }

        public void Dispose()
        {
            // Abort drops the channel without waiting on the service, which is about to be
            // stopped.
            if (Client != null) ((IClientChannel)Client).Abort();
            // Last started, first stopped: the service (SIGTERM calls OnStop), the dispatcher, then sshd.
            foreach (Process p in Enumerable.Reverse(_processes))
            {
                try
                {
                    // kill sends SIGTERM and the server gets 5 s to exit before Kill ends it by
                    // force.
                    if (!p.HasExited) Process.Start("kill", p.Id.ToString()).WaitForExit();
                    if (!p.WaitForExit(5000)) p.Kill();
                }
                catch (InvalidOperationException) { }
            }
            // An IOException while deleting is ignored, so files the servers still hold do not
            // fail the test run.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
