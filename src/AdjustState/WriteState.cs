/*
 * Adjustment step that writes the adjustment values. Exec calls the injected WriteCallback once,
 * and Transit advances to CheckState on success or keeps this instance on error or cancel.
 * FinalizeExec saves the partial results to a file and shows why the adjustment did not finish.
 */
using System;

namespace BRIVETEC.AdjustState
{
    /// <summary>
    /// 調整値の書き込みクラス
    /// </summary>
    internal class WriteState : BaseAdjustState
    {
        /// <summary>
        /// 調整値の書き込み処理の注入先プロパティ
        /// </summary>
        public static Func<bool> WriteCallback { private get; set; }

        /// <summary>
        /// 新規インスタンス作成
        /// </summary>
        public WriteState() : base()
        {
            // 詳細ログのファイル出力可否
            this.IsDetailLogFileOutputEnable = true;
        }

        /// <summary>
        /// メインとなる計算処理群
        /// </summary>
        public override void Exec()
        {
            if(this.CalcResult == StateResult.NotStarted)
            {
                this.CalcResult = StateResult.Calculating;

                // WriteCallback is static and shared by every WriteState, so it has to be assigned
                // before Exec runs; otherwise invoking it throws NullReferenceException. A false
                // return marks the state ErrorOccured.
                bool isSuccess = WriteCallback();
                if(isSuccess)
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
                    to = new CheckState();
                    break;

                case StateResult.Canceled:
                case StateResult.ErrorOccured:
                    to =  this;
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
            AsyncShowLogsCallback(NoticeLevel.Info, new ShowMessages("Saving data in a file.", "調整が完了しなかったため、調整結果の途中経過をファイル出力します"));
            bool saveFileSuccess = OutputFileCallback();
            // A failed save only adds a status-line error; the dialog below is still shown.
            if (!saveFileSuccess)
            {
                AsyncShowLogsCallback(NoticeLevel.Error, new ShowMessages("Failed to save log file.", "結果ファイルの出力に失敗しました"));
            }

            // Any result other than Canceled, such as ErrorOccured, gets the write-failure dialog.
            if(this.CalcResult == StateResult.Canceled)
            {
                // 途中キャンセルの場合
                AsyncShowLogsCallback(NoticeLevel.DialogNG, new ShowMessages(FailedText, "調整途中で中断されたため、調整は正常に完了していません"));
            }
            else
            {
                // 計算失敗してるはずだからよしなにログ表示
                AsyncShowLogsCallback(NoticeLevel.DialogNG, new ShowMessages(FailedText, "コンタミテーブル調整値の書き込みに失敗したため、調整は正常に完了していません"));
            }

            // Detailed log output is switched off only after the partial results have been written
            // above.
            this.IsDetailLogFileOutputEnable = false;
        }
    }
}
