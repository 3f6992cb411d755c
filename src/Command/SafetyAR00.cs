/*
 * Builds the AR/00 request for the sensor and decodes its reply into status fields, four reserved
 * strings and 1081 per-step distance values. Send is the only way to get an instance. The private
 * constructor fills the command parameters through InitializeParams and sizes the result arrays,
 * then Send calls SendCommand from BaseSafety. CreateMessage builds the outgoing bytes, and
 * ReshapeData fills the Received* properties from a reply string by reading fixed offsets. Every
 * index and length field here must therefore agree with the others and with DataLength.
 */
namespace BRIVETEC.Command
{
    using System.Globalization;

    /// <summary>
    /// Reply layout read by ReshapeData: error status at offset 3, last error number at 4–5,
    /// lockout status at 6, four reserved 4-character groups at 23–38, and 1081 four-character hex
    /// distances at 39–4362, ending exactly at DataLength 4363.
    /// </summary>
    internal class SafetyAR00 : BaseSafety
    {
        /// <summary>
        /// 各ステップの測域情報等のデータ長
        /// </summary>
        private readonly int StepDataLength = 4;

        /// <summary>
        /// 受信データ内のステップのエラーステータス値の開始インデックス
        /// </summary>
        private readonly int ReceivedErrorStatusDataInnerIndex = 3;

        /// <summary>
        /// 受信データ内のステップのエラーステータス値の長さ
        /// </summary>
        private readonly int ReceivedErrorStatusLength = 1;

        /// <summary>
        /// 受信データ内のステップの最終エラー番号値の開始インデックス
        /// </summary>
        private readonly int ReceivedLastErrorNumberDataInnerIndex = 4;

        /// <summary>
        /// 受信データ内のステップの最終エラー番号値の長さ
        /// </summary>
        private readonly int ReceivedLastErrorNumberLength = 2;

        /// <summary>
        /// 受信データ内のステップのロックアウトステータス値の開始インデックス
        /// </summary>
        private readonly int ReceivedLockoutStatusDataInnerIndex = 6;

        /// <summary>
        /// 受信データ内のステップのロックアウトステータス値の長さ
        /// </summary>
        private readonly int ReceivedLockoutStatusLength = 1;

        /// <summary>
        /// 受信データ内のステップの予約値の開始インデックス
        /// </summary>
        private readonly int ReceivedReservedDataInnerIndex = 23;

        /// <summary>
        /// 受信データ内のステップの予約値の長さ
        /// </summary>
        private readonly int ReceivedReservedLength = 16;

        /// <summary>
        /// 受信データ内のステップの測域データの開始インデックス
        /// </summary>
        private readonly int ReceivedDistDataInnerIndex = 39;

        /// <summary>
        /// 受信データ内の測域・測定値データの長さ
        /// </summary>
        private readonly int ReceivedDistLevelLength = 4324;

        /// <summary>
        /// ステップ数
        /// </summary>
        private readonly int StepCount;

        /// <summary>
        /// 予約値数
        /// </summary>
        private readonly int ReserveCount;

        #region 各コマンド文字列・定数

        /// <summary>
        /// 現在のコマンド文字列を取得する。
        /// </summary>
        public override string Cmd { get; protected set; }

        /// <summary>
        /// 現在のサブコマンド文字列を取得する。
        /// </summary>
        protected string SubCmd { get; set; }

        #endregion

        #region 送受信データ形式・値等

        /// <summary>
        /// 現在のコマンド長情報を取得する。
        /// </summary>
        protected override string CmdLength { get; set; }

        /// <summary>
        /// 現在のCRCの格納場所を取得する。
        /// </summary>
        protected override int CRCIndex { get; set; }

        /// <summary>
        /// 現在のステータス値の格納場所を取得する。
        /// </summary>
        protected override int StatusIndex { get; set; }

        /// <summary>
        /// 現在のデータの開始場所を取得する。
        /// </summary>
        protected override int DataIndex { get; set; }

        /// <summary>
        /// 現在のデータの長さを取得する。
        /// </summary>
        protected override int DataLength { get; set; }

