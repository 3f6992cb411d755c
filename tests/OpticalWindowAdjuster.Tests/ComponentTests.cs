/*
 * Tests the command classes, the contamination adjust and check steps, the system and adjust
 * states and the output files against scripted answers. Line installs a scripted ICommandSender as
 * the static connection of both command families, so each test calls it before sending and each
 * call replaces the previous script. Frame builds Safety framing with a computed CRC. Private
 * OpticalWindowAdjuster methods are reached by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BRIVETEC.AdjustState;
using BRIVETEC.Command;
using BRIVETEC.Command.CRC_Calculator;
using BRIVETEC.SystemState;
using Xunit;

namespace BRIVETEC.Tests
{
    /// <summary>
    /// The checks and rules those uses rest on, each fed by a scripted line instead of the sensor.
    /// </summary>
    public class ComponentTests
    {
        /// <summary>
        /// Routes both Transmit overloads through one script: byte commands are decoded as ASCII
        /// first, so a script only ever sees text.
        /// </summary>
        private class ScriptedSender : ICommandSender
        {
            /// <summary>
            /// The theories below expect DisconnectError when this is false, and NoReply when it is
            /// true and the answer is empty.
            /// </summary>
            public bool IsConnected { get; set; }
            public Func<string, string> Answer;

            public string Transmit(string Cmd) { return this.Answer(Cmd); }
            public string Transmit(byte[] Cmd) { return this.Answer(Encoding.ASCII.GetString(Cmd)); }
        }

        /// <summary>
        /// Installs the script on BaseSharp and BaseSafety together and gives each a fresh CRC.
        /// Both connections are static and would otherwise carry over from the previous test.
        /// </summary>
        private static ScriptedSender Line(Func<string, string> answer, bool isConnected = true)
        {
            var line = new ScriptedSender { Answer = answer, IsConnected = isConnected };
            BaseSharp.CurrentConnection = line;
            BaseSafety.CurrentConnection = line;
            BaseSharp.MyCRC = new CRC();
            BaseSafety.MyCRC = new CRC();
            return line;
        }

        /// <summary>
        /// Wraps length, body and CRC between the 0x02 and 0x03 bytes. With no crc given, the CRC
        /// of length plus body is computed, so passing one such as "0000" forces a mismatch.
        /// </summary>
        private static string Frame(string length, string body, string crc = null)
        {
            return "\x02" + length + body + (crc ?? new CRC().CalculateCRC(length + body)) + "\x03";
        }

        /// <summary>
        /// Length "0010" is the 16 characters of the whole reply frame (1+4+6+4+1), so "0011" must
        /// give LengthError. FS0001 differs from the OK case only in its last digit.
        /// </summary>
        [Theory]
        [InlineData("0010", "FS0000", null, true, CommunicationStatus.OK)]
        [InlineData("0011", "FS0000", null, true, CommunicationStatus.LengthError)]
        [InlineData("0010", "FS0001", null, true, CommunicationStatus.StatusError)]
        [InlineData("0010", "FS0000", "0000", true, CommunicationStatus.CRCError)]
        [InlineData(null, null, null, true, CommunicationStatus.NoReply)]
        [InlineData(null, null, null, false, CommunicationStatus.DisconnectError)]
        public void SafetyReplyIsCheckedForLengthStatusAndCrc(string length, string body, string crc, bool isConnected, CommunicationStatus expected)
        {
            string sent = null;
            // Records the request and answers with an empty string when length is null, which the
            // last two cases use for NoReply and DisconnectError.
            Line(message => { sent = message; return length == null ? string.Empty : Frame(length, body, crc); }, isConnected);

            Assert.Equal(expected, SafetyFS.Send().CommunicationStatus);
            // The request is checked in every case: 000E is the 14 characters of the frame around
            // FS00.
            Assert.Equal(Frame("000E", "FS00"), sent);
        }

        [Fact]
        public void SafetyCWWithAnUnknownKindOrNoDataIsNotSent()
        {
            bool isSent = false;
            Line(message => { isSent = true; return string.Empty; });

            // Both calls must fail before transmitting. The first passes null data for
            // ContamiDATable; the second passes a kind made by casting 1, with data of the
            // configured length.
            Assert.Equal(CommunicationStatus.MessageCreationError, SafetyCW.Send(SafetyCWParams.ContamiDATable, null).CommunicationStatus);
            Assert.Equal(CommunicationStatus.MessageCreationError, SafetyCW.Send((SafetyCWParams)1, new string('0', CommandConfig.SafetyCWCorrectionDataLength)).CommunicationStatus);
            // isSent stays false only if neither call reached Transmit.
            Assert.False(isSent);
        }

        /// <summary>
        /// Sharp replies are plain text: the command, a two-digit status and four more characters
        /// before the newline. "#IN01\n" is too short, and status 01 gives StatusError.
        /// </summary>
        [Theory]
        [InlineData("#IN000000\n", true, CommunicationStatus.OK)]
        [InlineData("#IN01\n", true, CommunicationStatus.LengthError)]
        [InlineData("#IN010000\n", true, CommunicationStatus.StatusError)]
        [InlineData("", true, CommunicationStatus.NoReply)]
        [InlineData("", false, CommunicationStatus.DisconnectError)]
        public void SharpReplyIsCheckedForLengthAndStatus(string reply, bool isConnected, CommunicationStatus expected)
        {
            string sent = null;
            Line(message => { sent = message; return reply; }, isConnected);

            Assert.Equal(expected, SharpIN.Send().CommunicationStatus);
            // The request text is also checked, whatever the answer.
            Assert.Equal("#INFFFF\n", sent);
        }

        [Fact]
        public void SharpCRTakesTheValueOnlyForTheNameItAskedFor()
        {
            // The script echoes the parameter name cut from the request, after its 3-character
            // prefix and before its last 5 characters, so the reply names exactly what was asked.
            Line(message => "#CR00:" + message.Substring(3, message.Length - 8) + "=1234567" + "0000\n");
            var asked = SharpCR.Send(SharpCRParams.SerialNumber);
            Assert.Equal(CommunicationStatus.OK, asked.CommunicationStatus);
            Assert.Equal("1234567", asked.ParameterValue);

            // Here the reply names another parameter, so the value must be refused with
            // DataReshapeError rather than taken.
            Line(message => "#CR00:user_password=12345678" + "0000\n");
            Assert.Equal(CommunicationStatus.DataReshapeError, SharpCR.Send(SharpCRParams.SerialNumber).CommunicationStatus);
        }

        [Fact]
        public void ContamiTableWithABadHexValueIsRefused()
        {
            // ExtractContamiValue is private, so it is fetched by reflection. Its two out
            // parameters come back in the arguments array after Invoke.
            var owa = new OpticalWindowAdjuster(new RecordingForm());
            MethodInfo extract = typeof(OpticalWindowAdjuster).GetMethod("ExtractContamiValue", BindingFlags.NonPublic | BindingFlags.Instance);
            // Builds 16 four-digit hex values, 0001 to 0010, padded with '0' to 4096 characters.
            // The first eight are expected as the first out array, the next eight as the second.
            string table = string.Concat(Enumerable.Range(1, 16).Select(value => value.ToString("X4"))).PadRight(4096, '0');

            var arguments = new object[] { table, null, null };
            Assert.True((bool)extract.Invoke(owa, arguments));
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8 }, (int[])arguments[1]);
            Assert.Equal(new[] { 9, 10, 11, 12, 13, 14, 15, 16 }, (int[])arguments[2]);

            // Characters 60 to 63 hold the sixteenth value (15 × 4 = 60). Putting a G there must
            // make the whole extraction return false.
            Assert.False((bool)extract.Invoke(owa, new object[] { table.Substring(0, 60) + "00G0" + table.Substring(64), null, null }));
        }

        /// <summary>
        /// A line whose #GT answers contamination = fall(DA value set with #CW), recording every DA value set.
        /// </summary>
        private static List<int> ContamiLine(Func<int, int> fall)
        {
            // Each #CW for reserved_5 is parsed from the 5 hex characters after its 14-character
            // prefix and appended. The list therefore holds every DA value in the order written.
            var daValues = new List<int>();
            Line(message =>
            {
                if (message.StartsWith("#CWreserved_5="))
                {
                    daValues.Add(Convert.ToInt32(message.Substring(14, 5), 16));
                }
                if (message.StartsWith("#GT"))
                {
                    // Each #GT answers with fall applied to the latest DA value, as four hex
                    // digits after four zeros in the reply's last field.
                    return "#GT00:000000000000:000000:" + ("0000" + fall(daValues.Last()).ToString("X4")) + "0000\n";
                }
                // Any other command gets its own 3-character name with status 00, which the Sharp
                // checks accept.
                return message.Substring(0, 3) + "00" + "0000\n";
            });
            // Replaces the static log callback with one that does nothing, so the adjust and check
            // classes can log without a form.
            BaseContamiData.OutputLogCallback = (level, messages) => { };
            return daValues;
        }

        [Fact]
        public void ContamiAdjustStepsLargeThenBacksOffToSmallSteps()
        {
            // With contamination = 2000 - DA, the expected writes rise by 200 from 1000 to 2000,
            // then restart at 1800 and rise by 20.
            List<int> daValues = ContamiLine(da => 2000 - da);
            var adjust = new ContamiAdjust(DASelectType.Low, 3);

            adjust.StartCalculation();

            Assert.False(adjust.IsErrorOccured);
            var expected = new List<int> { 1000, 1200, 1400, 1600, 1800, 2000 };
            // Nine small steps: 1820, 1840, and so on up to 1980.
            expected.AddRange(Enumerable.Range(1, 9).Select(step => 1800 + 20 * step));
            Assert.Equal(expected, daValues);
            // The kept value is 1980, where contamination is 2000 - 1980 = 20, the decision
            // average asserted next.
            Assert.Equal(1980, adjust.CalcResult.daValue);
            Assert.Equal(20, adjust.CalcResult.decisionAverage);
            Assert.Equal(3, adjust.CalcResult.channel);
        }

        [Fact]
        public void ContamiAdjustFailsWhenNoDAValueInRangeReachesTheTarget()
        {
            // A constant 400 does not change with the DA value, so the step must report failure
            // with the asserted screen text.
            ContamiLine(da => 400);
            var adjust = new ContamiAdjust(DASelectType.Low, 1);

            adjust.StartCalculation();

            Assert.True(adjust.IsErrorOccured);
            Assert.Equal("Failed to calculate the value.", adjust.ErrorDetailMessage.Simple);
        }

        [Fact]
        public void ContamiCheckPassesOnlyBelowTheDefaultThreshold()
        {
            ContamiLine(da => da);
            // Contamination equals the DA value here. The two checks differ only in their third
            // argument, one below Config.ContamiDefaultCheckThreshold and equal to it, and only
            // the first must pass.
            var below = new ContamiCheck(DASelectType.High, 2, Config.ContamiDefaultCheckThreshold - 1);
            var at = new ContamiCheck(DASelectType.High, 2, Config.ContamiDefaultCheckThreshold);

            below.StartCalculation();
            at.StartCalculation();

            Assert.True(below.CheckResult.IsValidValue);
            Assert.False(at.CheckResult.IsValidValue);
            Assert.Equal(2, at.CheckResult.channel);
        }

        [Fact]
        public void VerifyingTheResetParametersReadsEachOneBack()
        {
            // VerifyParameters is reached by reflection. The script answers each #CR from sensor,
            // and with "00000" for any name it does not hold.
            var owa = new OpticalWindowAdjuster(new RecordingForm());
            MethodInfo verify = typeof(OpticalWindowAdjuster).GetMethod("VerifyParameters", BindingFlags.NonPublic | BindingFlags.Instance);
            var sensor = new Dictionary<string, string> { { "reserved_1", "00032" }, { "reserved_2", "001DA" }, { "developer_mode", "000" } };
            Line(message =>
            {
                string name = message.Substring(3, message.Length - 8);
                return "#CR00:" + name + "=" + (sensor.ContainsKey(name) ? sensor[name] : "00000") + "0000\n";
            });

            // With reserved_2 at "001DA" verification must fail; once it reads "00032" like
            // reserved_1, it must succeed.
            Assert.False((bool)verify.Invoke(owa, null));

            sensor["reserved_2"] = "00032";
            Assert.True((bool)verify.Invoke(owa, null));
        }

        [Fact]
        public void SystemStatesRefuseTheTransitionsTheyDoNotAllow()
        {
            // GetState returns one shared instance per state. Assert.Same therefore proves both
            // that a refused transition returns the current state and that an allowed one returns
            // the target.
            Assert.Same(DisconnectedState.GetState(), DisconnectedState.GetState().Transit(ApplicationState.Calculating));
            Assert.Same(DisconnectedState.GetState(), DisconnectedState.GetState().Transit(ApplicationState.Stopping));
            Assert.Same(ConnectedState.GetState(), DisconnectedState.GetState().Transit(ApplicationState.Connected));
            Assert.Same(ConnectedState.GetState(), ConnectedState.GetState().Transit(ApplicationState.Stopping));
            Assert.Same(CalculatingState.GetState(), ConnectedState.GetState().Transit(ApplicationState.Calculating));
            Assert.Same(StoppingState.GetState(), CalculatingState.GetState().Transit(ApplicationState.Stopping));
            Assert.Same(InternalErrorState.GetState(), StoppingState.GetState().Transit(ApplicationState.InternalError));
            // InternalError also refuses a move back to Disconnected.
            Assert.Same(InternalErrorState.GetState(), InternalErrorState.GetState().Transit(ApplicationState.Disconnected));

            Assert.True(ConnectedState.GetState().IsExecutable);
            Assert.True(CalculatingState.GetState().IsCancelable);
            Assert.False(StoppingState.GetState().IsCancelable);
        }

        [Fact]
        public void CheckStateGoesOnToClearOnlyWhenTheCheckRanAndEveryChannelPassed()
        {
            // Both callbacks are static and stay set after this test. The tests run one at a time,
            // so no other test sees them change mid-run.
            CheckState.CheckCallback = () => true;
            CheckState.CheckAllChannelResultCallback = () => true;
            var passed = new CheckState();
            passed.Exec();
            Assert.IsType<ClearState>(passed.Transit());

            CheckState.CheckAllChannelResultCallback = () => false;
            var failed = new CheckState();
            failed.Exec();
            // A failed channel result leaves CalcResult at ErrorOccured, and Transit returns the
            // same object rather than moving on.
            Assert.Equal(StateResult.ErrorOccured, failed.CalcResult);
            Assert.Same(failed, failed.Transit());
        }

        [Fact]
        public void OutputFileWritesTheCsvAndTheDetailLogEncrypted()
        {
            // A fresh temp folder per run keeps the expected file names from colliding with files
            // from earlier runs.
            string folder = Path.Combine(Path.GetTempPath(), "owa-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var output = new OutputFile(Config.MaxContamiChannel);
            // The expected names join the serial number and the timestamp given here.
            output.SetOutputInfo(folder + "/x", "SN1", new DateTime(2026, 1, 2, 3, 4, 5));
            // Each channel gets distinct values (100+, 200+, 300+ and the bare channel), so a
            // misplaced column shows up in the CSV comparison.
            for (int channel = 0; channel < Config.MaxContamiChannel; channel++)
            {
                output.AddCSVData(ParameterType.PreAdjustValue, DASelectType.Low, channel, 100 + channel);
                output.AddCSVData(ParameterType.PreAdjustValue, DASelectType.High, channel, 200 + channel);
                output.AddCSVData(ParameterType.FinalValue, DASelectType.Low, channel, 300 + channel);
                output.AddCSVData(ParameterType.CalcContamiValue, DASelectType.Low, channel, channel);
            }
            // The CommandLog entry is expected to be left out of the detail log and the Info entry
            // kept.
            output.AddDetailLog(NoticeLevel.CommandLog, new ShowMessages("skipped", "スキップ"));
            output.AddDetailLog(NoticeLevel.Info, new ShowMessages("kept", "記録"));

            Assert.True(output.OutputAllFiles());

            string nl = Environment.NewLine;
            // Both files are written encrypted and are compared after decryption.
            string csv = NordeniaEncryption.Decrypt(File.ReadAllBytes(folder + "/x\\SN1_20260102_030405.csv"));
            // Rows keep empty cells where they have no data: FinalValue fills only the eight low
            // columns, CheckedAdjustValue none, and CalculatedAdjustValue has eight cells in all.
            Assert.Equal(
                " SerialNumber : SN1" + nl + nl +
                ",L0,L1,L2,L3,L4,L5,L6,L7,H0,H1,H2,H3,H4,H5,H6,H7" + nl +
                "PreAdjustValue,100,101,102,103,104,105,106,107,200,201,202,203,204,205,206,207" + nl +
                "FinalValue(Not Offset),300,301,302,303,304,305,306,307,,,,,,,," + nl +
                "CalculatedAdjustValue,0,1,2,3,4,5,6,7" + nl +
                "CheckedAdjustValue,,,,,,,,,,,,,,,," + nl,
                csv);
            string[] log = NordeniaEncryption.Decrypt(File.ReadAllBytes(folder + "/x\\SN1_20260102_030405_detail.log")).Split(new[] { nl }, StringSplitOptions.None);
            Assert.Equal("SerialNumber : SN1", log[0]);
            Assert.EndsWith("] : 記録", log[2]);
            // Splitting on the newline gives four pieces, so the CommandLog entry added no line.
            Assert.Equal(4, log.Length);
        }
    }
}
