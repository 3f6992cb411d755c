/*
 * Runs the adjustment on a background task and handles start, stop and shutdown requests from the
 * UI. AsyncStartAdjust either starts StartAdjust, which steps the adjust-state machine until a
 * terminal result, or requests cancellation while a run is cancelable. A continuation finalizes
 * the state, sets the system state and disposes the token. Cancellation is cooperative:
 * CancelMainExec sets the token and the calculators' IsTerminated flags.
 * ThrowExceptionIfMainTaskCanceled, called between steps, turns the request into an exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BRIVETEC.AdjustState;
using BRIVETEC.SystemState;

namespace BRIVETEC
{
    internal partial class OpticalWindowAdjuster
    {
        /// <summary>
        /// 調整を開始し、他の処理が行われていなければ本体処理を開始します。
        /// </summary>
        private void AsyncStartAdjust()
        {
            // The same callback both starts and stops a run, depending on the current system
            // state.
            if (currentSystemState.IsExecutable)
            {
                mainTaskCancelToken = new CancellationTokenSource();
                UI.AsyncShowSerialNumber(string.Empty);
                // The start time is set here and later used by PrePrepareExecution when it sets up
                // the output files.
                adjustStartTime = DateTime.Now;
                outputManager.RefreshValues();
                adjustTask = Task.Factory.StartNew(StartAdjust, mainTaskCancelToken.Token).ContinueWith((antecedent) =>
                {
                    // どの状態でも捕捉されない例外で止まった場合、状態は計算途中のまま残るため、エラー終了とする
                    if (antecedent.IsFaulted)
                    {
                        OutputLogs(NoticeLevel.Error, new ShowMessages("An unexpected error occurred.", "予期しないエラーが発生しました：" + antecedent.Exception.InnerException.Message));
                    }
                    // FinalizeExec runs for every outcome, before the system state is chosen.
                    currentAdjustState.FinalizeExec();
                    if (antecedent.IsFaulted)
                    {
                        SetSystemState(ApplicationState.InternalError);
                    }
                    else
                    {
                        currentAdjustState.SetSystemStateByResult();
                    }

                    if (currentAdjustState.CalcResult == StateResult.Canceled)
                    {
                        OutputLogs(NoticeLevel.Error, new ShowMessages("Adjustment terminated.", "調整を中止しました"));
                    }
                    // The token is disposed and nulled, so ThrowExceptionIfMainTaskCanceled and
                    // CancelMainExec need a run in progress.
                    mainTaskCancelToken.Dispose();
                    mainTaskCancelToken = null;
                });
            }
            else if (currentSystemState.IsCancelable)
            {
                SetSystemState(ApplicationState.Stopping);
                CancelMainExec();
            }
        }

        private void StartAdjust()
        {
            UI.AsyncResetParameters();

            SetSystemState(ApplicationState.Calculating);

            currentAdjustState = new InitializeState();
            do
            {
                // Exec runs the step and Transit picks the next state; the loop condition is
                // tested on the state that Transit returned.
                currentAdjustState.Exec();
                currentAdjustState = currentAdjustState.Transit();
            } while (!(currentAdjustState.IsAdjustCompleted ||
                        currentAdjustState.CalcResult == StateResult.PasswordAuthCanceled ||
                        currentAdjustState.CalcResult == StateResult.Canceled ||
                        currentAdjustState.CalcResult == StateResult.ErrorOccured ||
                        currentAdjustState.CalcResult == StateResult.FileCreateTestError ||
                        currentAdjustState.CalcResult == StateResult.MasterSlaveSettingCheckError));
        }

        /// <summary>
        /// メインタスクをキャンセルします。
        /// </summary>
        private void CancelMainExec()
        {
            OutputLogs(NoticeLevel.Info, new ShowMessages("Terminating adjustment.", "調整を中止しています"));
            mainTaskCancelToken.Cancel();
            for (int i = 0; i < Config.MaxContamiChannel; i++)
            {
                // The null checks are needed because the check entries exist only after
                // CheckContamiValue has created them.
                if (lowAdjust != null && lowAdjust[i] != null) lowAdjust[i].IsTerminated = true;
                if (lowCheck != null && lowCheck[i] != null) lowCheck[i].IsTerminated = true;
                if (highCheck != null && highCheck[i] != null) highCheck[i].IsTerminated = true;
            }
        }

        /// <summary>
        /// メインタスクのキャンセルが要求されている場合、例外を発生させます。
        /// 本メソッド内かつ、メインタスク内でのみ実行してください。
        /// </summary>
        private void ThrowExceptionIfMainTaskCanceled()
        {
            // A cancel request is acted on only while the system state is cancelable.
            if (currentSystemState.IsCancelable)
            {
                if (mainTaskCancelToken.Token.IsCancellationRequested)
                {
                    throw new OperationCanceledException();
                }
            }
        }

        /// <summary>
        /// アプリケーション終了時の処理を行います。
        /// </summary>
        private void ExitApplication()
        {
            // Polls ten times, sleeping FinalizeWaitTime/10 each time; for example, 3000 gives 300
            // ms steps. Only a Canceled or RanToCompletion task leads to a disconnect.
            for (int i = 0; i < 10; i++)
            {
                Thread.Sleep(Config.FinalizeWaitTime / 10);
                Application.DoEvents();
                if (adjustTask != null)
                {
                    if (adjustTask.Status == TaskStatus.Canceled || adjustTask.Status == TaskStatus.RanToCompletion)
                    {
                        currentConnection.Disconnect();
                        SetSystemState(ApplicationState.Disconnected);
                        break;
                    }
                }
            }
            adjustTask = null;
            // Files are written here only if the run did not already write them.
            if (!outputManager.IsFileOutputCompleted)
            {
                OutputLogs(NoticeLevel.Info, new ShowMessages("Saving data to a file.", "強制終了により、調整結果の詳細をファイル出力します"));
                outputManager.OutputAllFiles();
            }
            Application.DoEvents();
        }
    }
}