        /// <summary>
        /// 現在のコマンドにデータ領域の要否を取得する。
        /// </summary>
        protected override bool HasDataFiled { get; set; }

        /// <summary>
        /// 現在のコマンドにデータ成形の要否を取得する。
        /// </summary>
        protected override bool NeedToReshapeData { get; set; }

        /// <summary>
        /// 現在のコマンドに前コマンドへのタイミングの要否を取得する。
        /// </summary>
        protected override bool NeedToWaitInterval { get; set; }

        #endregion

        #region 現在の受信値取得用プロパティ

        /// <summary>
        /// 受信した、エラーステータス値を取得する。（EXサブコマンド応答データ対応時に使用）
        /// </summary>
        public int ReceivedErrorStatus { get; private set; }

        /// <summary>
        /// 受信した、最終エラー番号値を取得する。（バイナリコード）（EXサブコマンド応答データ対応時に使用）
        /// </summary>
        public string ReceivedLastErrorNumber { get; private set; }

        /// <summary>
        /// 受信した、ロックアウトステータス値を取得する。（EXサブコマンド応答データ対応時に使用）
        /// </summary>
        public int ReceivedLockoutStatus { get; private set; }

        /// <summary>
        /// 受信した、予約値を取得する。（EXサブコマンド応答データ対応時に使用）
        /// </summary>
        public string[] ReceivedReserved { get; private set; }

        /// <summary>
        /// 受信した、各ステップの測域値を取得する。
        /// </summary>
        public int[] ReceivedDist { get; private set; }

        #endregion

        /// <summary>
        /// AR00コマンドクラスのインスタンス生成を制限する。
        /// </summary>
        private SafetyAR00()
        {
            // Field initializers such as StepDataLength have already run before this body, so the
            // divisions below see their values; this call sets Cmd, SubCmd and the frame offsets.
            this.InitializeParams();

            // 4324 / 4 gives 1081 steps, and 16 / 4 on the next line gives four reserved groups;
            // both divisions are exact, so no characters are left unread.
            this.StepCount = this.ReceivedDistLevelLength / this.StepDataLength;
            this.ReserveCount = this.ReceivedReservedLength / this.StepDataLength;

            this.ReceivedErrorStatus = 0;
            this.ReceivedLastErrorNumber = string.Empty;
            this.ReceivedLockoutStatus = 0;
            // Both arrays are allocated once and overwritten in place by ReshapeData, whose loops
            // index them by StepCount and ReserveCount.
            this.ReceivedReserved = new string[this.ReserveCount];
            this.ReceivedDist = new int[this.StepCount];
        }

        /// <summary>
        /// 外部呼び出し用のコマンド送信メソッド
        /// </summary>
        /// <returns></returns>
        public static SafetyAR00 Send()
        {
            // With the constructor private, every instance passes through here and has its
            // parameters set before anything is sent.
            var command = new SafetyAR00();

            command.SendCommand();

            return command;
        }

        /// <summary>
        /// コマンドの各パラメータを初期化する。
        /// </summary>
        protected override void InitializeParams()
        {
            this.Cmd = "AR";
            this.SubCmd = "00";
            // Formats 14 as four uppercase hex digits, giving "000E", which is sent as text and
            // also fed into the CRC.
            this.CmdLength = 14.ToString("X4");
            // 4374 equals DataIndex 11 plus DataLength 4363, so the CRC position directly follows
            // the data block.
            this.CRCIndex = 4374;
            this.StatusIndex = 9;
            this.DataIndex = 11;
            // 39 leading characters plus the 4324-character distance block give 4363, the length
            // ReshapeData needs so every Substring stays in range.
            this.DataLength = 4363;
            this.HasDataFiled = true;
            this.NeedToReshapeData = true;
            this.NeedToWaitInterval = false;
        }

