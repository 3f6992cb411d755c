/*
 * Final output step of the adjustment state machine. Exec writes the detailed result file once
 * through the output callback. Transit moves to FinalizeState on success and keeps this instance
 * on error or cancel. FinalizeExec reports the failure in an error dialog and turns off detailed
 * log output.
 */
using System;

namespace BRIVETEC.AdjustState
{
    /// <summary>
    /// 調整結果のファイル出力状態
    /// </summary>
    internal class FileOutputState : BaseAdjustState
    {
        /// <summary>
        /// 新規インスタンス作成
        /// </summary>
        public FileOutputState() : base()
        {
            // 詳細ログのファイル出力可否
            this.IsDetailLogFileOutputEnable = true;
        }

        /// <summary>
        /// メインとなる計算処理群
        /// </summary>
        public override void Exec()
        {
            // The guard makes Exec do its work once; later calls, after CalcResult leaves
            // NotStarted, do nothing.
            if(this.CalcResult == StateResult.NotStarted)
            {
                // Set before the callback, so if OutputFileCallback throws, CalcResult stays
                // Calculating and Transit then throws InvalidOperationException.
                this.CalcResult = StateResult.Calculating;

                AsyncShowLogsCallback(NoticeLevel.Info, new ShowMessages("Saving data in a file.", "調整結果の詳細をファイル出力します"));
                bool saveFileSuccess = OutputFileCallback();
                if(saveFileSuccess)
                {
                    this.CalcResult = StateResult.Completed;
                }
                else
                {
                    this.CalcResult = StateResult.ErrorOccured;
                }
            }
        }

        /// <summary>
        /// 遷移先判断
        /// </summary>
        /// <returns>置き換わる自クラス</returns>
        public override IAdjustState Transit()
        {
            // 初期状態
            IAdjustState to;

            switch (this.CalcResult)
            {
                case StateResult.Completed:
                    to = new FinalizeState();
                    break;

                case StateResult.Canceled:
                case StateResult.ErrorOccured:
                    to = this;
                    break;

                // NotStarted and Calculating land here, so Transit has to be called only after
                // Exec has reached a final result.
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
            AsyncShowLogsCallback(NoticeLevel.DialogNG, new ShowMessages(FailedText, "ログファイル出力に失敗したため、調整は完了していません"));

            this.IsDetailLogFileOutputEnable = false;
        }
    }
}
