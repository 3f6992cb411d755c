/*
 * Opens and closes the serial link to the sensor and reports each outcome to the main thread
 * through two callbacks. Connect opens the port and sets the Serial object and CRC calculator as
 * the static sending target of BaseSharp and BaseSafety. It then confirms the link with an IN
 * command; on failure it calls Disconnect, which sends PE, closes the port and reports the
 * disconnected state. While their enable flags are true, SetSystemStateCallback and
 * AsyncShowLogsCallback must be set before Connect or Disconnect runs, since both are invoked
 * without a null check.
 */
namespace BRIVETEC
{
    using System;
    using Com;
    using BRIVETEC.Command.CRC_Calculator;
    using BRIVETEC.Command;

    /// <summary>
    /// 機器との通信を実施するクラス
    /// </summary>
    internal class Connection
    {
        /// <summary>
        /// 現在の通信オブジェクト
        /// </summary>
        private Serial myCom;

        /// <summary>
        /// 受信データチェック用CRC計算オブジェクト
        /// </summary>
        private CRC myCRC;

        /// <summary>
        /// 現在の接続タイプ（シリアルorイーサネット）
        /// </summary>
        private ConnectionSelector currentConnectionType;

        /// <summary>
        /// 現在の通信先ポート
        /// </summary>
        public string CurrentCOMPort { get; private set; }

        #region メインスレッドでの詳細ログ取得設定

        /// <summary>
        /// ログメッセージ出力のON/OFFを設定する
        /// </summary>
        public bool IsLogOutputEnable { private get; set; }

        /// <summary>
        /// 状態遷移のON/OFFを設定する。
        /// </summary>
        public bool IsSystemStateTransitEnable { private get; set; }

        /// <summary>
        /// システム状態設定・取得用にメインスレッドの関数へのコールバックを設定する。
        /// </summary>
        public Action<ApplicationState> SetSystemStateCallback { private get; set; }

        /// <summary>
        /// メインスレッドのログ取得用関数へのコールバックを設定する。
        /// </summary>
        public Action<NoticeLevel, ShowMessages> AsyncShowLogsCallback { private get; set; }

        #endregion

        /// <summary>
        /// 機能を初期化する
        /// </summary>
        public Connection()
        {
            this.myCom = new Serial();
            this.myCRC = new CRC();
            // No shown code changes this value, so Connect and Disconnect take their Serial
            // branches.
            this.currentConnectionType = ConnectionSelector.Serial;

            // Empty until a connection is confirmed; Connect sets it only after IN succeeds, and
            // Disconnect clears it.
            this.CurrentCOMPort = "";
            this.IsLogOutputEnable = true;
            this.IsSystemStateTransitEnable = true;
        }

        /// <summary>
        /// ポートを検索する
        /// </summary>
        /// <returns>検出されたポートの一覧</returns>
        public string[] SearchSerialPorts()
        {
            return this.myCom.SearchUsbPortWithURG();
        }

        /// <summary>
        /// 指定シリアルポートに接続し、所定の結果であればシステム状態を接続済みにする。
        /// </summary>
        /// <param name="port"></param>
        /// <returns>シリアル接続の結果</returns>
        public bool Connect(string port)
        {
            bool isConnectionSucceeded = false;

            if (this.currentConnectionType == ConnectionSelector.Serial)
            {
                this.myCom.OpenPort(port);
                // Must run before any command is sent, because the static Send methods of the
                // command classes use the target set here, including SharpIN.Send just below.
                this.SwitchSendTarget(this.myCom, this.myCRC);
            }

            // コマンド「IN」をセンサーに送信
            SharpIN command = SharpIN.Send();

            // 返信内容をチェック
            if (command == null || command.CommunicationStatus != CommunicationStatus.OK)
            {
                // Disconnect reports "Disconnected." and the Disconnected state itself, so that
                // log line appears before the error message that follows.
                this.Disconnect();

                this.ShowLogs(NoticeLevel.Error, new ShowMessages("Failed to connect sensor.", "#INコマンドエラー：接続が正常に確立できませんでした"));
                isConnectionSucceeded = false;
            }
            else
            {
                // ステータス管理：接続済みへ
                this.SetSystemState(ApplicationState.Connected);

                // 画面にOK応答が取れた旨を表示
                this.ShowLogs(NoticeLevel.Info, new ShowMessages("Connected.", "#INコマンド正常返信：接続が正常に確立しました"));

                // 現在セット中のCOMポートを記録
                this.CurrentCOMPort = port;
                isConnectionSucceeded = true;
            }

            return isConnectionSucceeded;
        }

        /// <summary>
        /// 現在のシリアル接続を切断し、システム状態を切断状態にする。
        /// </summary>
        public void Disconnect()
        {
            // コマンド「PE」を送信
            SharpPE.Send();

            // 現在の接続が「シリアル」ならば通常の切断を行う。
            if (this.currentConnectionType == ConnectionSelector.Serial)
            {
                // PE is sent before the port closes, while the link is still open; this also
                // happens when Connect calls here after a failed IN.
                this.myCom.ClosePort();
                this.CurrentCOMPort = "";
            }

            //ステータスを更新
            this.SetSystemState(ApplicationState.Disconnected);
            this.ShowLogs(NoticeLevel.Info, new ShowMessages("Disconnected.", "切断しました"));
        }

        #region 内部メソッド

        /// <summary>
        /// 現在の通信先情報を渡す
        /// </summary>
        /// <param name="currentConnection"></param>
        /// <param name="myCrc"></param>
        private void SwitchSendTarget(ICommandSender currentConnection, CRC myCrc)
        {
            // Both command bases hold the connection and CRC in static members, so this one call
            // redirects every command type at once.
            BaseSharp.CurrentConnection = currentConnection;
            BaseSharp.MyCRC = myCrc;
            BaseSafety.CurrentConnection = currentConnection;
            BaseSafety.MyCRC = myCrc;
        }

        /// <summary>
        /// 画面上へログを出力する。
        /// </summary>
        /// <param name="level"></param>
        /// <param name="messages"></param>
        private void ShowLogs(NoticeLevel level, ShowMessages messages)
        {
            if (this.IsLogOutputEnable)
            {
                // With IsLogOutputEnable false the message is dropped, not queued.
                this.AsyncShowLogsCallback(level, messages);
            }
        }

        /// <summary>
        /// 通信を行うシステムの状態を設定する
        /// </summary>
        /// <param name="nextState"></param>
        private void SetSystemState(ApplicationState nextState)
        {
            if (this.IsSystemStateTransitEnable)
            {
                // With IsSystemStateTransitEnable false the requested state is discarded.
                this.SetSystemStateCallback(nextState);
            }
        }

        #endregion
    }
}
