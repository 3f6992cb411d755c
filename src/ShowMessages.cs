/*
 * Pairs a short English text for the screen with a Japanese detail text for the log. Both are set
 * only in the constructor.
 */
namespace BRIVETEC
{
    /// <summary>
    /// 画面表示用（英語）と詳細ログ用（日本語）のメッセージの組です。
    /// </summary>
    internal class ShowMessages
    {
        /// <summary>画面に表示するメッセージ</summary>
        public string Simple { get; private set; }

        /// <summary>詳細ログに出力するメッセージ</summary>
        public string Detail { get; private set; }

        public ShowMessages(string simple, string detail)
        {
            this.Simple = simple;
            this.Detail = detail;
        }
    }
}
