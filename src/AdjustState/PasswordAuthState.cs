/*
 * Authenticates a password before adjustment proceeds. Exec maps the three-way
 * PasswordAuthCallback result onto CalcResult. Transit moves to a new PrepareState on OK, or keeps
 * this instance on any failure. A user's Cancel answer is stored separately as
 * PasswordAuthCanceled so that FinalizeExec can show its own dialog. Unlike the calculation and
 * clear states, this class does not enable detailed logging and writes no result file.
 */
namespace BRIVETEC.AdjustState
{
    using System;

    class PasswordAuthState : BaseAdjustState
    {
        /// <summary>
        /// パスワード認証コールバック処理関数です。
        /// </summary>
        public static Func<PasswordAuthResult> PasswordAuthCallback { private get; set; }

        /// <summary>
        /// 実施処理を行います。
        /// </summary>
        public override void Exec()
        {
            try
            {
                if (this.CalcResult == StateResult.NotStarted)
                {
                    // Calculating is set before the callback, so a non-cancellation exception from
                    // it leaves that value in place and Transit will then throw.
                    this.CalcResult = StateResult.Calculating;

                    var result = PasswordAuthCallback();
                    // Any result other than OK or Cancel is treated as an error.
                    if (result == PasswordAuthResult.OK)
                    {
                        this.CalcResult = StateResult.Completed;
                    }
                    else if (result == PasswordAuthResult.Cancel)
                    {
                        this.CalcResult = StateResult.PasswordAuthCanceled;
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
                // A thrown cancellation is different from the user's Cancel answer: it records
                // Canceled and asks the system state to move to Stopping.
                this.CalcResult = StateResult.Canceled;
                BaseAdjustState.SetSystemStateCallback(ApplicationState.Stopping);
            }
        }

        public override IAdjustState Transit()
        {
            IAdjustState result;
            // Three failure results keep this instance current; NotStarted or Calculating is
            // treated as inconsistent and throws.
            switch (this.CalcResult)
            {
                case StateResult.Completed:
                    result = new PrepareState();
                    break;

                // 調整途中で異常が発生・中断された場合
                case StateResult.Canceled:
                case StateResult.ErrorOccured:
                // ユーザによりキャンセルされた場合
                case StateResult.PasswordAuthCanceled:
                    result = this;
                    break;

                // それ以外は計算状態の不整合
                default:
                    throw new InvalidOperationException();
            }

            return result;
        }

        public override void FinalizeExec()
        {
            // Only a user cancel gets the dedicated message. Canceled and ErrorOccured both take
            // the else branch and show the password-retrieval failure text.
            if (this.CalcResult == StateResult.PasswordAuthCanceled)
            {
                BaseAdjustState.AsyncShowLogsCallback(
                    NoticeLevel.DialogNG,
                    new ShowMessages("Adjustment is not started due to password authentication failure.", "パスワード認証がキャンセルされたため、調整は開始されませんでした"));
            }
            else
            {
                BaseAdjustState.AsyncShowLogsCallback(
                    NoticeLevel.DialogNG,
                    new ShowMessages(BaseAdjustState.FailedText, "パスワード取得失敗により、調整は開始されませんでした"));
            }
        }
    }
}
