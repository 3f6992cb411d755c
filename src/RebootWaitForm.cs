/*
 * Shows a countdown while the sensor reboots. The constructor fixes the starting count and draws
 * it, CountStart starts the timer, and each one-second tick lowers and redraws the count. At zero
 * the timer stops; with ContinueStyle.Auto the form closes itself, otherwise it stays open showing
 * the last count.
 */
using System;
using System.Windows.Forms;

namespace BRIVETEC
{
    /// <summary>
    /// センサ再起動の待ち時間を表示する画面
    /// </summary>
    internal partial class RebootWaitForm : Form
    {
        /// <summary>
        /// 待ち時間経過後の続行方法
        /// </summary>
        private readonly ContinueStyle continueStyle;

        /// <summary>
        /// 残り時間（秒）
        /// </summary>
        private int remainingTimeSec;

        /// <summary>
        /// 画面を初期化する
        /// </summary>
        /// <param name="continueStyle">Autoなら残り時間0で自動的に閉じる</param>
        /// <param name="waitTimeSec">待ち時間（秒）</param>
        public RebootWaitForm(ContinueStyle continueStyle, int waitTimeSec)
        {
            InitializeComponent();

            this.continueStyle = continueStyle;
            this.remainingTimeSec = waitTimeSec;
            // Draws the starting value at once, before CountStart, so the label is filled before
            // the first tick.
            this.ShowRemainingTime();
        }

        /// <summary>
        /// カウントダウンを開始する
        /// </summary>
        public void CountStart()
        {
            this.countTimer.Start();
        }

        /// <summary>
        /// 1秒ごとのカウントダウン
        /// </summary>
        private void countTimer_Tick(object sender, EventArgs e)
        {
            // The timer's Interval is 1000 ms, so a wait of 3 shows 3 from construction, then 2, 1
            // and 0 one second apart.
            this.remainingTimeSec--;
            this.ShowRemainingTime();

            // Uses <= so a starting wait of zero or less still stops on the first tick, showing
            // -1, instead of counting on.
            if (this.remainingTimeSec <= 0)
            {
                this.countTimer.Stop();
                if (this.continueStyle == ContinueStyle.Auto)
                {
                    this.Close();
                }
            }
        }

        /// <summary>
        /// 残り時間の表示
        /// </summary>
        private void ShowRemainingTime()
        {
            this.lbRemainingTime.Text = "Rebooting sensor. Please wait... " + this.remainingTimeSec + " sec";
        }
    }
}
