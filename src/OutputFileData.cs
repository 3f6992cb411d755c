namespace BRIVETEC
{
    /// <summary>
    /// ファイル出力用データ
    /// </summary>
    internal class OutputFileData
    {
        /// <summary>
        /// CSVデータ
        /// </summary>
        public byte[] CSVBytes { get; set; }

        /// <summary>
        /// 詳細ログデータ
        /// </summary>
        public byte[] DetailLogBytes { get; set; }

        /// <summary>
        /// 初期化する
        /// </summary>
        public OutputFileData()
        {
            // Empty arrays rather than null, so writing an unfilled instance gives a zero-length
            // file.
            this.CSVBytes = new byte[0];
            this.DetailLogBytes = new byte[0];
        }
    }
}
