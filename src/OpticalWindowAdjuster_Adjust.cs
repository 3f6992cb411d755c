/*
 * Runs one contamination-table adjustment against the connected sensor as a chain of steps. Each
 * step returns a result or bool and logs its own failures through OutputLogs. The pre-checks and
 * the password gate run first. PrepareAdjust stores the pre-adjust Low/High table in resultValue
 * and reboots the sensor with changed thresholds. AdjustMain computes new values,
 * WriteContamiTable flashes them, CheckContamiValue reads them back into lowCheck/highCheck, and
 * ClearParameters restores settings and reboots. Stored Low finals exclude
 * Config.LowDAValueOffset; it is added wherever they are range-checked, written or compared.
 */
using System;
using System.Windows.Forms;
using BRIVETEC.AdjustState;
using BRIVETEC.Command;
using BRIVETEC.SystemState;

namespace BRIVETEC
{
    internal partial class OpticalWindowAdjuster
    {
        /// <summary>
        /// 調整に必要なパラメータの初期化を行います。
        /// 致命的なパラメータ異常時はfalseを出力します。
        /// </summary>
        /// <returns></returns>
        private PrePrepareResult PrePrepareExecution()
        {
            // The countdown also polls for cancellation once per second, so a stop request during
            // this wait aborts before any sensor command is sent.
            WaitDualScanMode();

            OutputLogs(NoticeLevel.Info, new ShowMessages("Checking master-slalve setting.", "センサのマスタースレーブ機能設定を確認します"));
            var commandResult_SR07 = SafetySR07.Send();
            if (commandResult_SR07.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to obtain master-slave setting.", "安全SR07コマンドエラー：マスタースレーブ設定の取得に失敗しました"));
                return PrePrepareResult.MSGetError;
            }
            // An enabled master-slave setting ends the run with MSSettingCheckError; unlike the
            // other exits, this path writes no log line.
            if (commandResult_SR07.ReceivedMasterSlaveEnable)
            {
                return PrePrepareResult.MSSettingCheckError;
            }

            OutputLogs(NoticeLevel.Info, new ShowMessages("Obtaining serial number.", "センサからシリアル番号を取得します"));
            var commandResult_CR = SharpCR.Send(SharpCRParams.SerialNumber);
            if (commandResult_CR.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to obtain serial number.", "#CRコマンドエラー：シリアル番号の取得に失敗しました"));
                return PrePrepareResult.SerialGetError;
            }
            // The serial number must be read before SetOutputInfo below, because the output target
            // is built from it.
            currentSerialNumber = commandResult_CR.ParameterValue;
            UI.AsyncShowSerialNumber(currentSerialNumber);

            OutputLogs(NoticeLevel.Info, new ShowMessages("Checking log file generation.", "ファイル出力チェックを行います"));
            // The output folder from the UI, the serial and the start time set in AsyncStartAdjust
            // define the output target. The creation test runs before the setting-mode command, so
            // an unwritable folder stops the run before that command is sent.
            outputManager.SetOutputInfo(UI.FileOutputFolder, currentSerialNumber, adjustStartTime);
            bool commandResult_Output = outputManager.CheckCreationOutputFile();
            if (!commandResult_Output)
            {
                return PrePrepareResult.FileCreationError;
            }


            OutputLogs(NoticeLevel.Info, new ShowMessages("Switching sensor to setting mode.", "セッティングモードに移行します"));
            // Setting mode is entered only after every earlier check has passed; OK is returned
            // only when all four commands and the file test succeed.
            var commandResult_PD = SharpPD.Send();
            if (commandResult_PD.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to switch to setting mode.", "#PDコマンドエラー：セッティングモードへの移行に失敗しました"));
                return PrePrepareResult.SettingModeError;
            }

            return PrePrepareResult.OK;
        }

        /// <summary>
        /// Userパスワードをセンサから読み出し、指定パスワードと一致するか否かを判定します。
        /// 一致：true、不一致（処理中断要求を含む）：falseを出力します。
        /// </summary>
        /// <returns></returns>
        private PasswordAuthResult AuthenticatePassword()
        {
            ThrowExceptionIfMainTaskCanceled();

            OutputLogs(NoticeLevel.Info, new ShowMessages("Verifying password.", "パスワード認証を行います"));
            // The stored password is read from the sensor once; every dialog attempt below is
            // compared against this same value.
            var commandResult_CR = SharpCR.Send(SharpCRParams.UserPassword);
            if (commandResult_CR.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to obtain password.", "#CRコマンドエラー：パスワード取得に失敗しました"));
                return PasswordAuthResult.Error;
            }

            PasswordAuthResult result;
            PasswordInput userPassword = UI.ShowPasswordInputDialog();
            // The loop repeats as long as the dialog reports input. As soon as it reports none,
            // the loop exits and the method returns Cancel.
            while (userPassword.IsInputted)
            {
                // This is an exact string comparison, so case and surrounding spaces count.
                if (userPassword.Password == commandResult_CR.ParameterValue)
                {
                    return PasswordAuthResult.OK;
                }
                else
                {
                    // Failures are classified in this order: empty, too short, too long, then
                    // wrong. For example, with a required length of 8, "abc" yields Short, while a
                    // different 8-character string yields Wrong. The classification is passed back
                    // to the dialog for the next attempt.
                    if (userPassword.Password == string.Empty)
                    {
                        result = PasswordAuthResult.None;
                    }
                    else if (userPassword.Password.Length < CommandConfig.UserPasswordLength)
                    {
                        result = PasswordAuthResult.Short;
                    }
                    else if (userPassword.Password.Length > CommandConfig.UserPasswordLength)
                    {
                        result = PasswordAuthResult.Long;
                    }
                    else
                    {
                        result = PasswordAuthResult.Wrong;
                    }
                    userPassword = UI.ShowPasswordInputDialog(result);
                }
            }

            return PasswordAuthResult.Cancel;
        }

