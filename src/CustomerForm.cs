/*
 * Main window of the adjuster. Its buttons only forward to delegates injected by the controlling
 * code, and its public Async methods let other threads update controls by marshalling onto the UI
 * thread with Invoke. IsAdjusting and IsRebooting, set from outside, decide whether the window may
 * close, and isClosing then silences further log output. Password entry opens a modal PasswordForm
 * whose result comes back through the UserInputPassword callback registered in the constructor.
 * The callbacks must be assigned before the form is shown, because Shown already calls
 * SearchSerialPortsCallback.
 */
using System;
using System.Windows.Forms;

namespace BRIVETEC
{
    internal partial class CustomerForm : Form, IOpticalWindowAdjusterForm
    {
        /// <summary>
        /// COMとの通信と調整を同時にやるとCOMエラーが頻繁に発生するので，COM通信途中で画面を閉じるのは不可にしておく
        /// </summary>
        public bool IsAdjusting { private get; set; }

        /// <summary>
        /// センサーのリブート中フラグ
        /// リブート中にCOM通信を切ると次接続時にエラーになるので，リブート中でないことを確認して閉じるようにする
        /// </summary>
        public bool IsRebooting { private get; set; }

        private readonly string[] Headers = new string[] { "L0", "L1", "L2", "L3", "L4", "L5", "L6", "L7", "H0", "H1", "H2", "H3", "H4", "H5", "H6", "H7" };

        /// <summary>
        /// 調整ファイルの出力フォルダ
        /// </summary>
        public string FileOutputFolder { get; private set; }

        /// <summary>
        /// 調整目標値
        /// </summary>
        public int AdjustTargetValue { get; private set; }

        public CustomerForm()
        {
            // InitializeComponent has to run first, because it creates every control the later
            // lines and handlers use.
            InitializeComponent();

            this.MaximizeBox = false;
            // Together with the designer's FixedDialog border, this removes the maximize and
            // minimize buttons and keeps the window at a fixed size.
            this.MinimizeBox = false;

            // Application.StartupPath is the folder of the running executable.
            this.FileOutputFolder = Application.StartupPath; // 出力先パスのデフォルト値はアプリが存在するフォルダ

            this.AdjustTargetValue = Config.AdjustTargetValue;

            this.logCount = 0;
            this.logText = string.Empty;

            // Both flags start false and change only through their public setters; FormClosing
            // reads them.
            this.IsAdjusting = false;
            this.IsRebooting = false;

            // isClosing turns true only in FormClosing, after the user confirms stopping an
            // adjustment; AsyncShowLogs checks it.
            this.isClosing = false;

            #region パスワード入力フォームのコールバック登録
            // ShowPasswordInputDialog returns whatever userInputPassword holds after the dialog
            // closes. UserInputPassword is the only method that writes a dialog's input there, so
            // this registration is what lets typed input replace the (false, empty) default.
            PasswordForm.SetUserInputPasswordCallback  = UserInputPassword;
            #endregion

            this.Text = @"OpticalWindowAdjuster" + " Ver." + Config.Version;
        }

        #region 非同期（他スレッドから）呼び出し用の処理
        /// <summary>
        /// 入力可/不可の切替（非同期で実行）
        /// </summary>
        /// <param name="isEnable">有効にするならtrue</param>
        public void AsyncSwitchInputEnable(bool isEnable) { }

        /// <summary>
        /// COMポート検索ボタンの可/不可の切替（非同期で実行）
        /// </summary>
        /// <param name="isEnable">有効にするならtrue</param>
        public void AsyncSwitchSearchEnable(bool isEnable)
        {
            // Pattern shared by the Async switch methods. Off the UI thread, InvokeRequired is
            // true and Invoke runs the lambda on the UI thread, blocking the caller until it
            // finishes. On the UI thread, the lambda runs directly.
            Action<bool> switchEnable = (flag) =>
            {
                this.btSearch.Enabled = flag;
            };
            if (this.InvokeRequired)
            {
                this.Invoke(switchEnable, isEnable);
            }
            else
            {
                switchEnable(isEnable);
            }
        }

        /// <summary>
        /// COMポート種別コンボボックスの可/不可の切替（非同期で実行）
        /// </summary>
        /// <param name="isEnable">有効にするならtrue</param>
        public void AsyncSwitchCOMListEnable(bool isEnable)
        {
            // Same marshalling as AsyncSwitchSearchEnable, applied to the port list.
            Action<bool> switchEnable = (flag) =>
            {
                this.cbComList.Enabled = flag;
            };
            if (this.InvokeRequired)
            {
                this.Invoke(switchEnable, isEnable);
            }
            else
            {
                switchEnable(isEnable);
            }
        }

