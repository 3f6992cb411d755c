/*
 * Runs OpticalWindowAdjuster against the real CustomerForm or a RecordingForm, talking over a
 * serial port to the Python script that StandIn starts. Each test opens its own StandIn in a using
 * block, so the script is killed and its files removed afterwards. Options such as --master-slave
 * and --lockout change how the script answers. RecordingForm tests start work through the
 * callbacks the adjuster installs and poll until it is idle. CustomerForm tests click buttons or
 * answer modal dialogs from Application.Idle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BRIVETEC.Command;
using Xunit;

namespace BRIVETEC.Tests
{
    /// <summary>
    /// Each use of the program, through OpticalWindowAdjuster as Program sets it up, against the sensor stand-in.
    /// </summary>
    public class EndToEndTests
    {
        /// <summary>
        /// Eight characters: the password test below expects four characters to count as Short and
        /// nine as Long.
        /// </summary>
        private const string Password = "12345678";

        private static Control Find(Form form, string name)
        {
            // Searches nested controls too. Single fails the test unless exactly one control has
            // the name.
            return form.Controls.Find(name, true).Single();
        }

        [Fact]
        public void StartSearchConnectAndDisconnectOnTheMainWindow()
        {
            using (new StandIn())
            {
                var form = new CustomerForm();
                var owa = new OpticalWindowAdjuster(form);
                form.Show();
                // Lets pending window messages run, so the shown form is set up before its
                // controls are checked.
                Application.DoEvents();

                Assert.NotNull(form.Icon);
                Assert.Contains("Ver." + Config.Version, form.Text);
                Assert.False(Find(form, "btAdjustStart").Enabled);

                ((Button)Find(form, "btSearch")).PerformClick();
                // After Search, the port list must contain the pseudo-terminal path the script
                // created.
                var ports = (ComboBox)Find(form, "cbComList");
                Assert.Contains(StandIn.Port, ports.Items.Cast<string>());

                ports.SelectedItem = StandIn.Port;
                ((Button)Find(form, "btConnect")).PerformClick();
                Assert.True(Find(form, "btDisconnect").Enabled);
                Assert.True(Find(form, "btAdjustStart").Enabled);
                Assert.False(Find(form, "btConnect").Enabled);
                // The second status-strip item carries the connection text.
                var status = ((StatusStrip)Find(form, "statusStrip1")).Items[1];
                Assert.Equal("Connected.", status.Text);

                ((Button)Find(form, "btDisconnect")).PerformClick();
                Assert.Equal("Disconnected.", status.Text);
                Assert.True(Find(form, "btConnect").Enabled);
                form.Dispose();
            }
        }

        [Fact]
        public void ConnectingToAPortWithNothingBehindItFails()
        {
            var form = new RecordingForm();
            new OpticalWindowAdjuster(form);

            // Connecting to a path with nothing behind it must fail, show the error, and leave
            // Connect enabled and Adjust disabled.
            Assert.False(form.ConnectCallback("/dev/ttyUSB_nothing"));

            Assert.Equal("Failed to connect sensor.", form.Shown(NoticeLevel.Error).Last());
            Assert.True(form.ConnectEnabled);
            Assert.False(form.AdjustEnabled);
        }

        [Fact]
        public void AdjustmentWritesTheNewTableAndTheEncryptedResultFiles()
        {
            using (var sensor = new StandIn())
            {
                var form = new RecordingForm(Password);
                new OpticalWindowAdjuster(form);
                Assert.True(form.ConnectCallback(StandIn.Port));
                // Snapshot of the script's state before adjusting, used to check the pre-adjust
                // row of the CSV.
                var before = sensor.State;

                form.RunAdjustment();

                Assert.Equal(new[] { "Adjustment completed." }, form.Shown(NoticeLevel.DialogOK));
                Assert.Empty(form.Shown(NoticeLevel.DialogNG));
                // The Start button text must have changed at least once while the button was
                // disabled.
                Assert.Contains("Adjusting (disabled)", form.AdjustButtonHistory);
                Assert.True(form.AdjustEnabled);
                Assert.Equal("1234567", form.SerialNumber);

                var after = sensor.State;
                // These are the values the script must hold after a full adjustment.
                // ComponentTests' verification test expects the same reserved values read back.
                Assert.Equal("00032", after["reserved_1"]);
                Assert.Equal("00032", after["reserved_2"]);
                Assert.Equal("000", after["developer_mode"]);
                Assert.Equal("00000", after["s_reserved_02"]);
                Assert.Equal("0", after["setting_mode"]);

                // The two result files are looked for in the parent of FileOutputFolder. The first
                // name in sorted order is taken as the CSV, the second as the detail log.
                string outFolder = Path.GetDirectoryName(form.FileOutputFolder);
                string[] files = Directory.GetFiles(outFolder).OrderBy(name => name).ToArray();
                Assert.Equal(2, files.Length);
                string csv = NordeniaEncryption.Decrypt(File.ReadAllBytes(files[0]));
                string detailLog = NordeniaEncryption.Decrypt(File.ReadAllBytes(files[1]));
                Assert.StartsWith(" SerialNumber : 1234567", csv);
                Assert.StartsWith("SerialNumber : 1234567", detailLog);
                Assert.Contains("調整結果の詳細をファイル出力します", detailLog);

                // The table holds final + offset (Low) and the High value CalcHighNewValue gives; the CSV has the finals.
                string[] lines = csv.Split(new[] { System.Environment.NewLine }, System.StringSplitOptions.None);
                int[] preAdjust = lines.Single(line => line.StartsWith("PreAdjustValue,")).Split(',').Skip(1).Select(int.Parse).ToArray();
                int[] final = lines.Single(line => line.StartsWith("FinalValue(Not Offset),")).Split(',').Skip(1).Select(int.Parse).ToArray();
                int[] low = after["low"].Split(',').Select(int.Parse).ToArray();
                int[] high = after["high"].Split(',').Select(int.Parse).ToArray();
                // The pre-adjust row must equal the old low table followed by the old high table.
                Assert.Equal(before["low"] + "," + before["high"], string.Join(",", preAdjust));
                for (int channel = 0; channel < Config.MaxContamiChannel; channel++)
                {
                    Assert.Equal(final[channel] + Config.LowDAValueOffset, low[channel]);
                    // Integer arithmetic, multiplying before dividing: with final + offset = 1001,
                    // pre-adjust low 1500 and high 2999, the expected high is 3001999 / 1500 =
                    // 2001.
                    Assert.Equal((final[channel] + Config.LowDAValueOffset) * preAdjust[channel + 8] / preAdjust[channel], high[channel]);
                    // The CSV's high final columns must hold the written high value, while its low
                    // final columns hold the value before the offset.
                    Assert.Equal(high[channel], final[channel + 8]);
                }
            }
        }

        [Fact]
        public void PasswordDialogRefusesEmptyShortLongAndWrongThenCancelEndsConnected()
        {
            using (new StandIn())
            {
                // Five dialogs: empty, too short, too long, wrong, then null, which RecordingForm
                // turns into Cancel.
                var form = new RecordingForm("", "1234", "123456789", "87654321", null);
                new OpticalWindowAdjuster(form);
                form.ConnectCallback(StandIn.Port);

                form.RunAdjustment();

                // Only the four dialogs after the first receive the previous rejection, so five
                // entries yield four results.
                Assert.Equal(new[] { PasswordAuthResult.None, PasswordAuthResult.Short, PasswordAuthResult.Long, PasswordAuthResult.Wrong }, form.PasswordErrors.ToArray());
                Assert.Equal(new[] { "Adjustment is not started due to password authentication failure." }, form.Shown(NoticeLevel.DialogNG));
                Assert.True(form.AdjustEnabled);
                Assert.True(form.DisconnectEnabled);
            }
        }

        [Fact]
        public void PasswordDialogHandsOnWhatWasTypedAndIsReleasedAfterOK()
        {
            var form = new CustomerForm();
            new OpticalWindowAdjuster(form);
            var dialogs = new List<PasswordForm>();
            // Runs whenever the modal dialog's message loop goes idle. Each newly visible
            // PasswordForm gets the password typed and OK pressed, and Except keeps a dialog from
            // being handled twice.
            EventHandler typeAndPressOK = (sender, e) =>
            {
                foreach (var dialog in Application.OpenForms.OfType<PasswordForm>().Where(dialog => dialog.Visible).Except(dialogs).ToList())
                {
                    dialogs.Add(dialog);
                    Find(dialog, "tbPassword").Text = Password;
                    ((Button)Find(dialog, "btOK")).PerformClick();
                }
            };
            // Must be attached before ShowPasswordInputDialog, whose modal loop blocks until OK
            // closes the dialog.
            Application.Idle += typeAndPressOK;

            PasswordInput first = form.ShowPasswordInputDialog();
            PasswordInput again = form.ShowPasswordInputDialog(PasswordAuthResult.Wrong);
            // Detached so later message loops do not type into other dialogs.
            Application.Idle -= typeAndPressOK;

            Assert.True(first.IsInputted && again.IsInputted);
            Assert.Equal(Password, again.Password);
            Assert.Equal(2, dialogs.Count);
            // Each dialog must be disposed once its result has been read.
            Assert.All(dialogs, dialog => Assert.True(dialog.IsDisposed));
            form.Dispose();
        }

        [Fact]
        public void MasterSlaveFunctionOnStopsBeforeThePasswordAndEndsConnected()
        {
            // The script is started with --master-slave, and the only NG dialog must ask for that
            // function to be disabled.
            using (new StandIn("--master-slave"))
            {
                var form = new RecordingForm(Password);
                new OpticalWindowAdjuster(form);
                form.ConnectCallback(StandIn.Port);

                form.RunAdjustment();

                Assert.Equal(new[] { "Disable the master-slave function before the adjustment by this application." }, form.Shown(NoticeLevel.DialogNG));
                Assert.True(form.AdjustEnabled);
            }
        }

        [Fact]
        public void LockoutStopsTheAdjustmentAfterTheReboot()
        {
            // With --lockout, the lockout error must appear, only one NG dialog may follow, and
            // Adjust must stay disabled.
            using (var sensor = new StandIn("--lockout"))
            {
                var form = new RecordingForm(Password);
                new OpticalWindowAdjuster(form);
                form.ConnectCallback(StandIn.Port);

                form.RunAdjustment();

                Assert.Contains("Sensor is in lockout state. Can not start adjustment.", form.Shown(NoticeLevel.Error));
                Assert.Single(form.Shown(NoticeLevel.DialogNG));
                Assert.False(form.AdjustEnabled);
                // The low table keeps the values it held, so no table was written.
                Assert.Equal("1500,1520,1540,1560,1580,1600,1620,1640", sensor.State["low"]);
            }
        }

        [Fact]
        public void RebootWaitDialogIsReleasedOnceTheSensorAnswersAgain()
        {
            using (new StandIn())
            {
                var form = new RecordingForm();
                var owa = new OpticalWindowAdjuster(form);
                form.ConnectCallback(StandIn.Port);
                // The sensor takes the reboot (安全FE) only in setting mode.
                Assert.Equal(CommunicationStatus.OK, SharpPD.Send().CommunicationStatus);
                var dialogs = new List<RebootWaitForm>();
                // Collects every RebootWaitForm that appears while RebootSensor runs.
                EventHandler watch = (sender, e) => dialogs.AddRange(Application.OpenForms.OfType<RebootWaitForm>().Except(dialogs).ToList());
                Application.Idle += watch;

                MethodInfo reboot = typeof(OpticalWindowAdjuster).GetMethod("RebootSensor", BindingFlags.NonPublic | BindingFlags.Instance);
                // RebootSensor is private and reached by reflection. It must return true here,
                // with the script answering again.
                Assert.True((bool)reboot.Invoke(owa, new object[] { new ShowMessages("Rebooting sensor.", "センサを再起動します"), 1 }));
                Application.Idle -= watch;

                Assert.Single(dialogs);
                // Exactly one wait dialog must have appeared, and it must be disposed by the time
                // RebootSensor returns.
                Assert.True(dialogs[0].IsDisposed);
            }
        }

        [Fact]
        public void ClosingTheWindowWhileAdjustingStopsAndSavesTheResultFiles()
        {
            using (new StandIn())
            {
                var form = new RecordingForm(Password);
                new OpticalWindowAdjuster(form);
                form.ConnectCallback(StandIn.Port);
                form.AsyncStartAdjustCallback();
                // Waits until the program has both announced the start and set IsAdjusting, so the
                // cancel lands mid-run.
                RecordingForm.WaitUntil(() => form.Shown(NoticeLevel.Info).Contains("Starting the adjustment.") && form.IsAdjusting);

                // What CustomerForm does when the user answers Yes.
                form.ExecutionCancelCallback();
                form.ExitApplicationCallback();
                // The adjustment must stop after the cancel and exit requests, and two result
                // files must still be written.
                RecordingForm.WaitUntil(() => !form.IsAdjusting);

                Assert.Contains("Adjustment terminated.", form.Shown(NoticeLevel.Error));
                Assert.Equal(2, Directory.GetFiles(Path.GetDirectoryName(form.FileOutputFolder)).Length);
            }
        }

        [Fact]
        public void ClosingTheWindowWhileTheTableIsWrittenLogsTheErrorAndDisconnects()
        {
            using (var sensor = new StandIn())
            {
                var form = new RecordingForm(Password);
                new OpticalWindowAdjuster(form);
                form.ConnectCallback(StandIn.Port);
                bool isCanceled = false;
                // The user answers Yes just as the table is being written; no state catches the cancel there.
                form.OnShown = text =>
                {
                    // OnShown runs on the thread that shows the text, so the cancel is issued
                    // while that thread is at the table-update step.
                    if (text == "Updating adjusted parameters in sensor.")
                    {
                        form.ExecutionCancelCallback();
                        isCanceled = true;
                    }
                };
                form.AsyncStartAdjustCallback();
                // Waits for the hook to fire before asking the program to exit.
                RecordingForm.WaitUntil(() => isCanceled);

                form.ExitApplicationCallback();

                Assert.Contains("An unexpected error occurred.", form.Shown(NoticeLevel.Error));
                Assert.False(form.IsAdjusting);
                Assert.False(form.AdjustEnabled);
                // The test expects setting_mode "0" after this error, as well as the disconnect
                // and the two result files.
                Assert.Equal("0", sensor.State["setting_mode"]);
                Assert.Equal(2, Directory.GetFiles(Path.GetDirectoryName(form.FileOutputFolder)).Length);
            }
        }

        [Fact]
        public void TheMainWindowDoesNotCloseDuringAReboot()
        {
            var form = new CustomerForm();
            new OpticalWindowAdjuster(form);
            form.Show();
            // While IsRebooting is true, a Close request must leave the form visible; once it is
            // cleared, the same request closes it.
            form.IsRebooting = true;

            form.Close();

            Assert.True(form.Visible);
            form.IsRebooting = false;
            form.Close();
            Assert.False(form.Visible);
        }
    }
}
