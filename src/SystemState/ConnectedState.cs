/*
 * Represents the connected-but-idle system state as a single lazily created instance. GetState
 * always returns the same object. Transit decides which requested states may follow, and Change
 * sets the UI so the user can disconnect, choose a folder, enter input and start adjustment, while
 * search, connect and port selection are disabled. A Stopping request is refused and this state
 * stays current; every other request goes through the base TransitState.
 */
namespace BRIVETEC.SystemState
{
    using System;

    /// <summary>
    /// 接続完了状態クラスです。
    /// 調整は未実施状態となります。
    /// </summary>
    internal class ConnectedState : BaseSystemState
    {
        /// <summary>
        /// 状態の実体を取得または設定します。
        /// </summary>
        private static ConnectedState Entity { get; set; }

        /// <summary>
        /// 実行コマンドが送信可能かどうかを示す値を取得します。
        /// </summary>
        public override bool IsExecutable { get; protected set; }

        /// <summary>
        /// キャンセルコマンドが送信可能かどうかを示す値を取得します。
        /// </summary>
        public override bool IsCancelable { get; protected set; }

        /// <summary>
        /// <see cref="ConnectedState"/>クラスの実態を取得します。
        /// </summary>
        /// <returns>接続完了クラスをISystemStateインスタンスとして返します。</returns>
        public static ISystemState GetState()
        {
            // The instance is created on the first request and reused afterwards, so the
            // constructor sets the command flags only once.
            if (ConnectedState.Entity == null)
            {
                ConnectedState.Entity = new ConnectedState();
            }

            return ConnectedState.Entity;
        }

        /// <summary>
        /// <see cref="ConnectedState"/> クラスのインスタンスを初期化します。
        /// </summary>
        private ConnectedState()
        {
            // コマンド送信可否を決定
            this.IsExecutable = true;
            // Execution is allowed here, but there is nothing running yet to cancel.
            this.IsCancelable = false;
        }

        /// <summary>
        /// 現在の状態から次の状態への移行が妥当であるかを検証します。
        /// 正常な遷移が行われた場合、引数で渡された状態を返却、
        /// そうでない場合は現在の状態を返却します。
        /// </summary>
        /// <returns>次の状態を表すインスタンスを返却します。</returns>
        public override ISystemState Transit(ApplicationState nextState)
        {
            // Transit(Stopping) returns this instance unchanged. Any other value, for example
            // InternalError, returns whatever TransitState gives for it.
            switch (nextState)
            {
                // 停止処理中以外を許容する
                case ApplicationState.Stopping:
                    return this;
                default:
                    return this.TransitState(nextState);
            }
        }

        /// <summary>
        /// 状態に沿ったUI操作行います。
        /// </summary>
        public override void Change()
        {
            BaseSystemState.UI.AsyncSwitchSearchEnable(false);
            BaseSystemState.UI.AsyncSwitchConnectionEnable(false);
            BaseSystemState.UI.AsyncSwitchDisconnectionEnable(true);
            BaseSystemState.UI.AsyncSwitchCOMListEnable(false);
            BaseSystemState.UI.AsyncSwitchAdjustEnable(true);
            // The adjust button is reset to its start label, an English text with a line break
            // plus the Japanese text.
            BaseSystemState.UI.AsyncChangeAdjustText("Start" + Environment.NewLine + "Adjustment", "調整開始");
            BaseSystemState.UI.AsyncSwitchFolderSelectEnable(true);
            BaseSystemState.UI.AsyncSwitchInputEnable(true);
            // Clearing IsAdjusting keeps the UI flag consistent with the enabled start button.
            BaseSystemState.UI.IsAdjusting = false;
        }
    }
}
