/*
 * Starts the Windows Forms application. It enables visual styles, makes controls default to
 * GDI-based TextRenderer text drawing, wraps a CustomerForm in the adjuster, and runs the message
 * loop on the adjuster's UI.
 */
namespace BRIVETEC
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// メインクラスです。
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// アプリケーションのメイン処理を行います。
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // WinFormsの画面デザインを有効化します。
            Application.EnableVisualStyles();

            // WinForms上でのレンダリングを独自レンダリングに設定します。
            Application.SetCompatibleTextRenderingDefault(false);

            // UI is cast with as, so it must actually be a Form to serve as the main window passed
            // to Run.
            var owa = new OpticalWindowAdjuster(new CustomerForm());

            // アプリケーションを実行します。
            Application.Run(owa.UI as Form);
        }
    }
}