        /// <summary>
        /// 接続ボタンの可/不可の切替（非同期で実行）
        /// </summary>
        /// <param name="isEnable">有効にするならtrue</param>
        public void AsyncSwitchConnectionEnable(bool isEnable)
        {
            Action<bool> switchEnable = (flag) =>
            {
                this.btConnect.Enabled = flag;
            };
            if (this.InvokeRequired)
            {
                this.Invoke(switchEnable, isEnable);
            }
            else
            {
                switchEnable(isEnable);
            }
        }

        /// <summary>
        /// 切断ボタンの可/不可の切替（非同期で実行）
        /// </summary>
        /// <param name="isEnable">有効にするならtrue</param>
        public void AsyncSwitchDisconnectionEnable(bool isEnable)
        {
            Action<bool> switchEnable = (flag) =>
            {
                this.btDisconnect.Enabled = flag;
            };
            if (this.InvokeRequired)
            {
                this.Invoke(switchEnable, isEnable);
            }
            else
            {
                switchEnable(isEnable);
            }
        }

        /// <summary>
        /// フォルダ選択ボタンの可/不可の切替（非同期で実行）
        /// </summary>
        /// <param name="isEnable">有効にするならtrue</param>
        public void AsyncSwitchFolderSelectEnable(bool isEnable) { }

        /// <summary>
        /// 調整ボタンの可/不可の切替（非同期で実行）
        /// </summary>
        /// <param name="isEnable">有効にするならtrue</param>
        public void AsyncSwitchAdjustEnable(bool isEnable)
        {
            Action<bool> switchEnable = (flag) =>
            {
                this.btAdjustStart.Enabled = flag;
            };
            if (this.InvokeRequired)
            {
                this.Invoke(switchEnable, isEnable);
            }
            else
            {
                switchEnable(isEnable);
            }
        }

        /// <summary>
        /// 調整ボタンの表示を切り替え（非同期で実行）
        /// </summary>
        /// <param name="simple">ボタンに表示する文言</param>
        /// <param name="detail">詳細な文言</param>
        public void AsyncChangeAdjustText(string simple, string detail)
        {
            // The button shows the simple text, and a "\r\n" in it breaks the label onto two
            // lines, as in the designer's "Start\r\nAdjustment".
            Action<string> switchAdjustmentText = (string btnTxt) =>
            {
                this.btAdjustStart.Text = btnTxt;
            };
            if (this.InvokeRequired)
            {
                this.Invoke(switchAdjustmentText, simple);
            }
            else
            {
                switchAdjustmentText(simple);
            }
        }

        /// <summary>
        /// シリアル番号（ラベル）を更新表示する（非同期で実行）
        /// </summary>
        /// <param name="serialNumber"></param>
        public void AsyncShowSerialNumber(string serialNumber)
        {
            Action<string> showSerialNumber = (string number) =>
            {
                // AsyncResetParameters passes an empty string, which leaves just "Serial number :
                // " on the label.
                this.lbSerialNumber.Text = "Serial number : " + number;
            };
            if (this.InvokeRequired)
            {
                this.Invoke(showSerialNumber, serialNumber);
            }
            else
            {
                showSerialNumber(serialNumber);
            }
        }

        /// <summary>
        /// ログを表示する（非同期で実行）
        /// </summary>
        /// <param name="level"></param>
        /// <param name="messages"></param>
        public void AsyncShowLogs(NoticeLevel level, ShowMessages messages)
        {
            // 画面で終了処理をしている場合にログ表示処理に入ると強制終了することがあるため
            if (this.isClosing)
            {
                return;
            }

            // Invoke is synchronous, so a worker thread logging at DialogOK or DialogNG level
            // stays blocked until the user dismisses the message box.
            if (this.InvokeRequired)
            {
                // ShowLogs is wrapped in an Action delegate so Invoke can pass level and messages
                // to it as arguments.
                this.Invoke(new Action<NoticeLevel, ShowMessages>(ShowLogs), level, messages);
            }
            else
            {
                ShowLogs(level, messages);                
            }
        }

