using System;
using System.Windows.Forms;

namespace BRIVETEC
{
    /// <summary>
    /// ユーザパスワード入力画面
    /// </summary>
    internal partial class PasswordForm : Form
    {
        /// <summary>
        /// OKで確定した入力結果を受けとるコールバック関数
        /// </summary>
        public static Action<PasswordInput> SetUserInputPasswordCallback { private get; set; }

        public PasswordForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 前回の入力のエラーを表示して開く
        /// </summary>
        /// <param name="errorMessage">表示するエラーメッセージ</param>
        public PasswordForm(string errorMessage) : this()
        {
            // Shows the previous attempt's error above the buttons.
            this.lbMessage.Text = errorMessage;
        }

        /// <summary>
        /// OKボタン押下時
        /// </summary>
        private void btOK_Click(object sender, EventArgs e)
        {
            // The static callback must be set before OK is pressed. Cancel, Esc and closing the
            // window close the form without calling it.
            SetUserInputPasswordCallback(new PasswordInput(true, this.tbPassword.Text));
            this.Close();
        }

        /// <summary>
        /// Cancelボタン押下時
        /// </summary>
        private void btCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
