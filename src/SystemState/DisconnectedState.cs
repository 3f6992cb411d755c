/*
 * Represents the disconnected application state as one lazily created instance. It ignores
 * calculation and stop requests and, when entered, sets the UI for choosing a port and connecting.
 */
namespace BRIVETEC.SystemState
{
    using System;

    /// <summary>
    /// 切断状態を担当するクラス
    /// </summary>
    internal class DisconnectedState : BaseSystemState
    {
        /// <summary>
        /// 切断時状態インスタンス
        /// </summary>
        private static DisconnectedState Entity { get; set; }

        /// <summary>
        /// 実行可能かどうかを表す値を取得する。
        /// </summary>
        public override bool IsExecutable { get; protected set; }

        /// <summary>
        /// キャンセル可能かどうかを表す値を取得する。
        /// </summary>
        public override bool IsCancelable { get; protected set; }

        /// <summary>
        /// 状態のインスタンスを取得する。
        /// </summary>
        /// <returns>自状態のインスタンス</returns>
        public static ISystemState GetState()
        {
            if (Entity == null)
            {
                // Created on first request and reused afterwards, so all callers share one
                // instance.
                Entity = new DisconnectedState();
            }

            return Entity;
        }

        /// <summary>
        /// 状態遷移を行う
        /// </summary>
        /// <param name="nextState">次の状態</param>
        /// <returns>状態</returns>
        public override ISystemState Transit(ApplicationState nextState)
        {
            // Calculating and Stopping are ignored by returning this same state; every other
            // request goes to TransitState from the base class.
            if (nextState == ApplicationState.Calculating ||
                nextState == ApplicationState.Stopping)
            {
                return this;
            }
            else
            {
                return this.TransitState(nextState);
            }
        }

        /// <summary>
        /// 状態の文言と活性状態、終了確認状態を変更する
        /// </summary>
        public override void Change()
        {
            // 「接続」ボタンを操作可能に設定する
            UI.AsyncSwitchSearchEnable(true);
            // Connect, the port list, folder selection and input are enabled, Disconnect and
            // Adjust are disabled, and the adjust button gets back its start label.
            UI.AsyncSwitchConnectionEnable(true);
            UI.AsyncSwitchDisconnectionEnable(false);
            UI.AsyncSwitchCOMListEnable(true);
            UI.AsyncSwitchAdjustEnable(false);
            UI.AsyncChangeAdjustText("Start" + Environment.NewLine + "Adjustment", "調整開始");
            UI.AsyncSwitchFolderSelectEnable(true);
            UI.AsyncSwitchInputEnable(true);
            UI.IsAdjusting = false;
        }

        #region 内部メソッド

        /// <summary>
        /// 状態クラスの初期化を行う。
        /// </summary>
        private DisconnectedState()
        {
            // Neither executing nor cancelling is allowed while disconnected.
            this.IsExecutable = false;
            this.IsCancelable = false;
        }

        #endregion
    }
}
