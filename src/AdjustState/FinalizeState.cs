/*
 * Ends a successful adjustment: it is created already Completed, does no work in Exec, keeps
 * itself as the next state, and only reports success when finalised.
 */
namespace BRIVETEC.AdjustState
{
    internal class FinalizeState : BaseAdjustState
    {
        internal FinalizeState()
        {
            // ここで初期化
            // リトライの前に初期化がかかった場合、前回の値がセットされて正常フラグの状態になっていることがある
            CalcResult = StateResult.Completed;
            IsAdjustCompleted = true;
            IsDetailLogFileOutputEnable = true;
        }

        public override void Exec()
        {
        }

        public override IAdjustState Transit()
        {
            // Returning itself makes this the end of the chain.
            return this;
        }

        public override void FinalizeExec()
        {
            // The same completion text is posted twice, once as an OK dialog and once as an info
            // log entry.
            AsyncShowLogsCallback(NoticeLevel.DialogOK, new ShowMessages(
                CompletedText,
                "調整：正常完了　チェック：全てOK　終了処理：正常完了")
            );

            AsyncShowLogsCallback(
                NoticeLevel.Info,
                                    new ShowMessages(
                                        CompletedText,
                                        "調整：正常完了　チェック：全てOK　終了処理：正常完了"
                                        )
                );

            // Detail logging is switched off once the report has been posted.
            IsDetailLogFileOutputEnable = false;
        }
    }
}
