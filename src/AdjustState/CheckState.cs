using System;

namespace BRIVETEC.AdjustState
{
    /// <summary>
    /// 書き込んだ調整値のチェッククラス
    /// </summary>
    internal class CheckState : BaseAdjustState
    {
        /// <summary>
        /// 調整値のチェック処理の注入先プロパティ
        /// </summary>
        public static Func<bool> CheckCallback { private get; set; }

        /// <summary>
        /// 全チャンネルのチェック結果判定処理の注入先プロパティ
        /// </summary>
        public static Func<bool> CheckAllChannelResultCallback { private get; set; }

        /// <summary>
        /// チェック処理自体は正常に終了したか
        /// </summary>
        private bool isCheckExecuted;

        /// <summary>
        /// 新規インスタンス作成
        /// </summary>
        public CheckState() : base()
        {
            // 詳細ログのファイル出力可否
            this.IsDetailLogFileOutputEnable = true;
        }

        /// <summary>
        /// メインとなる計算処理群
        /// </summary>
        public override void Exec()
        {
            try
            {
                if (this.CalcResult == StateResult.NotStarted)
                {
                    this.CalcResult = StateResult.Calculating;

                    // Kept in a field so FinalizeExec can tell a check that ran but returned NG
                    // from an error while checking.
                    this.isCheckExecuted = CheckCallback();
                    // The && skips the all-channel judgement when the check itself failed. In that
                    // case CheckAllChannelResultCallback is never called.
                    if (this.isCheckExecuted && CheckAllChannelResultCallback())
                    {
                        this.CalcResult = StateResult.Completed;
                    }
                    else
                    {
                        this.CalcResult = StateResult.ErrorOccured;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                this.CalcResult = StateResult.Canceled;
                // A cancellation also asks the application to stop. It is reported as Canceled
                // rather than as a check failure.
                SetSystemStateCallback(ApplicationState.Stopping);
            }
        }

        /// <summary>
        /// 遷移先判断
        /// </summary>
        /// <returns>置き換わる自クラス</returns>
        public override IAdjustState Transit()
        {
            IAdjustState to;

            switch (this.CalcResult)
            {
                case StateResult.Completed:
                    // A passed check moves on to ClearState.
                    to = new ClearState();
                    break;

                case StateResult.Canceled:
                case StateResult.ErrorOccured:
                    // On a failure the same instance is returned, so FinalizeExec here reports the
                    // check outcome.
                    to = this;
                    break;

                default:
                    throw new InvalidOperationException();
            }

            return to;
        }

        /// <summary>
        /// 最終処理
        /// </summary>
        public override void FinalizeExec()
        {
            // Partial results are saved before the failure dialog. A save failure is logged but
            // does not stop the report.
            AsyncShowLogsCallback(NoticeLevel.Info, new ShowMessages("Saving data in a file.", "調整が完了しなかったため、調整結果の途中経過をファイル出力します"));
            bool saveFileSuccess = OutputFileCallback();
            if (!saveFileSuccess)
            {
                AsyncShowLogsCallback(NoticeLevel.Error, new ShowMessages("Failed to save log file.", "結果ファイルの出力に失敗しました"));
            }

            // Canceled must be tested before isCheckExecuted. A cancellation thrown by the
            // all-channel judgement leaves isCheckExecuted true.
            if (this.CalcResult == StateResult.Canceled)
            {
                AsyncShowLogsCallback(NoticeLevel.DialogNG, new ShowMessages(FailedText, "調整途中で中断されたため、調整は正常に完了していません"));
            }
            else if (this.isCheckExecuted)
            {
                // The check ran but the all-channel result was NG.
                AsyncShowLogsCallback(NoticeLevel.DialogNG, new ShowMessages(FailedText, "コンタミ値のチェック結果がNGのため、調整は正常に完了していません"));
            }
            else
            {
                // CheckCallback itself returned false.
                AsyncShowLogsCallback(NoticeLevel.DialogNG, new ShowMessages(FailedText, "コンタミ値のチェック中にエラーが発生したため、調整は正常に完了していません"));
            }

            this.IsDetailLogFileOutputEnable = false;
        }
    }
}
