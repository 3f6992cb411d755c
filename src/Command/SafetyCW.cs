/*
 * Builds and sends the binary CW command that writes one fixed-size block of correction data to
 * the device. Send constructs an instance, which maps the requested data type to its code and
 * checks the data length. It transmits only if construction did not set MessageCreationError, and
 * the caller reads CommunicationStatus on the returned object. CreateMessage frames the fields
 * between STX and ETX, with a CRC computed over the text between them. InitializeParams sets the
 * fixed lengths and reply offsets declared by the base class.
 */
namespace BRIVETEC.Command
{
    using System.Collections.Generic;

    /// <summary>
    /// 補正データ書き込みCWコマンドです。
    /// </summary>
    internal class SafetyCW : BaseSafety
    {
        /// <summary>
        /// This holds the type code sent right after the command name, taken from DataType for the
        /// requested parameter.
        /// </summary>
        private string sendDataType;

        private readonly string WriteData;

        /// <summary>
        /// Only ContamiDATable is mapped, so any other SafetyCWParams value makes construction
        /// fail.
        /// </summary>
        private readonly Dictionary<SafetyCWParams, string> DataType = new Dictionary<SafetyCWParams, string>
            {
                { SafetyCWParams.ContamiDATable, CommandConfig.ContamiTableParam }
            };

        /// <summary>
        /// 送信パラメータを文字列として取得します。
        /// </summary>
        public override string Cmd { get; protected set; }

        /// <summary>
        /// CR、LFを抜かした文字列長をＸ４で表した文字列を取得または設定します。
        /// </summary>
        protected override string CmdLength { get; set; }

        /// <summary>
        /// フィールドインデックスを取得または設定します。
        /// </summary>
        protected override int CRCIndex { get; set; }

        /// <summary>
        /// ステータスインデックスを取得または設定します。
        /// </summary>
        protected override int StatusIndex { get; set; }

        /// <summary>
        /// データ開始インデックスを取得または設定します。
        /// </summary>
        protected override int DataIndex { get; set; }

        /// <summary>
        /// データ長を取得または設定します。
        /// </summary>
        protected override int DataLength { get; set; }

        /// <summary>
        /// データフィールド有無を取得または設定します。
        /// </summary>
        protected override bool HasDataFiled { get; set; }

        /// <summary>
        /// 受信データを整形する処理が必要かどうかを取得または設定します。
        /// </summary>
        protected override bool NeedToReshapeData { get; set; }

        /// <summary>
        /// データ送信時にインターバルの設定が必要かどうかを取得または設定します。
        /// </summary>
        protected override bool NeedToWaitInterval { get; set; }

        /// <summary>
        /// 補正データ書き込みコマンドを送信します。
        /// </summary>
        /// <param name="parameterName">指定されたパラメータコマンドを送受信します</param>
        /// <param name="writeData">書き込みデータを指定します</param>
        /// <returns>送受信完了した<see cref="SafetyCW"/>のインスタンスを返します。</returns>
        public static SafetyCW Send(SafetyCWParams parameterName, string writeData)
        {
            SafetyCW msg = new SafetyCW(parameterName, writeData);
            // A creation error skips sending entirely, but the instance is still returned so the
            // caller can see the status.
            if (msg.CommunicationStatus != CommunicationStatus.MessageCreationError)
            {
                msg.SendCommand();
            }

            return msg;
        }

        /// <summary>
        /// 指定されたパラメータの<see cref="SafetyCW"/>インスタンスを初期化します。
        /// </summary>
        /// <param name="paramSelector">書き込みデータ種別を指定します</param>
        /// <param name="writeData">書き込みデータを指定します</param>
        private SafetyCW(SafetyCWParams paramSelector, string writeData)
        {
            // InitializeParams runs only for a known type. For an unknown type, DataLength stays 0
            // and WriteData stays null.
            if (this.DataType.ContainsKey(paramSelector))
            {
                this.sendDataType = this.DataType[paramSelector];
                this.WriteData = writeData;

                this.InitializeParams();
            }
            else
            {
                this.CommunicationStatus = CommunicationStatus.MessageCreationError;
            }

            // The data must be exactly DataLength characters, 0x1000 (4096) after
            // InitializeParams. A 4095- or 4097-character string is rejected here. For an unknown
            // type, the null test fires because WriteData was never assigned.
            if (this.WriteData == null || this.DataLength != this.WriteData.Length)
            {
                this.CommunicationStatus = CommunicationStatus.MessageCreationError;
            }
        }

        /// <summary>
        /// <see cref="SafetyCW"/>クラスが持つ必要のあるパラメータを初期化します。
        /// </summary>
        protected override void InitializeParams()
        {
            this.Cmd = "CW";
            // 0x1006 is 6 more than the 0x1000 data length, and "X4" renders it as the four
            // characters "1006".
            this.CmdLength = 0x1006.ToString("X4");
            this.CRCIndex = 0x1003;
            this.StatusIndex = 0x1001;
            this.DataIndex = 9;
            this.DataLength = CommandConfig.SafetyCWCorrectionDataLength;
            this.HasDataFiled = true;
            this.NeedToReshapeData = false;
            this.NeedToWaitInterval = false;
        }

        /// <summary>
        /// 送信メッセージを作成します。
        /// </summary>
        /// <returns>送信メッセージを戻り値として返します。</returns>
        protected override byte[] CreateMessage()
        {
            // The frame order is STX, length, "CW", type code, data, CRC, ETX.
            var arrCmdLength = BaseSafety.ConcatByteArray(STX, this.CmdLength);
            var arrCmd = BaseSafety.ConcatByteArray(arrCmdLength, this.Cmd);
            var arrDtType = BaseSafety.ConcatByteArray(arrCmd, this.sendDataType);
            var arrWriteData = BaseSafety.ConcatByteArray(arrDtType, this.WriteData);
            // The CRC input is the same concatenation without STX and ETX, so reordering the
            // fields above requires changing this string too.
            var arrCrc = BaseSafety.ConcatByteArray(arrWriteData, BaseSafety.MyCRC.CalculateCRC(this.CmdLength + this.Cmd + this.sendDataType + this.WriteData));

            return BaseSafety.ConcatByteArray(arrCrc, ETX);
        }

        /// <summary>
        /// 受信データを整形処理を行います。
        /// </summary>
        /// <param name="receiveData">受信データを指定します。</param>
        /// <returns>CW通信ではこのメソッドは使用しません。</returns>
        protected override bool ReshapeData(string receiveData)
        {
            // CW通信ではこのメソッドは使用しない
            return true;
        }
    }
}