        /// <summary>
        /// DeveloperModeなどのパラメータ変更、リードを行います。
        /// </summary>
        /// <returns></returns>
        private bool PrepareAdjust()
        {
            // The result container and the calculators are created fresh for each run, so values
            // from an earlier run are not reused.
            resultValue = new ContamiValues(Config.MaxContamiChannel);

            lowAdjust = new ContamiAdjust[Config.MaxContamiChannel];
            for (int channel = 0; channel < Config.MaxContamiChannel; channel++)
            {
                // ContamiAdjust receives a 1-based channel number, while the array index stays
                // 0-based.
                lowAdjust[channel] = new ContamiAdjust(DASelectType.Low, channel + 1);
            }

            ThrowExceptionIfMainTaskCanceled();

            OutputLogs(NoticeLevel.Info, new ShowMessages("Starting the adjustment.", "調整のため、コンタミ調整フラグをONにします"));
            // The adjusting flag is turned on before anything else is changed; ClearParameters
            // turns it off at the end of the run.
            var commandResult_CW = SharpCW.Send(SharpCWParams.ContamiAdjustingFlagSet, CommandConfig.ContamiAdjustingStartValue);
            if (commandResult_CW.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to start adjustment.", "#CWコマンドエラー：コンタミ調整フラグをONにできませんでした"));
                return false;
            }

            ThrowExceptionIfMainTaskCanceled();

            OutputLogs(NoticeLevel.Info, new ShowMessages("Obtaining sensor parameters.", "センサからコンタミテーブル値を取得します"));
            // The out arguments are resultValue's own preAdjust fields, so the arrays read here
            // become the stored pre-adjust values. AdjustMain later uses them as the old values
            // when it scales High.
            bool commandResult_ReadTable = ReadContamiTable(out resultValue.Low.preAdjust, out resultValue.High.preAdjust);
            if (!commandResult_ReadTable)
            {
                return false;
            }

            OutputLogs(NoticeLevel.Info, new ShowMessages("Checking sensor parameters.", "センサから取得したコンタミテーブル値のチェックを行います"));
            // Only the IllegalContamiDAValue marker is rejected here; the pre-adjust values get no
            // range check.
            Func<int, bool> isValidValue = (int value) =>
            {
                if (value == Config.IllegalContamiDAValue) { return false; }
                return true;
            };
            // One invalid value on either side in any channel rejects the whole table.
            for (int channel = 0; channel < Config.MaxContamiChannel; channel++)
            {
                if (!isValidValue(resultValue.Low.preAdjust[channel]) || !isValidValue(resultValue.High.preAdjust[channel]))
                {
                    OutputLogs(NoticeLevel.Error, new ShowMessages("Illegal parameters detected.", "コンタミテーブルの読み込み値が異常です"));
                    return false;
                }
            }

            ThrowExceptionIfMainTaskCanceled();

            // Pre-adjust values are output only after the whole table has passed validation, so a
            // rejected table writes none of them to the UI or the CSV.
            for (int channel = 0; channel < Config.MaxContamiChannel; channel++)
            {
                OutputParameters(ParameterType.PreAdjustValue, DASelectType.Low, channel, resultValue.Low.preAdjust[channel]);
                OutputParameters(ParameterType.PreAdjustValue, DASelectType.High, channel, resultValue.High.preAdjust[channel]);
            }

            ThrowExceptionIfMainTaskCanceled();

            OutputLogs(NoticeLevel.Info, new ShowMessages("Updating sensor parameters.", "コンタミ判定値を変更します"));
            // Low is set to MinContamiValue and High to MaxContamiValue. ResetParameters later
            // sets both back to ContamiDefaultCheckThreshold, and VerifyParameters confirms that.
            var SharpCW_ThrLOW = SharpCW.Send(SharpCWParams.ContamiThresholdLow, Config.MinContamiValue);
            if (SharpCW_ThrLOW.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to update sensor parameter.", "#CWコマンドエラー：コンタミ判定値（LOW）を0に変更できませんでした"));
                return false;
            }
            var SharpCW_ThrHIGH = SharpCW.Send(SharpCWParams.ContamiThresholdHigh, Config.MaxContamiValue);
            if (SharpCW_ThrHIGH.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to update sensor parameter.", "#CWコマンドエラー：コンタミ判定値（HIGH）を474に変更できませんでした"));
                return false;
            }

            ThrowExceptionIfMainTaskCanceled();

            // This reboot waits LockoutCheckRebootWaitTime; the final reboot in ClearParameters
            // waits RebootWaitTime instead.
            bool commandResult_Reboot = RebootSensor(new ShowMessages("Rebooting sensor to reflect new parameters.", "パラメータ設定を反映させるため、センサを再起動します"), Config.LockoutCheckRebootWaitTime);
            if (!commandResult_Reboot)
            {
                return false;
            }

            ThrowExceptionIfMainTaskCanceled();

            OutputLogs(NoticeLevel.Info, new ShowMessages("Checking sensor status.", "センサのロックアウトチェックを行います"));
            var commandResult_AR01 = SafetyAR01.Send();
            if (commandResult_AR01.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to obtain sensor status.", "安全AR01コマンドエラー：ロックアウトステータスの取得に失敗しました"));
                return false;
            }
            // A sensor reporting SafetyARLockoutValue stops the run before any calculation.
            if (commandResult_AR01.ReceivedLockoutStatus == CommandConfig.SafetyARLockoutValue)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Sensor is in lockout state. Can not start adjustment.", "センサがロックアウトしています。調整を開始できません"));
                return false;
            }

