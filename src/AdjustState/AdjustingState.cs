/*
 * Runs the calculation step of an adjustment as one state in a chain. Exec invokes the static
 * AdjustCallback once and records the outcome in CalcResult. Transit then picks the next state
 * from that outcome: a new WriteState on success, or this same instance on error or cancellation.
 * When the step did not succeed, FinalizeExec saves the partial results through the shared output
 * callback and shows a failure dialog. AdjustCallback must be assigned before Exec runs, because
 * it is called without a null check.
 */
namespace BRIVETEC.AdjustState
{
    using System;

    /// <summary>
    /// 計算状態クラスです。
    /// </summary>
    internal class AdjustingState : BaseAdjustState
    {
        /// <summary>
        /// パラメータ計算コールバック処理関数です。
        /// </summary>
        public static Func<bool> AdjustCallback { private get; set; }

        /// <summary>
        /// 初期化処理を行います。
        /// </summary>
        public AdjustingState()
        {
            // Detailed log output stays on for the life of this state and is switched off only at
            // the very end of FinalizeExec.
            this.IsDetailLogFileOutputEnable = true;
        }

        /// <summary>
        /// 実施処理を行います。
        /// </summary>
        public override void Exec()
        {
            try
            {
                // This guard keeps a second call to Exec from running the callback again once a
                // result has been recorded.
                if (this.CalcResult == StateResult.NotStarted)
                {
                    // CalcResult is set before the callback runs. If the callback throws anything
                    // other than OperationCanceledException, the exception leaves Exec and
                    // CalcResult stays Calculating, which makes a later Transit throw
                    // InvalidOperationException.
                    this.CalcResult = StateResult.Calculating;

                    var result = AdjustingState.AdjustCallback();

                    if (result)
                    {
                        this.CalcResult = StateResult.Completed;
                    }
                    else
                    {
                        this.CalcResult = StateResult.ErrorOccured;
                    }
                }
            }

            // キャンセルされた場合
            catch (OperationCanceledException)
            {
                // A cancellation thrown from inside the callback is recorded as Canceled, and the
                // application-wide state is asked to move to Stopping.
                this.CalcResult = StateResult.Canceled;
                BaseAdjustState.SetSystemStateCallback(ApplicationState.Stopping);
            }
        }

        /// <summary>
        /// 状態遷移処理を行います。
        /// </summary>
        /// <returns>次に遷移する状態を定義した変数を戻り値として返します。</returns>
        public override IAdjustState Transit()
        {
            IAdjustState result;

            // Only Completed, Canceled and ErrorOccured are valid here. NotStarted or Calculating
            // means Exec never finished and falls through to the exception.
            switch (this.CalcResult)
            {
                case StateResult.Completed:
                    result = new WriteState();
                    break;

                // 調整途中で異常が発生・中断された場合
                case StateResult.Canceled:
                case StateResult.ErrorOccured:
                    // Returning the current instance, rather than a new state, keeps this state
                    // and its recorded failure as the one handed back to the caller.
                    result = this;
                    break;

                // それ以外は計算状態の不整合
                default:
                    throw new InvalidOperationException();
            }

            return result;
        }

        /// <summary>
        /// 終了時の処理を行います。
        /// 正常に終了しなかった場合、結果ファイルを出力します。
        /// </summary>
        public override void FinalizeExec()
        {
            BaseAdjustState.AsyncShowLogsCallback(
                NoticeLevel.Info,
                new ShowMessages("Saving data in a file.", "調整が完了しなかったため、調整結果の途中経過をファイル出力します"));

            // ファイル出力
            var result = BaseAdjustState.OutputFileCallback();
            // The bool from OutputFileCallback is the only failure signal checked. Either way, the
            // failure dialog below is still shown.
            if (!result)
            {
                // 致命的ではないので、次の処理に進む
                BaseAdjustState.AsyncShowLogsCallback(
                    NoticeLevel.Error,
                    new ShowMessages("Failed to save log file.", "結果ファイルの出力に失敗しました"));
            }

            // 調整失敗のメッセージ出力
            if (this.CalcResult == StateResult.Canceled)
            {
                BaseAdjustState.AsyncShowLogsCallback(
                    NoticeLevel.DialogNG,
                    new ShowMessages(BaseAdjustState.FailedText, "調整途中で中断されたため、調整は正常に完了していません"));
            }
            else
            {
                BaseAdjustState.AsyncShowLogsCallback(
                    NoticeLevel.DialogNG,
                    new ShowMessages(BaseAdjustState.FailedText, "調整途中でエラーが発生したため、調整は正常に完了していません"));
            }
            // The flag is cleared only after the file output and both dialog messages have been
            // issued.
            this.IsDetailLogFileOutputEnable = false;
        }
    }
}
