/*
 * Sends the SHARP laser command "#GT" and parses its reply into a header and arrays of range and
 * intensity values. AnalyzeReceiveMessage cuts the reply at fixed positions into status,
 * timestamp, area number, detection output and CRC, and stores the variable-length middle part as
 * receivedValue. ReshapeData splits a data string into 8-character blocks, each a 4-digit hex
 * range followed by a 4-digit hex intensity.
 */
using System.Globalization;

namespace BRIVETEC.Command
{
    /// <summary>
    /// SHARPレーザー：受光レベル取得
    /// </summary>
    internal class SharpGT : BaseSharp
    {
        /// <summary>
        /// レーザーへ送信するコマンド
        /// </summary>
        public override string Cmd { get; protected set; }

        /// <summary>
        /// レスポンス文字列：末尾から数えたCRC部の開始位置
        /// </summary>
        protected override int ReceiveCRCReverseIndexOffset { get; set; }

        /// <summary>
        /// レスポンス文字列：ステータスの開始位置
        /// </summary>
        protected override int ReceiveStatusIndex { get; set; }

        /// <summary>
        /// 有効データがあるのか否か
        /// </summary>
        protected override bool HasDataFiled { get; set; }

        /// <summary>
        /// レスポンス文字列中の，データ部の開始位置
        /// </summary>
        protected override int ReceiveDataIndex { get; set; }

        /// <summary>
        /// レスポンス文字列中の，データ部を除いた長さ
        /// </summary>
        protected override int LengthExceptDataField { get; set; }

        /// <summary>
        /// データの取り出し処理を行うのか否か
        /// </summary>
        protected override bool NeedToReshapeData { get; set; }

        /// <summary>
        /// 送信間隔時間の待ち処理を入れるのか否か
        /// </summary>
        protected override bool NeedToWaitInterval { get; set; }

        /// <summary>
        /// タイムスタンプ
        /// </summary>
        public string TimeStamp { get; private set; }

        /// <summary>
        /// エリア番号
        /// </summary>
        public string AreaNumber { get; private set; }

        /// <summary>
        /// 検出出力ステータス
        /// </summary>
        public string DetectionOutput { get; private set; }

        /// <summary>
        /// 距離データLD
        /// </summary>
        public int[] RangeValue { get; private set; }

        /// <summary>
        /// 受光量LD
        /// </summary>
        public int[] IntensityValue { get; private set; }

        /// <summary>
        /// コマンド送信
        /// </summary>
        /// <returns>送信クラスインスタンス</returns>
        public static SharpGT Send()
        {
            SharpGT instance = new SharpGT();
            instance.SendCommand();

            return instance;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private SharpGT()
            : base()
        {
            this.InitializeParams();
        }

        /// <summary>
        /// インスタンスの初期化
        /// </summary>
        protected override void InitializeParams()
        {
            // 送信コマンド
            this.Cmd = "#GT";

            // レスポンス文字列設定
            this.ReceiveCRCReverseIndexOffset = 5;
            this.ReceiveStatusIndex = 3;
            this.HasDataFiled = true;
            this.ReceiveDataIndex = 26;
            // 31 is the 26 characters before the data plus the 5 counted from the end for the CRC.
            // For example, a 47-character reply gives 47 - 31 = 16 data characters, from 26 to 41,
            // with the CRC starting at 42.
            this.LengthExceptDataField = 31;

            // データ取り出し
            this.NeedToReshapeData = true;

            // 送信間隔待ち無し
            this.NeedToWaitInterval = false;
        }

        /// <summary>
        /// メッセージ（コマンド＋ダミーCRC＋メッセージ終端文字）生成
        /// </summary>
        /// <returns>作成したメッセージ</returns>
        protected override string CreateMessage()
        {
            // No CRC is computed over the command here; the command is followed by "0", the
            // DummyCRC value and MessageEnd.
            return this.Cmd + "0" + this.DummyCRC + this.MessageEnd;
        }

        /// <summary>
        /// レスポンスのデータ部の取り出し処理
        /// </summary>
        /// <returns>正常に取り出せたか否か</returns>
        protected override bool ReshapeData(string receiveData)
        {
            // 距離，受光量の配列長さの8で割った余りが0でないとき
            // → 送られてきたデータが8の倍数で無いとき も異常と判断するために，ワイルドカード指定は行わない
            if (receiveData.Length % 8 != 0)
            {
                // Checked before any parsing, so a partial trailing block rejects all of the data.
                // An empty string passes this check and yields two empty arrays.
                return false;
            }

            var setCount = receiveData.Length / 8; // 距離，受光量の回数
            this.RangeValue = new int[setCount];
            // Both arrays are stored in the properties before parsing, so a failed block leaves
            // them filled up to the last good entry and zero after it.
            this.IntensityValue = new int[setCount];

            for (int i = 0; i < setCount; i++)
            {
                int rangeData;
                int intensityData;

                // Block i covers characters i*8 to i*8+7. For example, "01F40064" gives range
                // 0x01F4 = 500 and intensity 0x0064 = 100.
                string data = receiveData.Substring(i * 8, 8);

                // 距離，受光量の数値変換ができないとき
                // → 数値型にできないWildCard（# or *）が入っている場合 もレスポンス異常として判断しても問題ない
                bool rangeFlag = int.TryParse(data.Substring(0, 4), NumberStyles.HexNumber, null, out rangeData);
                bool intensityFlag = int.TryParse(data.Substring(4, 4), NumberStyles.HexNumber, null, out intensityData);
                if (rangeFlag && intensityFlag)
                {
                    this.RangeValue[i] = rangeData;
                    this.IntensityValue[i] = intensityData;
                }
                else
                {
                    // A block whose half is not four hex digits, such as one holding a wildcard
                    // character, stops parsing with false.
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 受信したメッセージを解析
        /// </summary>
        /// <param name="receivedMessage">受信したメッセージ</param>
        /// <returns>正常に解析できたか否か</returns>
        protected override bool AnalyzeReceiveMessage(string receivedMessage)
        {
            // Any exception from Substring is caught and reported as false. A reply shorter than
            // 31 characters fails at the latest at the data Substring, whose length then goes
            // negative.
            try
            {
                this.Status = receivedMessage.Substring(this.ReceiveStatusIndex, this.ReceiveStatusLength);  // ステータス

                // TimeStamp, area number and detection output are kept as raw text; characters 18
                // and 25 are skipped.
                this.TimeStamp = receivedMessage.Substring(6, 12); // TimeStamp（6-17）

                this.AreaNumber = receivedMessage.Substring(19, 2); // エリア番号（19-20）
                this.DetectionOutput = receivedMessage.Substring(21, 4); // 検出出力（21-24）

                // Counted from the end, so the CRC is found whatever the data length. Fields
                // assigned before a failing Substring stay set even when false is returned.
                this.receiveCRC = receivedMessage.Substring(receivedMessage.Length - this.ReceiveCRCReverseIndexOffset, this.ReceiveCRCLength); // CRC（X-5 ~ X-1）
                this.receivedValue = receivedMessage.Substring(this.ReceiveDataIndex, receivedMessage.Length - this.LengthExceptDataField); // LD/受光量（26 ～ X-6）

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