        /// <summary>
        /// データ部分を含めてメッセージ文字列を生成する
        /// </summary>
        /// <returns></returns>
        protected override byte[] CreateMessage()
        {
            // Frame order is STX, "000E", "AR", "00", CRC, ETX; each ConcatByteArray result is
            // reassigned, so the steps must stay in this order.
            byte[] commandBytes = BaseSafety.ConcatByteArray(STX, this.CmdLength);
            commandBytes = BaseSafety.ConcatByteArray(commandBytes, this.Cmd);
            commandBytes = BaseSafety.ConcatByteArray(commandBytes, this.SubCmd);
            // The CRC covers only the text "000EAR00", not STX or ETX.
            commandBytes = BaseSafety.ConcatByteArray(commandBytes, MyCRC.CalculateCRC(this.CmdLength + this.Cmd + this.SubCmd));
            commandBytes = BaseSafety.ConcatByteArray(commandBytes, ETX);

            return commandBytes;
        }

        /// <summary>
        /// 受信データを指定サイズに成形し、値を取得し、プロパティに格納する。
        /// </summary>
        /// <param name="receiveData">成形対象の受信データ</param>
        /// <returns>成形状況</returns>
        protected override bool ReshapeData(string receiveData)
        {
            // Stays false unless the distance loop runs; with 1081 steps it ends true only when
            // every step parsed.
            bool isReceivedDataReshaped = false;

            int receivedErrorStatus;
            // A single decimal digit; a non-digit makes the method return false before any
            // property changes. A receiveData shorter than the offsets used makes Substring throw
            // instead.
            bool isErrorStatusParsed = int.TryParse(receiveData.Substring(this.ReceivedErrorStatusDataInnerIndex, this.ReceivedErrorStatusLength), out receivedErrorStatus);

            if (!isErrorStatusParsed)
            {
                return false;
            }

            // Each property is assigned as soon as its own parse succeeds, so a later failure
            // leaves earlier properties updated and later ones unchanged.
            this.ReceivedErrorStatus = receivedErrorStatus;

            int receivedLastErrorNumber;
            // Two characters read as hexadecimal, e.g. "1F" gives 31, which is stored as the
            // decimal string "31", not the raw hex text.
            bool isLastErrorNumberParsed = int.TryParse(receiveData.Substring(this.ReceivedLastErrorNumberDataInnerIndex, this.ReceivedLastErrorNumberLength), NumberStyles.HexNumber, null, out receivedLastErrorNumber);

            if (!isLastErrorNumberParsed)
            {
                return false;
            }

            this.ReceivedLastErrorNumber = receivedLastErrorNumber.ToString();

            int receivedLockoutStatus;
            bool isLockoutStatusParsed = int.TryParse(receiveData.Substring(this.ReceivedLockoutStatusDataInnerIndex, this.ReceivedLockoutStatusLength), out receivedLockoutStatus);

            if (!isLockoutStatusParsed)
            {
                return false;
            }

            this.ReceivedLockoutStatus = receivedLockoutStatus;

            for (var reserveIndex = 0; reserveIndex < this.ReserveCount; reserveIndex++)
            {
                // Reserved groups are copied as raw text without parsing, so they never cause a
                // false result; group 2 starts at 23 + 2 × 4 = 31.
                this.ReceivedReserved[reserveIndex] = receiveData.Substring(this.ReceivedReservedDataInnerIndex + (reserveIndex * this.StepDataLength), this.StepDataLength);
            }

            for (var stepIndex = 0; stepIndex < this.StepCount; stepIndex++)
            {
                int receivedDis;
                // Step k starts at 39 + 4k, so step 1080 covers 4359–4362. Four hex digits give 0
                // to 65535, e.g. "0FA0" gives 4000, so int cannot overflow.
                bool isDisParsed = int.TryParse(receiveData.Substring(this.ReceivedDistDataInnerIndex + (stepIndex * this.StepDataLength), this.StepDataLength), NumberStyles.HexNumber, null, out receivedDis);

                if (isDisParsed)
                {
                    this.ReceivedDist[stepIndex] = receivedDis;
                    isReceivedDataReshaped = true;
                }
                else
                {
                    // One unparsable step ends the loop; steps already stored keep their new
                    // values and later steps keep their old ones.
                    isReceivedDataReshaped = false;
                    break;
                }
            }

            return isReceivedDataReshaped;
        }
    }
}
