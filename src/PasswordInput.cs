/*
 * Holds the outcome of one password dialog: whether OK confirmed it and the text typed. Both are
 * set once in the constructor.
 */
namespace BRIVETEC
{
    /// <summary>
    /// パスワード入力画面の入力結果です。
    /// </summary>
    internal class PasswordInput
    {
        /// <summary>OKで入力が確定されたか</summary>
        public bool IsInputted { get; private set; }

        /// <summary>入力されたパスワード</summary>
        public string Password { get; private set; }

        public PasswordInput(bool isInputted, string password)
        {
            this.IsInputted = isInputted;
            this.Password = password;
        }
    }
}