        /// <summary>
        /// ログを表示
        /// </summary>
        /// <param name="level"></param>
        /// <param name="messages"></param>
        private void ShowLogs(NoticeLevel level, ShowMessages messages)
        {
            // Levels not listed here are ignored; Error and Info both just replace the status-bar
            // text.
            switch (level)
            {
                case NoticeLevel.DialogOK:
                    MessageBox.Show(messages.Simple, @"Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    break;

                case NoticeLevel.DialogNG:
                    MessageBox.Show(messages.Simple, @"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;

                case NoticeLevel.Error:
                    this.lbStatus.Text = messages.Simple;
                    break;

                case NoticeLevel.Info:
                    this.lbStatus.Text = messages.Simple;
                    break;

                case NoticeLevel.CommandLog:
                    // Repeats of the same CommandLog text raise logCount, and a new text resets it
                    // to 0. Other levels leave both fields untouched, so an Info message in
                    // between does not restart the count.
                    if (this.logText == messages.Simple)
                    {
                        this.logCount++;
                    }
                    else
                    {
                        this.logCount = 0;
                        this.logText = messages.Simple;
                    }

                    // One dot is added per LogCoefficient repeats. The first occurrence shows no
                    // dot, the 100th repeat after it shows one, and logCount 250 shows two (250 /
                    // 100 = 2 by integer division).
                    this.lbStatus.Text = messages.Simple + new string('.', this.logCount / this.LogCoefficient);
                    break;
            }
        }

        /// <summary>
        /// パラメータの値表示
        /// </summary>
        /// <param name="type">パラメータ種類</param>
        /// <param name="DAType">DA切替</param>
        /// <param name="innerChannel">採用しない内部基準値の番号</param>
        /// <param name="value">表示値</param>
        /// <param name="isValidValue">パラメータ表示値の有効/無効</param>
        public void AsyncShowParameters(ParameterType type, DASelectType DAType, int innerChannel, int value, bool isValidValue) { }

        /// <summary>
        /// 表示のリセット
        /// </summary>
        public void AsyncResetParameters()
        {
            // Only the serial-number label is reset.
            AsyncShowSerialNumber("");
        }

        #endregion 非同期（他スレッドから）呼び出し用の処理

        #region ログ表示用メンバー
        //Commandログの「～.」を一定回数ごとに1つ増やす係数
        private readonly int LogCoefficient = 100;

        /// <summary>
        /// Commandログにおける「～.」の数
        /// </summary>
        private int logCount;

        /// <summary>
        /// ログ表示中の文言
        /// </summary>
        private string logText;
        #endregion ログ表示用メンバー

        #region 画面閉じるときが特殊なのでその対策
        /// <summary>
        /// 画面閉じるか否か
        /// </summary>
        private bool isClosing;
        #endregion 画面閉じるときが特殊なのでその対策

        #region パスワード入力機能
        /// <summary>
        /// 入力されたパスワード情報
        /// </summary>
        private PasswordInput userInputPassword;

        /// <summary>
        /// パスワード入力
        /// </summary>
        /// <returns></returns>
        public PasswordInput ShowPasswordInputDialog()
        {
            // Reset before opening the dialog, so if the callback never fires, the method returns
            // (false, empty) instead of an earlier answer.
            this.userInputPassword = new PasswordInput(false, string.Empty);

            using (PasswordForm p = new PasswordForm())
            {
                // ShowDialog is modal and returns only when the dialog closes; the using block
                // then disposes the dialog.
                p.ShowDialog();
            }

            return this.userInputPassword;
        }

        /// <summary>
        /// 事前のチェックでエラーになった場合のパスワード入力
        /// </summary>
        /// <param name="preAuthResult"></param>
        /// <returns></returns>
        public PasswordInput ShowPasswordInputDialog(PasswordAuthResult preAuthResult)
        {
            this.userInputPassword = new PasswordInput(false, string.Empty);

            string errorMes;
            // Picks the error text shown in the dialog. Long and Short share one message, and any
            // value not listed gets an empty string.
            switch (preAuthResult)
            {
                case PasswordAuthResult.None:
                    errorMes = "Password is empty.";
                    break;

                case PasswordAuthResult.Wrong:
                    errorMes = "Password not correct.";
                    break;

                case PasswordAuthResult.Long:
                case PasswordAuthResult.Short:
                    errorMes = "Password needs 8 characters.";
                    break;

                default:
                    errorMes = string.Empty;
                    break;
            }

            using (PasswordForm p = new PasswordForm(errorMes))
            {
                p.ShowDialog();
            }

            return this.userInputPassword;
        }

        /// <summary>
        /// パスワード入力結果を受けとるコールバック関数
        /// </summary>
        /// <param name="userInput"></param>
        private void UserInputPassword(PasswordInput userInput)
        {
            // Reached through the callback registered on PasswordForm; it overwrites the default
            // set just before ShowDialog.
            this.userInputPassword = userInput;
        }
        #endregion パスワード入力機能

        #region コールバック関数の受け取り＆イベント発火でコールバック呼び出し
        /// <summary>
        /// シリアルポート起こす（情報取りに行く）処理
        /// </summary>
        public Func<string[]> SearchSerialPortsCallback { private get; set; }

        /// <summary>
        /// 接続コールバック関数
        /// </summary>
        public Func<string, bool> ConnectCallback { private get; set; }

        /// <summary>
        /// 切断コールバック関数
        /// </summary>
        public Action DisconnectCallback { private get; set; }

        /// <summary>
        /// 非同期調整開始コールバック
        /// </summary>
        public Action AsyncStartAdjustCallback { private get; set; }

        /// <summary>
        /// 調整中止コールバック
        /// </summary>
        public Action ExecutionCancelCallback { private get; set; }

        /// <summary>
        /// アプリケーション終了コールバック
        /// </summary>
        public Action ExitApplicationCallback { private get; set; }

        #region イベント
        /// <summary>
        /// フォームが表示された後のイベント
        /// </summary>
        private void CustomerForm_Shown(object sender, EventArgs e)
        {
            // Replaces the designer's "Com 1" and "Com 2" entries with the ports the callback
            // reports, then blanks the designer's placeholder status text.
            this.RefreshSerialPortList();

            this.lbStatus.Text = "";
        }

        /// <summary>
        /// 検索ボタン押下
        /// </summary>
        private void btSearch_Click(object sender, EventArgs e)
        {
            this.RefreshSerialPortList();
        }

        /// <summary>
        /// Connectボタン押下時
        /// </summary>
        private void btConnect_Click(object sender, EventArgs e)
        {
            // cbComList.Text is the selected port name, or an empty string when the last search
            // found no ports.
            this.ConnectCallback(this.cbComList.Text);
        }

        /// <summary>
        /// disconnectボタン押下時
        /// </summary>
        private void btDisconnect_Click(object sender, EventArgs e)
        {
            this.DisconnectCallback();
        }

        /// <summary>
        /// Startボタン押下時
        /// </summary>
        private void btAdjustStart_Click(object sender, EventArgs e)
        {
            this.AsyncStartAdjustCallback();
        }

        /// <summary>
        /// フォームを閉じるときのイベント
        /// </summary>
        private void CustomerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // During a sensor reboot, closing is refused silently, with no message to the user.
            if (this.IsRebooting)
            {
                e.Cancel = true;

                return;
            }

            // When not adjusting, the close simply proceeds; when adjusting, the user is asked,
            // with No as the default button.
            if (this.IsAdjusting)
            {
                DialogResult dr = MessageBox.Show(
                        @"If adjustment is terminated, sensor will not work correctly!" + "\r\n" 
                        + @"Do you want to terminate?" + "\r\n\r\n" 
                        + @"Click ""Yes"" to stop the adjustment and close the application." + "\r\n" 
                        + @"Click ""No"" to continue the adjustment."
                        , @"Caution" , MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);

                if (dr == DialogResult.No)
                {
                    // Cancelling the close keeps the window open and leaves the adjustment
                    // running.
                    e.Cancel = true;

                    return;
                }

                if (dr == DialogResult.Yes)
                {
                    // isClosing is set before the cancel and exit callbacks, so log messages they
                    // trigger are dropped by AsyncShowLogs instead of touching a closing form.
                    // e.Cancel stays false, so the form then closes.
                    this.isClosing = true;
                    this.ExecutionCancelCallback();
                    this.ExitApplicationCallback();
                }
            }
        }
        #endregion イベント

        /// <summary>
        /// シリアルポート一覧の更新
        /// </summary>
        private void RefreshSerialPortList()
        {
            // Clearing first means a repeated search never leaves stale port names in the list.
            this.cbComList.Items.Clear();
            this.cbComList.Text = "";

            // The callback must return an array, not null, because its Length is read next.
            string[] portNameList = this.SearchSerialPortsCallback();

            // With no ports, the list and its text stay empty.
            if (portNameList.Length == 0)
            {
                return;
            }

            foreach (string name in portNameList)
            {
                this.cbComList.Items.Add(name);
            }
            // With DropDownList style, setting Text to an item's name selects that item, so the
            // first port found is preselected.
            this.cbComList.Text = portNameList[0];
        }
        #endregion コールバック関数の受け取り＆イベント発火でコールバック呼び出し
    }
}
