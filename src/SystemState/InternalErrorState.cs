/*
 * Represents the internal-error system state as a single lazily created instance that blocks
 * normal operation. Transit passes only InternalError on to the base TransitState; every other
 * request, such as Stopping, keeps this state current. Change disables every control except
 * disconnection and resets the adjust button text. The constructor sets both command flags to
 * false, so neither execution nor cancellation is offered while in this state.
 */
namespace BRIVETEC.SystemState
{
    using System;

    /// <summary>
    /// 内部異常状態クラスです。
    /// エラーポップアップ表示後、復旧作業が必要であることを示します。
    /// </summary>
    internal class InternalErrorState : BaseSystemState
    {
        /// <summary>
        /// 状態の実体を取得または設定します。
        /// </summary>
        private static InternalErrorState Entity { get; set; }

        /// <summary>
        /// 実行コマンドが送信可能かどうかを示す値を取得します。
        /// </summary>
        public override bool IsExecutable { get; protected set; }

        /// <summary>
        /// キャンセルコマンドが送信可能かどうかを示す値を取得します。
        /// </summary>
        public override bool IsCancelable { get; protected set; }

        /// <summary>
        /// <see cref="InternalErrorState"/>クラスの実態を取得します。
        /// </summary>
        /// <returns>内部異常クラスをISystemStateインスタンスとして返します。</returns>
        public static ISystemState GetState()
        {
            // The instance is created on the first call and then returned unchanged on every later
            // call.
            if (InternalErrorState.Entity == null)
            {
                InternalErrorState.Entity = new InternalErrorState();
            }

            return InternalErrorState.Entity;
        }

        /// <summary>
        /// <see cref="InternalErrorState"/> クラスのインスタンスを初期化します。
        /// </summary>
        private InternalErrorState()
        {
            // コマンド送信可否を決定
            this.IsExecutable = false;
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
            switch (nextState)
            {
                // エラー終了のみ許容する
                case ApplicationState.InternalError:
                    // The result for InternalError is whatever the base TransitState returns.
                    return this.TransitState(nextState);
                default:
                    // Any other request returns this same instance, so leaving this state can only
                    // go through the InternalError case.
                    return this;
            }
        }

        /// <summary>
        /// 状態に沿ったUI操作行います。
        /// </summary>
        public override void Change()
        {
            BaseSystemState.UI.AsyncSwitchSearchEnable(false);
            BaseSystemState.UI.AsyncSwitchConnectionEnable(false);
            // Disconnection is the only control left enabled; search, connect, port list, adjust,
            // folder and input are all turned off.
            BaseSystemState.UI.AsyncSwitchDisconnectionEnable(true);
            BaseSystemState.UI.AsyncSwitchCOMListEnable(false);
            BaseSystemState.UI.AsyncSwitchAdjustEnable(false);
            BaseSystemState.UI.AsyncChangeAdjustText("Start" + Environment.NewLine + "Adjustment", "調整開始");
            BaseSystemState.UI.AsyncSwitchFolderSelectEnable(false);
            BaseSystemState.UI.AsyncSwitchInputEnable(false);
            // Clearing IsAdjusting means the UI no longer treats an adjustment as running once
            // this state is shown.
            BaseSystemState.UI.IsAdjusting = false;
        }
    }
}
