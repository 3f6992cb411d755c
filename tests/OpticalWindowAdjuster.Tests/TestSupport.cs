/*
 * StandIn starts a Python script on a pseudo-terminal and exposes the key=value state file the
 * script writes. RecordingForm implements IOpticalWindowAdjusterForm by recording what the program
 * shows and enables, and by typing passwords from a queue. Work continues after
 * AsyncStartAdjustCallback returns, so RecordingForm guards its log list with a lock and tests
 * poll with WaitUntil.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

// The program keeps its state in static members: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BRIVETEC.Tests
{
    /// <summary>
    /// Runs stubs/sensor_standin.py on a pseudo-terminal for one test.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        public const string Port = "/dev/ttyUSB_test";

        private readonly Process process;
        private readonly string stateFile = Path.GetTempFileName();

        /// <summary>
        /// Blocks until the script prints "ready" with the port, so the port exists before a test
        /// connects; any other first line fails the test.
        /// </summary>
        public StandIn(string options = "")
        {
            string script = Path.Combine(RepositoryRoot(), "stubs", "sensor_standin.py");
            // Arguments: the quoted script path, the fixed port, the temp state file, then any
            // extra options.
            this.process = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\" --port " + Port + " --state " + this.stateFile + " " + options)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            Assert.Equal("ready " + Port, this.process.StandardOutput.ReadLine());
        }

        /// <summary>The sensor's state as the stand-in last wrote it.</summary>
        public Dictionary<string, string> State
        {
            get
            {
                // Each line is split at the first '=' only, so values may contain '='. A repeated
                // key would make ToDictionary throw.
                return File.ReadAllLines(this.stateFile).Select(line => line.Split(new[] { '=' }, 2)).ToDictionary(pair => pair[0], pair => pair[1]);
            }
        }

        public void Dispose()
        {
            // Kills and waits for the script before deleting the port path and state file, so the
            // next StandIn can create the same port path again.
            this.process.Kill();
            this.process.WaitForExit();
            File.Delete(Port);
            File.Delete(this.stateFile);
        }

        private static string RepositoryRoot()
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test binaries' folder to the first folder containing stubs. If
            // there is none, Parent becomes null at the root and the loop throws.
            while (!Directory.Exists(Path.Combine(folder.FullName, "stubs")))
            {
                folder = folder.Parent;
            }
            return folder.FullName;
        }
    }

    /// <summary>
    /// Stands in for CustomerForm: types the given passwords and records what the program shows.
    /// </summary>
    internal class RecordingForm : IOpticalWindowAdjusterForm
    {
        /// <summary>
        /// Guards logs: AsyncShowLogs can be called from the program's working thread while a test
        /// reads Shown from its own.
        /// </summary>
        private readonly object gate = new object();
        private readonly Queue<string> passwords;
        private readonly List<KeyValuePair<NoticeLevel, ShowMessages>> logs = new List<KeyValuePair<NoticeLevel, ShowMessages>>();

        /// <param name="passwords">typed one per dialog; null presses Cancel, as does running out</param>
        public RecordingForm(params string[] passwords)
        {
            this.passwords = new Queue<string>(passwords);
            // Each form gets its own temp folder, so result files from different tests never mix.
            this.FileOutputFolder = Path.Combine(Path.GetTempPath(), "owa-" + Guid.NewGuid().ToString("N"), "out");
            Directory.CreateDirectory(this.FileOutputFolder);
        }

        public string FileOutputFolder { get; private set; }
        public int AdjustTargetValue { get { return Config.AdjustTargetValue; } }

        /// <summary>
        /// These start empty and are filled when an OpticalWindowAdjuster is built with this form,
        /// which is how the tests drive the program.
        /// </summary>
        public Func<string[]> SearchSerialPortsCallback { get; set; }
        public Func<string, bool> ConnectCallback { get; set; }
        public Action DisconnectCallback { get; set; }
        public Action AsyncStartAdjustCallback { get; set; }
        public Action ExecutionCancelCallback { get; set; }
        public Action ExitApplicationCallback { get; set; }

        public bool IsAdjusting { get; set; }
        public bool IsRebooting { get; set; }
        public bool ConnectEnabled { get; private set; }
        public bool DisconnectEnabled { get; private set; }
        public bool AdjustEnabled { get; private set; }
        public string AdjustText { get; private set; }
        public string SerialNumber { get; private set; }
        public List<string> AdjustButtonHistory = new List<string>();
        public List<PasswordAuthResult> PasswordErrors = new List<PasswordAuthResult>();

        /// <summary>Called with each English text shown, on the thread that shows it.</summary>
        public Action<string> OnShown = text => { };

        public void AsyncSwitchInputEnable(bool isEnable) { }
        public void AsyncSwitchSearchEnable(bool isEnable) { }
        public void AsyncSwitchCOMListEnable(bool isEnable) { }
        public void AsyncSwitchConnectionEnable(bool isEnable) { this.ConnectEnabled = isEnable; }
        public void AsyncSwitchDisconnectionEnable(bool isEnable) { this.DisconnectEnabled = isEnable; }
        public void AsyncSwitchFolderSelectEnable(bool isEnable) { }
        public void AsyncShowParameters(ParameterType type, DASelectType DAType, int innerChannel, int value, bool isValidValue) { }
        public void AsyncResetParameters() { }
        public void AsyncShowSerialNumber(string serialNumber) { this.SerialNumber = serialNumber; }

        public void AsyncSwitchAdjustEnable(bool isEnable)
        {
            this.AdjustEnabled = isEnable;
        }

        public void AsyncChangeAdjustText(string simple, string detail)
        {
            this.AdjustText = simple;
            // Records whether Adjust was enabled when the text changed, so the order of text and
            // enable calls shows in the history.
            this.AdjustButtonHistory.Add(simple + (this.AdjustEnabled ? "" : " (disabled)"));
        }

        public void AsyncShowLogs(NoticeLevel level, ShowMessages messages)
        {
            lock (this.gate)
            {
                this.logs.Add(new KeyValuePair<NoticeLevel, ShowMessages>(level, messages));
            }
            // Called outside the lock, so a hook may call back into the program, as the
            // table-write test does, without holding gate.
            this.OnShown(messages.Simple);
        }

        public PasswordInput ShowPasswordInputDialog()
        {
            return this.TypePassword();
        }

        public PasswordInput ShowPasswordInputDialog(PasswordAuthResult preAuthResult)
        {
            // Only this overload records the previous result; the first dialog of a run goes
            // through the other one.
            this.PasswordErrors.Add(preAuthResult);
            return this.TypePassword();
        }

        private PasswordInput TypePassword()
        {
            // An empty queue or a null entry means Cancel with an empty password. An empty string
            // is typed as given.
            string password = this.passwords.Count > 0 ? this.passwords.Dequeue() : null;
            return password == null ? new PasswordInput(false, string.Empty) : new PasswordInput(true, password);
        }

        /// <summary>The English texts shown at a level, in order.</summary>
        public List<string> Shown(NoticeLevel level)
        {
            lock (this.gate)
            {
                return this.logs.Where(log => log.Key == level).Select(log => log.Value.Simple).ToList();
            }
        }

        /// <summary>Starts the adjustment as the Start button does and waits until the program is idle again.</summary>
        public void RunAdjustment()
        {
            this.AsyncStartAdjustCallback();
            // Idle means a DialogOK or DialogNG has been shown and IsAdjusting is false again.
            WaitUntil(() => this.Shown(NoticeLevel.DialogOK).Count + this.Shown(NoticeLevel.DialogNG).Count > 0 && !this.IsAdjusting);
        }

        public static void WaitUntil(Func<bool> condition, int seconds = 120)
        {
            var watch = Stopwatch.StartNew();
            // Polls every 50 ms and fails with "timed out" once the limit, 120 s by default, has
            // passed.
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
                Thread.Sleep(50);
            }
        }
    }
}