            ThrowExceptionIfMainTaskCanceled();

            OutputLogs(NoticeLevel.Info, new ShowMessages("Switching sensor to setting mode.", "セッティングモードに移行します"));
            // Setting mode is requested again here because this step follows the reboot; the
            // message text marks this as the post-reboot transition.
            var commandResult_PD = SharpPD.Send();
            if (commandResult_PD.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to switch to setting mode.", "#PDコマンドエラー：再起動後のセッティングモードへの移行に失敗しました"));
                return false;
            }

            ThrowExceptionIfMainTaskCanceled();

            OutputLogs(NoticeLevel.Info, new ShowMessages("Changing sensor parameter.", "Developerモードを変更します"));
            // The CalcEnable value set here is reverted to CalcDisable by ResetParameters and then
            // checked by VerifyParameters.
            var commandResult_DevMode = SharpCW.Send(SharpCWParams.DeveloperModeSet, CommandConfig.DeveloperModeCalcEnableValue);
            if (commandResult_DevMode.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to change sensor parameter.", "#CWコマンドエラー：DeveloperModeを9に変更できませんでした"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// センサをリブートし、指定時間待機させたのち通信を再開させます。
        /// ログ、システムステートの切り替えはリブート前の状態を維持します。
        /// </summary>
        /// <param name="message"></param>
        /// <param name="waitTimeSec"></param>
        /// <returns></returns>
        private bool RebootSensor(ShowMessages message, int waitTimeSec)
        {
            OutputLogs(NoticeLevel.Info, message);
            // FE with WriteConfirm is the command this method uses to trigger the reboot. If it
            // fails, the connection has not been touched yet.
            var commandResult_rebootCmd = SafetyFE.Send(SafetyFEParams.WriteConfirm);
            if (commandResult_rebootCmd.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to reboot sensor.", "安全FEコマンドエラー：センサの再起動に失敗しました"));
                return false;
            }

            ThrowExceptionIfMainTaskCanceled();

            // Logging and state transitions are disabled before Disconnect and re-enabled only
            // after Connect, so both calls fall inside the disabled span.
            UI.IsRebooting = true;
            currentConnection.IsLogOutputEnable = false;
            currentConnection.IsSystemStateTransitEnable = false;
            // The port name is captured before Disconnect so the reconnect can target the same
            // port.
            string prevCOMPort = currentConnection.CurrentCOMPort;
            currentConnection.Disconnect();
            // ShowDialog blocks this thread while the dialog counts waitTimeSec; the using block
            // disposes the form once it closes.
            using (RebootWaitForm dialog = new RebootWaitForm(ContinueStyle.Auto, waitTimeSec))
            {
                dialog.CountStart();
                dialog.ShowDialog();
            }
            currentConnection.Connect(prevCOMPort);
            currentConnection.IsLogOutputEnable = true;
            currentConnection.IsSystemStateTransitEnable = true;
            UI.IsRebooting = false;

            // IN confirms the sensor answers after reconnecting. If it does not, the connection is
            // closed again, with logging and transitions already re-enabled.
            var commandResult_IN = SharpIN.Send();
            if (commandResult_IN.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to reconnect with sensor.", "#INコマンドエラー：再起動後の接続確認に失敗しました"));
                currentConnection.Disconnect();
                return false;
            }

            return true;
        }

        /// <summary>
        /// センサのコンタミテーブルを読み取ります。
        /// </summary>
        /// <param name="lowValues"></param>
        /// <param name="highValues"></param>
        /// <returns></returns>
        private bool ReadContamiTable(out int[] lowValues, out int[] highValues)
        {
            // The out parameters are assigned up front, so a failed command leaves the caller with
            // zero-filled arrays. On the parse path, ExtractContamiValue replaces them with its
            // own arrays.
            lowValues = new int[Config.MaxContamiChannel];
            highValues = new int[Config.MaxContamiChannel];

            ThrowExceptionIfMainTaskCanceled();

            // One SafetyCR read returns the whole table as a single string, with every Low value
            // followed by every High value.
            var commandResult_SafetyCR = SafetyCR.Send(SafetyCRParams.ContamiDATable);
            if (commandResult_SafetyCR.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to obtain parameters.", "安全CRコマンドエラー：コンタミテーブルの読み込みに失敗しました"));
                return false;
            }

            ThrowExceptionIfMainTaskCanceled();

            bool IsSucceedExtract = ExtractContamiValue(commandResult_SafetyCR.ReceivedValue, out lowValues, out highValues);
            if (!IsSucceedExtract)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Illegal parameters detected.", "コンタミテーブルの読み込み値が異常です"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// 受信文字列からコンタミテーブルの各値を抽出し返します。
        /// Low側DA値の配列4つ分（16), High側DA値の配列4つ分（16）
        /// </summary>
        /// <param name="receivedValue"></param>
        /// <param name="lowContamiTableValue"></param>
        /// <param name="highContamiTableValue"></param>
        /// <returns></returns>
        private bool ExtractContamiValue(string receivedValue, out int[] lowContamiTableValue, out int[] highContamiTableValue)
        {
            // The flag starts false, so a channel count of zero returns false.
            bool IsExtractSucceed = false;
            lowContamiTableValue = new int[Config.MaxContamiChannel];
            highContamiTableValue = new int[Config.MaxContamiChannel];

            for (int channel = 0; channel < Config.MaxContamiChannel; channel++)
            {
                bool lowConvSucceed;
                bool highConvSucceed;
                int lowValue;
                int highValue;

                // Let L be SafetyCRContamiValueLength and N be MaxContamiChannel. Channel c's Low
                // value is at offset c*L and its High value at (c+N)*L. For example, with L=4 and
                // N=4, channel 1 reads characters 4–7 for Low and 20–23 for High. Hex parsing
                // turns "01F4" into 500. A string shorter than 2*N*L makes Substring throw
                // ArgumentOutOfRangeException instead of returning false.
                lowConvSucceed = int.TryParse(receivedValue.Substring(channel * CommandConfig.SafetyCRContamiValueLength, CommandConfig.SafetyCRContamiValueLength), System.Globalization.NumberStyles.HexNumber, null, out lowValue);
                highConvSucceed = int.TryParse(receivedValue.Substring(((channel + Config.MaxContamiChannel) * CommandConfig.SafetyCRContamiValueLength), CommandConfig.SafetyCRContamiValueLength), System.Globalization.NumberStyles.HexNumber, null, out highValue);
                if (lowConvSucceed && highConvSucceed)
                {
                    lowContamiTableValue[channel] = lowValue;
                    highContamiTableValue[channel] = highValue;
                    IsExtractSucceed = true;
                }
                else
                {
                    // The first unparsable channel stops the loop. Earlier channels keep their
                    // parsed values, later ones stay zero, and the method returns false.
                    IsExtractSucceed = false;
                    break;
                }
            }
            return IsExtractSucceed;
        }

        /// <summary>
        /// 調整の本体。Low DAのコンタミ調整値を算出します。
        /// </summary>
        /// <returns></returns>
        private bool AdjustMain()
        {
            OutputLogs(NoticeLevel.Info, new ShowMessages("Starting the adjustment.", "コンタミテーブル調整値の算出を開始します"));

            for (int channel = 0; channel < Config.MaxContamiChannel; channel++)
            {
                // Channels are calculated in order. An error on any channel returns before later
                // channels are calculated.
                lowAdjust[channel].StartCalculation();
                ThrowExceptionIfMainTaskCanceled();

                if (lowAdjust[channel].IsErrorOccured)
                {
                    // The detail message gets a 1-based channel prefix so the log names the
                    // failing channel.
                    OutputLogs(NoticeLevel.Error, new ShowMessages(lowAdjust[channel].ErrorDetailMessage.Simple, "（Low側channel" + (channel + 1) + "）" + lowAdjust[channel].ErrorDetailMessage.Detail));
                    return false;
                }

                ThrowExceptionIfMainTaskCanceled();

                // decisionAverage is recorded as the calculated contamination value; daValue
                // becomes the Low final without the offset.
                resultValue.Low.calcContami[channel] = lowAdjust[channel].CalcResult.decisionAverage;
                OutputParameters(ParameterType.CalcContamiValue, DASelectType.Low, channel, resultValue.Low.calcContami[channel]);
                resultValue.Low.final[channel] = lowAdjust[channel].CalcResult.daValue;
                // High is scaled by the ratio of the new offset Low to the old Low, using the
                // pre-adjust values read in PrepareAdjust.
                resultValue.High.final[channel] = CalcHighNewValue(resultValue.Low.final[channel] + Config.LowDAValueOffset, resultValue.Low.preAdjust[channel], resultValue.High.preAdjust[channel]);

                //[要件）アルゴリズム不具合チェック]
                ThrowExceptionIfMainTaskCanceled();
                /*
                 * オフセットを反映した、LowDA値およびHighDA値の妥当性チェックを行います。
                 */
                Func<int, bool> isValidValue = (int value) =>
                {
                    if (value < Config.MinContamiDAValue || value > Config.MaxContamiDAValue)
                    {
                        return false;
                    }
                    return true;
                };
                // The offset-applied Low and the High value must both lie in [MinContamiDAValue,
                // MaxContamiDAValue]. The stored Low final itself is never range-checked without
                // the offset.
                if (!isValidValue(resultValue.Low.final[channel] + Config.LowDAValueOffset) || !isValidValue(resultValue.High.final[channel]))
                {
                    OutputLogs(NoticeLevel.Error, new ShowMessages("Adjusted parameters are illegal.", "算出されたコンタミテーブル調整値が異常値です（Low=" + (resultValue.Low.final[channel]+Config.LowDAValueOffset) + " High=" + resultValue.High.final[channel] + "）"));
                    // Final values are still output on the failure path, so the rejected numbers
                    // appear in the UI and the CSV.
                    OutputParameters(ParameterType.FinalValue, DASelectType.Low, channel, resultValue.Low.final[channel]);
                    OutputParameters(ParameterType.FinalValue, DASelectType.High, channel, resultValue.High.final[channel]);
                    return false;
                }

                ThrowExceptionIfMainTaskCanceled();
                OutputParameters(ParameterType.FinalValue, DASelectType.Low, channel, resultValue.Low.final[channel]);
                OutputParameters(ParameterType.FinalValue, DASelectType.High, channel, resultValue.High.final[channel]);
            }


            return true;
        }


        /// <summary>
        /// Low側DA値の変化率に基づきHigh側DA値を算出（小数点以下切り捨て）します。
        /// </summary>
        /// <returns></returns>
        int CalcHighNewValue(int lowNewOffsetValue, int lowOldValue, int highOldValue)
        {
            // Casting the first operand to double makes the whole expression double, so the
            // product cannot overflow int. For example, 1200*1500/1000 gives 1800.0.
            double result = (double)lowNewOffsetValue * highOldValue / lowOldValue;
            // The cast truncates toward zero, so a result of 1501.5 (from 1001*1500/1000) becomes
            // 1501.
            return (int)result;
        }

        /// <summary>
        /// コンタミ調整値をセンサに書き込み、書き込み終了処理を実施します。
        /// </summary>
        private bool WriteContamiTable()
        {
            OutputLogs(NoticeLevel.Info, new ShowMessages("Updating adjusted parameters in sensor.", "コンタミテーブル調整値をセンサに書き込みます"));
            
            ThrowExceptionIfMainTaskCanceled();

            // The payload layout is every offset Low value as hex, then every High value as hex,
            // then zero padding.
            string sendValue = string.Empty;
            foreach (var value in resultValue.Low.final)
            {
                // The offset is added here rather than stored. For example, a final of 300 with an
                // offset of 20 becomes 320 and is sent as "0140".
                int lowValue = value + Config.LowDAValueOffset;
                bool isValidValue = (lowValue < Config.MinContamiDAValue || lowValue > Config.MaxContamiDAValue) ? false : true;
                // Any out-of-range Low value returns false before any flash command is sent.
                if (isValidValue)
                {
                    sendValue += (lowValue).ToString("X4");
                }
                else
                {
                    OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to check adjusted parameters.", "オフセットを適用したLow側DA値が不正です（" + lowValue + "）"));
                    return false;
                }
            }

            // High values get no range check here; in the normal order, AdjustMain has already
            // rejected out-of-range ones.
            foreach (var value in resultValue.High.final)
            {
                sendValue += (value).ToString("X4");
            }
            // The pad count assumes each appended value took exactly SafetyCRContamiValueLength
            // characters; X4 gives at least four. If the count comes out negative, the string
            // constructor throws.
            sendValue += new string('0', CommandConfig.SafetyCWCorrectionDataLength - CommandConfig.SafetyCRContamiValueLength * 2 * Config.MaxContamiChannel);

            ThrowExceptionIfMainTaskCanceled();

            OutputLogs(NoticeLevel.Info, new ShowMessages("Updating parameters in sensor.", "コンタミテーブルのFlash書き込みを開始します"));
            // The flash sequence is FS start, CW data, CC CRC recalculation, then FE end. Each
            // failure returns at once and leaves the later commands unsent.
            var sfStartCommandResult = SafetyFS.Send();
            if (sfStartCommandResult.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to update parameters in sensor.", "安全FSコマンドエラー：Flash書き込み開始が失敗しました"));
                return false;
            }

            OutputLogs(NoticeLevel.Info, new ShowMessages("Updating.", "コンタミテーブルをFlash書き込みしています"));
            var cwCommandResult = SafetyCW.Send(SafetyCWParams.ContamiDATable, sendValue);
            if (cwCommandResult.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to update parameters in sensor.", "安全CWコマンドエラー：コンタミテーブルのFlash書き込みが失敗しました"));
                return false;
            }

            OutputLogs(NoticeLevel.Info, new ShowMessages("Updating.", "CRCを再計算します"));
            var ccCommandResult = SafetyCC.Send();
            if (ccCommandResult.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to update parameters in sensor.", "安全CCコマンドエラー：CRC再計算コマンドが失敗しました"));
                return false;
            }

            OutputLogs(NoticeLevel.Info, new ShowMessages("Finalizing parameter update.", "コンタミテーブルのFlash書き込みを終了しています"));
            // WriteEndWithoutReboot ends the write without a reboot; the reboot comes later in
            // ClearParameters.
            var feFinalizeCommandResult = SafetyFE.Send(SafetyFEParams.WriteEndWithoutReboot);
            if (feFinalizeCommandResult.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to finalize parameter update.", "安全FEコマンドエラー：コンタミテーブルのFlash書き込み終了処理が失敗しました"));
                return false;
            }

            ThrowExceptionIfMainTaskCanceled();

            return true;
        }

        /// <summary>
        /// センサに書き込んだコンタミテーブルの値をベリファイチェックのために読み出します。
        /// コンタミテーブルの判定条件に従い、コンタミチェックを行います。
        /// </summary>
        private bool CheckContamiValue()
        {
            ThrowExceptionIfMainTaskCanceled();

            OutputLogs(NoticeLevel.Info, new ShowMessages("Verifying parameters in sensor.", "センサに書き込んだコンタミテーブル値を読み出し確認します"));
            int[] lowContamiTable;
            int[] highContamiTable;
            // The written table is read back through the same path that read the pre-adjust
            // values.
            bool IsSucceedReadTable = ReadContamiTable(out lowContamiTable, out highContamiTable);
            if (!IsSucceedReadTable)
            {
                return false;
            }

            Func<int, bool> isValidValue = (int value) =>
            {
                if (value < Config.MinContamiDAValue || value > Config.MaxContamiDAValue) { return false; }
                return true;
            };
            for (int channel = 0; channel < Config.MaxContamiChannel; channel++)
            {
                if (!isValidValue(lowContamiTable[channel]) || !isValidValue(highContamiTable[channel]))
                {
                    // 算出後に不正なコンタミ調整値を出力しているため、ここには入らない想定
                    OutputLogs(NoticeLevel.Error, new ShowMessages("Adjust parameters are illegal.", "コンタミテーブルの読み込み値が異常です（channel:" + (channel + 1) + " Low=" + lowContamiTable[channel] + " High=" + highContamiTable[channel] + "）"));
                    return false;
                }
                // The read-back Low must equal the stored Low final plus the offset, and the
                // read-back High must equal the High final exactly.
                if (lowContamiTable[channel] != resultValue.Low.final[channel] + Config.LowDAValueOffset || highContamiTable[channel] != resultValue.High.final[channel])
                {
                    OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to verify parameters.", "コンタミテーブル読み込み値のベリファイエラーです"));
                    return false;
                }
            }

            ThrowExceptionIfMainTaskCanceled();

            for (int channel = 0; channel < Config.MaxContamiChannel; channel++)
            {
                // The checks are built from the read-back values with 1-based channels. They
                // replace the lowCheck/highCheck entries that CancelMainExec and IsCheckCompleted
                // read.
                lowCheck[channel] = new ContamiCheck(DASelectType.Low, channel + 1, lowContamiTable[channel]);
                highCheck[channel] = new ContamiCheck(DASelectType.High, channel + 1, highContamiTable[channel]);
            }

            OutputLogs(NoticeLevel.Info, new ShowMessages("Checking parameters.", "コンタミ値のチェックを開始します"));

            // All Low checks run before any High check. Only a calculation error returns false; an
            // invalid value is output with IsValidValue false and judged later by
            // IsCheckCompleted.
            foreach (var item in lowCheck)
            {
                item.StartCalculation();
                if (item.IsErrorOccured)
                {
                    OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to check Channel " + item.CheckResult.channel + ".", "（Low側channel" + item.CheckResult.channel + "）" + item.ErrorDetailMessage.Detail));
                    return false;
                }
                // CheckResult.channel is 1-based, so subtracting 1 gives the 0-based innerChannel.
                OutputParameters(ParameterType.CheckContamiValue, DASelectType.Low, item.CheckResult.channel - 1, item.CheckResult.checkAverage, item.CheckResult.IsValidValue);
            }

            ThrowExceptionIfMainTaskCanceled();

            foreach (var item in highCheck)
            {
                item.StartCalculation();
                if (item.IsErrorOccured)
                {
                    OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to check Channel " + item.CheckResult.channel + ".", "（High側channel" + item.CheckResult.channel + "）" + item.ErrorDetailMessage.Detail));
                    return false;
                }
                OutputParameters(ParameterType.CheckContamiValue, DASelectType.High, item.CheckResult.channel - 1, item.CheckResult.checkAverage, item.CheckResult.IsValidValue);
            }

            return true;
        }

        /// <summary>
        /// Returns true only when every Low and High check reports IsValidValue; once result is
        /// false, &amp;&amp; skips reading the remaining results. The arrays must be filled by
        /// CheckContamiValue first, because reaching a null entry while result is still true
        /// throws.
        /// </summary>
        private bool IsCheckCompleted()
        {
            bool result = true;
            foreach (var check in lowCheck)
            {
                result = result && check.CheckResult.IsValidValue;
            }
            foreach (var check in highCheck)
            {
                result = result && check.CheckResult.IsValidValue;
            }
            return result;
        }

        /// <summary>
        /// Resrved1,2,3,4,5をCWで初期化します。
        /// DevModeコマンド実行用パラメータの設定を無しに戻します。
        /// コンタミ調整フラグを下げるため、センサーをリブートさせます。
        /// </summary>
        private bool ClearParameters()
        {
            ThrowExceptionIfMainTaskCanceled();

            OutputLogs(NoticeLevel.Info, new ShowMessages("Finalizing adjustment.", "Reservedパラメータのリセット、DeveloperModeの復帰を行います"));
            // The order is reset, verify, adjusting flag off, then reboot; any failure stops the
            // sequence at that step.
            bool ResetResult = ResetParameters();
            if (!ResetResult)
            {
                return false;
            }

            OutputLogs(NoticeLevel.Info, new ShowMessages("Finalizing adjustment.", "クリアしたパラメータのベリファイを行います"));
            bool IsSucceedVerify = VerifyParameters();
            if (!IsSucceedVerify)
            {
                return false;
            }

            OutputLogs(NoticeLevel.Info, new ShowMessages("Finalizing adjustment.", "コンタミ調整フラグをOFFにします"));
            // ContamiAdjustingEndValue clears the flag that PrepareAdjust set with
            // ContamiAdjustingStartValue.
            var commandResult = SharpCW.Send(SharpCWParams.ContamiAdjustingFlagSet, CommandConfig.ContamiAdjustingEndValue);
            if (commandResult.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to finalize adjustment.", "#CWコマンドエラー：コンタミ調整フラグをOFFにできませんでした"));
                return false;
            }

            bool commandResult_Reboot = RebootSensor(new ShowMessages("Rebooting sensor to reflect parameters.", "パラメータ設定を反映させるため、センサを再起動します"), Config.RebootWaitTime);
            if (!commandResult_Reboot)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The five parameter writes log their failures but do not stop; only a failed
        /// DeveloperMode write returns false. Most of the skipped failures are caught afterwards by
        /// the read-back in VerifyParameters.
        /// </summary>
        private bool ResetParameters()
        {
            // The two threshold parameters changed in PrepareAdjust are set back to
            // ContamiDefaultCheckThreshold.
            var cwCommandResult_res1 = SharpCW.Send(SharpCWParams.ContamiThresholdLow, Config.ContamiDefaultCheckThreshold);
            if (cwCommandResult_res1.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to reset sensor parameter.", "#CWコマンドエラー：Reserved1パラメータ（コンタミ閾値（LOW）の再設定(50)に失敗しました）"));
            }

            var cwCommandResult_res2 = SharpCW.Send(SharpCWParams.ContamiThresholdHigh, Config.ContamiDefaultCheckThreshold);
            if (cwCommandResult_res2.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to reset sensor parameter.", "#CWコマンドエラー：Reserved2パラメータ（コンタミ閾値（HIGH）の再設定(50)に失敗しました）"));
            }

            var cwCommandResult_res3 = SharpCW.Send(SharpCWParams.Reserved3, Config.ContamiCheckParamsResetValue);
            if (cwCommandResult_res3.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to reset sensor parameter.", "#CWコマンドエラー：Reserved3パラメータの再設定(0)に失敗しました"));
            }

            var cwCommandResult_res4 = SharpCW.Send(SharpCWParams.ContamiChannelSet, Config.ContamiCheckParamsResetValue);
            if (cwCommandResult_res4.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to reset sensor parameter.", "#CWコマンドエラー：Reserved4パラメータの再設定(0)に失敗しました"));
            }

            var cwCommandResult_res5 = SharpCW.Send(SharpCWParams.DAValueSet, Config.ContamiCheckParamsResetValue);
            if (cwCommandResult_res5.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to reset sensor parameter.", "#CWコマンドエラー：Reserved5パラメータの再設定(0)に失敗しました"));
            }

            // DeveloperMode goes back to CalcDisable, undoing the CalcEnable value set in
            // PrepareAdjust.
            var cwCommandResult_dev = SharpCW.Send(SharpCWParams.DeveloperModeSet, CommandConfig.DeveloperModeCalcDisableValue);
            if (cwCommandResult_dev.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to reset sensor parameter.", "#CWコマンドエラー：DeveloperModeを0に変更できませんでした"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each parameter is read back and compared as text. The CommandConfig length members are
        /// used as numeric format strings, so the expected value is zero-padded; under a format of
        /// "D3", for example, 50 becomes "050".
        /// </summary>
        private bool VerifyParameters()
        {
            var result_res1 = SharpCR.Send(SharpCRParams.ContamiThresholdLow);
            if (result_res1.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to obtain sensor parameter.", "#CRコマンドエラー：Reserved1パラメータの読み出しに失敗しました"));
                return false;
            }
            if (result_res1.ParameterValue != Config.ContamiDefaultCheckThreshold.ToString(CommandConfig.ContamiThresholdParamsLength))
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to verify sensor parameter.", "Reserved1パラメータが正常にリセットされませんでした"));
                return false;
            }

            var result_res2 = SharpCR.Send(SharpCRParams.ContamiThresholdHigh);
            if (result_res2.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to obtain sensor parameter.", "#CRコマンドエラー：Reserved2パラメータの読み出しに失敗しました"));
                return false;
            }
            if (result_res2.ParameterValue != Config.ContamiDefaultCheckThreshold.ToString(CommandConfig.ContamiThresholdParamsLength))
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to verify sensor parameter.", "Reserved2パラメータが正常にリセットされませんでした"));
                return false;
            }

            var result_res3 = SharpCR.Send(SharpCRParams.Reserved3);
            if (result_res3.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to obtain sensor parameter.", "#CRコマンドエラー：Reserved3パラメータの読み出しに失敗しました"));
                return false;
            }
            // Reserved3 is formatted like Reserved4. It is the only mismatch here that does not
            // return false.
            if (result_res3.ParameterValue != Config.ContamiCheckParamsResetValue.ToString(CommandConfig.ContamiChannelSetParamLength))
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to verify sensor parameter.", "Reserved3パラメータが正常にリセットされませんでした"));
                // 本体にはNGログのみ、画面表示には反映しない
            }

            var result_res4 = SharpCR.Send(SharpCRParams.ContamiChannel);
            if (result_res4.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to obtain sensor parameter.", "#CRコマンドエラー：Reserved4パラメータの読み出しに失敗しました"));
                return false;
            }
            if (result_res4.ParameterValue != Config.ContamiCheckParamsResetValue.ToString(CommandConfig.ContamiChannelSetParamLength))
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to verify sensor parameter.", "Reserved4パラメータが正常にリセットされませんでした"));
                return false;
            }

            var result_res5 = SharpCR.Send(SharpCRParams.DAValue);
            if (result_res5.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to obtain sensor parameter.", "#CRコマンドエラー：Reserved5パラメータの読み出しに失敗しました"));
                return false;
            }
            if (result_res5.ParameterValue != Config.ContamiCheckParamsResetValue.ToString(CommandConfig.DAValueSetParamLength))
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to verify sensor parameter.", "Reserved5パラメータが正常にリセットされませんでした"));
                return false;
            }

            var result_dev = SharpCR.Send(SharpCRParams.DeveloperMode);
            if (result_dev.CommunicationStatus != CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to obtain sensor parameter.", "#CRコマンドエラー：DeveloperModeの読み出しに失敗しました"));
                return false;
            }
            // DeveloperMode is the last check; true is returned only when every comparison except
            // Reserved3's has matched.
            if (result_dev.ParameterValue != CommandConfig.DeveloperModeCalcDisableValue.ToString(CommandConfig.DeveloperModeChangeParamLength))
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to verify sensor parameter.", "#CRコマンドエラー：DeveloperModeが正常に初期化されませんでした"));
                return false;
            }

            return true;
        }
    }
}
