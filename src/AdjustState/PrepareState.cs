/*
 * Runs the injected PrepareCallback once and records its outcome in CalcResult. On success it
 * hands over to a new AdjustingState. When preparation fails or is cancelled, the step stays
 * current, and FinalizeExec saves the partial results through OutputFileCallback and shows a
 * failure dialog whose text depends on whether it was cancelled. PrepareCallback must be set
 * before Exec is called.
 */
using System;

namespace BRIVETEC.AdjustState
{
    internal class PrepareState : BaseAdjustState
    {
        /// <summary>
        /// Set by the host; returns true when preparation succeeded and may throw
        /// OperationCanceledException to abort it.
        /// </summary>
        public static Func<bool> PrepareCallback { private get; set; }

        public PrepareState()
        {
            IsDetailLogFileOutputEnable = true;
        }

        public override void Exec()
        {
            try
            {
                // The NotStarted guard makes Exec run the callback at most once per instance;
                // repeated calls leave the result unchanged.
                if (CalcResult == StateResult.NotStarted)
                {
                    // Calculating is set before the call, so the step reads as in progress while
                    // the callback runs.
                    CalcResult = StateResult.Calculating;
                    var isCompleted = PrepareCallback();
                    if (isCompleted)
                    {
                        CalcResult = StateResult.Completed;
                    }
                    else
                    {
                        CalcResult = StateResult.ErrorOccured;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation records Canceled and moves the application into Stopping straight
                // away; any other exception propagates out of Exec.
                CalcResult = StateResult.Canceled;
                SetSystemStateCallback(ApplicationState.Stopping);
            }
        }

        public override IAdjustState Transit()
        {
            IAdjustState nextState;
            // Completed advances to a fresh AdjustingState, while Canceled or ErrorOccured keeps
            // this step so FinalizeExec can report the failure. Calling Transit while still
            // NotStarted, that is before Exec, throws.
            switch (CalcResult)
            {
                case StateResult.Completed:
                    nextState = new AdjustingState();
                    break;

                case StateResult.Canceled:
                case StateResult.ErrorOccured:
                    nextState = this;
                    break;

                default:
                    throw new InvalidOperationException();
            }
            return nextState;
        }



        public override void FinalizeExec()
        {
            AsyncShowLogsCallback(
                NoticeLevel.Info,
                                    new ShowMessages(
                                        "Saving data in a file.", //log file outputting .... 
                                        "調整が完了しなかったため、調整結果の途中経過をファイル出力します"
                                    )
                );

            // 計算結果をファイルに出力してから終了
            var isOutputted = OutputFileCallback();
            // A failed save is only logged; the failure dialog below is still shown.
            if (!isOutputted)
            {
                AsyncShowLogsCallback(
                    NoticeLevel.Error,
                                        new ShowMessages(
                                            "Failed to save log file.",
                                            "結果ファイルの出力に失敗しました"
                                        )
                    );
            }

            // Canceled gets the interrupted-midway text; any other result here is reported as a
            // failure to start.
            if (CalcResult == StateResult.Canceled)
            {
                AsyncShowLogsCallback(
                    NoticeLevel.DialogNG,
                                        new ShowMessages(
                                            FailedText,
                                            "調整途中で中断されたため、調整は正常に完了していません"
                                        )
);
            }
            else
            {
                AsyncShowLogsCallback(
                NoticeLevel.DialogNG,
                                    new ShowMessages(
                                        FailedText,
                                        "調整は正常に開始できませんでした"
                                    )
                );
            }


            IsDetailLogFileOutputEnable = false;
        }
    }
}
