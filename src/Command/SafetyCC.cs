/*
 * Builds and sends one fixed command to the SAFETY laser. Send constructs an instance, whose
 * constructor fills in the command layout, then runs the base SendCommand and hands the instance
 * back so the caller can read its status. The message carries only a fixed "00" after the command,
 * and the response has no data field, so ReshapeData extracts nothing.
 */
namespace BRIVETEC.Command
{
    /// <summary>
    /// SAFETYレーザー：センサー情報リクエスト
    /// </summary>
    internal class SafetyCC : BaseSafety
    {
        /// <summary>
        /// レーザーへ送信するコマンド
        /// </summary>
        public override string Cmd { get; protected set; }

        /// <summary>
        /// コマンド＋データフィールド部の長さ
        /// </summary>
        protected override string CmdLength { get; set; }

        /// <summary>
        /// レスポンス文字列：CRC部の位置（インデックス）
        /// </summary>
        protected override int CRCIndex { get; set; }

        /// <summary>
        /// レスポンス文字列：ステータス部の位置（インデックス）
        /// </summary>
        protected override int StatusIndex { get; set; }

        /// <summary>
        /// レスポンス文字列：データフィールド部の位置（インデックス）
        /// </summary>
        protected override int DataIndex { get; set; }

        /// <summary>
        /// レスポンス文字列：返却されるデータフィールド部の長さ
        /// </summary>
        protected override int DataLength { get; set; }

        /// <summary>
        /// データフィールドがあるのか否か
        /// </summary>
        protected override bool HasDataFiled { get; set; }

        /// <summary>
        /// レスポンス文字列に対してデータ取り出し処理を行うのか否か
        /// </summary>
        protected override bool NeedToReshapeData { get; set; }

        /// <summary>
        /// 送信間隔時間の待ち処理を入れるのか否か
        /// </summary>
        protected override bool NeedToWaitInterval { get; set; }

        /// <summary>
        /// コマンド送信
        /// </summary>
        /// <returns>インスタンス(データ持ってます)</returns>
        public static SafetyCC Send()
        {
            SafetyCC instance = new SafetyCC();
            // The constructor is private, so Send is the only way to get an instance, and every
            // instance has already been sent by the time the caller sees it.
            instance.SendCommand();

            return instance;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private SafetyCC() : base()
        {
            this.InitializeParams();
        }

        /// <summary>
        /// インスタンスの初期化
        /// </summary>
        protected override void InitializeParams()
        {
            this.Cmd = @"CC";
            // "X4" gives four upper-case hex digits, so 14 becomes "000E". That text is sent as
            // the length field and also starts the CRC input, which is "000E" + "CC" + "00" =
            // "000ECC00".
            this.CmdLength = 14.ToString("X4");

            // レスポンス文字列設定
            this.CRCIndex = 11;
            this.StatusIndex = 9;
            // 2 + 2 + 2 + 1 = 7; with DataLength 0 and HasDataFiled false, the response carries no
            // data field to read.
            this.DataIndex = 2 + 2 + 2 + 1;
            this.DataLength = 0;

            this.HasDataFiled = false;

            // データの取り出し処理は行わない
            this.NeedToReshapeData = false;

            // 送信間隔時間あり
            this.NeedToWaitInterval = true;
        }

        /// <summary>
        /// メッセージ（STX＋長さ＋コマンド＋CRC＋ETX）生成
        /// </summary>
        /// <returns>生成したメッセージ</returns>
        protected override byte[] CreateMessage()
        {
            // データ部の長さ
            byte[] returnArray = ConcatByteArray(STX, this.CmdLength);
            
            // コマンド文字列
            returnArray = ConcatByteArray(returnArray, this.Cmd);

            // 主機能固定だからよしなに．．
            returnArray = ConcatByteArray(returnArray, "00");

            // CRCの計算
            returnArray = ConcatByteArray(returnArray, MyCRC.CalculateCRC(this.CmdLength + this.Cmd + "00"));

            // 終端文字
            returnArray = ConcatByteArray(returnArray, ETX);

            // メッセージ終わり
            return returnArray;
        }

        /// <summary>
        /// Returns true without looking at receiveData, because this command defines no response
        /// data to extract.
        /// </summary>
        protected override bool ReshapeData(string receiveData)
        {
            return true;
        }
    }
}
