/*
 * First step of the adjustment sequence. Exec runs the pre-preparation callback once and maps its
 * outcome to a StateResult. On success, Transit moves to password authentication or to
 * preparation, depending on Config; on any failure or cancel it stays in this state. FinalizeExec
 * turns the result into a DialogNG notice.
 */
using BRIVETEC.Command;
using System;

namespace BRIVETEC.AdjustState
{
    class InitializeState : BaseAdjustState
    {
        /// <summary>
        /// Must be assigned before Exec runs. Only its return value decides CalcResult, and it
        /// signals cancellation by throwing OperationCanceledException.
        /// </summary>
        public static Func<PrePrepareResult> PrePrepareCallback { private get; set; }

        public override void Exec()
        {
            try
            {
                // This guard makes the callback run only once. After any outcome CalcResult is no
                // longer NotStarted, so a later Exec call does nothing.
                if (CalcResult == StateResult.NotStarted)
                {
                    CalcResult = StateResult.Calculating;

                    //Pre Preparation
                    PrePrepareResult prePrepareResult = PrePrepareCallback();

                    // SerialGetError, MSGetError and SettingModeError have no dedicated result, so
                    // they fall to ErrorOccured.
                    if (prePrepareResult == PrePrepareResult.OK)
                        CalcResult = StateResult.Completed;
                    else if (prePrepareResult == PrePrepareResult.FileCreationError)
                        CalcResult = StateResult.FileCreateTestError;
                    else if (prePrepareResult == PrePrepareResult.MSSettingCheckError)
                        CalcResult = StateResult.MasterSlaveSettingCheckError;
                    else
                        CalcResult = StateResult.ErrorOccured;
                }
            }
            catch (OperationCanceledException)
            {
                // Only cancellation is caught here; any other exception leaves the method with
                // CalcResult still Calculating.
                CalcResult = StateResult.Canceled;
                SetSystemStateCallback(ApplicationState.Stopping);
            }
        }

        public override IAdjustState Transit()
        {
            // NotStarted and Calculating reach the default case and throw, so Transit must be
            // called after Exec has finished.
            switch (CalcResult)
            {
                case StateResult.Completed:
                    if (Config.PasswordAuthenticationEnable)
                        return new PasswordAuthState();
                    else
                        return new PrepareState();

                // Returning this keeps the sequence in this state. Because of the guard in Exec,
                // running Exec again changes nothing.
                case StateResult.ErrorOccured:
                    return this;

                case StateResult.FileCreateTestError:
                    return this;

                case StateResult.MasterSlaveSettingCheckError:
                    return this;

                case StateResult.Canceled:
                    return this;

                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Every branch raises a DialogNG notice with an English and a Japanese text. ErrorOccured,
        /// and any result without its own case, gets the generic error wording.
        /// </summary>
        public override void FinalizeExec()
        {
            if (CalcResult == StateResult.FileCreateTestError)
                AsyncShowLogsCallback(NoticeLevel.DialogNG,
                                    new ShowMessages("Can not create log file. " + Environment.NewLine +
                                                     "This application must be saved and executed from writable folder.",
                                                    "ファイル書き込み確認エラー：ログファイルが出力できません。" + Environment.NewLine +
                                                    "出力先にファイル書き込み可能なフォルダを指定してください"));
            else if (CalcResult == StateResult.MasterSlaveSettingCheckError)
                AsyncShowLogsCallback(NoticeLevel.DialogNG,
                                    new ShowMessages("Disable the master-slave function before the adjustment by this application.",
                                                    "マスタースレーブ設定エラー：" + Environment.NewLine +
                                                    "調整中はマスタースレーブ機能をOFFにしてください"));
            else if (CalcResult == StateResult.Canceled)
                AsyncShowLogsCallback(NoticeLevel.DialogNG, new ShowMessages(FailedText, "調整途中で中断されたため、調整は正常に完了していません"));
            else
                AsyncShowLogsCallback(NoticeLevel.DialogNG, new ShowMessages(FailedText, "エラーの発生により、調整は正常に完了していません"));
        }
    }
}
