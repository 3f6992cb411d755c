/*
 * Sends the text #CR command that reads one named parameter from the device and extracts its value
 * from the reply. Send builds an instance from a SharpCRParams value by looking up its wire name
 * in ParamType, and transmits only if the lookup succeeded. AnalyzeReceiveMessage splits a reply
 * into status, CRC and value fields using the offsets set in InitializeParams. ReshapeData checks
 * that the echoed name matches and stores the text after "=" in ParameterValue. ParameterValue
 * stays null until a reply has been reshaped successfully.
 */
namespace BRIVETEC.Command
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// パラメータ読み出し#CRコマンドです。
    /// </summary>
    internal class SharpCR : BaseSharp
    {
        /// <summary>パラメータ名取得用辞書型</summary>
        private readonly Dictionary<SharpCRParams, string> ParamType = new Dictionary<SharpCRParams, string>
            {
                { SharpCRParams.SerialNumber, CommandConfig.SerialNumberParamName },
                { SharpCRParams.DiagnosticMode, CommandConfig.DiagnosticModeParamName },
                { SharpCRParams.MainProgramCRC, CommandConfig.MainProgramCRCName },
                { SharpCRParams.FixedSettingCRC, CommandConfig.FixedSettingCRCName },
                { SharpCRParams.LevelCorrectionCRC, CommandConfig.LevelCorrectionCRCName },
                { SharpCRParams.DistCorrectionCRC, CommandConfig.DistCorrectionCRCName },
                { SharpCRParams.APDCorrectionCRC, CommandConfig.APDCorrectionCRCName },
                { SharpCRParams.ContamiTableCRC, CommandConfig.ContamiTableCRCName },
                { SharpCRParams.UserSettingCRC, CommandConfig.UserSettingCRCName },
                { SharpCRParams.AreaCRC, CommandConfig.AreaCRCName },
                { SharpCRParams.FPGACRC, CommandConfig.FPGACRCName },
                { SharpCRParams.ContamiChannel, CommandConfig.ContamiChannelSetParamName },
                { SharpCRParams.DAValue, CommandConfig.DAValueSetParamName },
                { SharpCRParams.DeveloperMode, CommandConfig.DeveloperModeChangeParamName },
                { SharpCRParams.UserPassword, CommandConfig.UserPasswordName },

                { SharpCRParams.ContamiThresholdLow, CommandConfig.ContamiThresholdLowName},
                { SharpCRParams.ContamiThresholdHigh, CommandConfig.ContamiThresholdHighName },
                { SharpCRParams.Reserved3, CommandConfig.Reserved3ParamName}
            };
   
        /// <summary>
        /// 送信パラメータを文字列として取得します。
        /// </summary>
        public override string Cmd { get; protected set; }

        /// <summary>受信CRCを取り出すための計算用オフセットです </summary>
        protected override int ReceiveCRCReverseIndexOffset { get; set; }

        /// <summary>受信ステータスを取り出す始点のインデックスです。</summary>
        protected override int ReceiveStatusIndex { get; set; }

        /// <summary>
        /// データフィールド有無を取得または設定します。
        /// </summary>
        protected override bool HasDataFiled { get; set; }

        /// <summary>受信パラメータ名を取り出す始点のインデックスです。</summary>
        protected override int ReceiveDataIndex { get; set; }

        /// <summary>受信データ長計算時に文字長から引く数です。</summary>
        protected override int LengthExceptDataField { get; set; }

        /// <summary>
        /// 受信データを整形する処理が必要かどうかを取得または設定します。
        /// </summary>
        protected override bool NeedToReshapeData { get; set; }

        /// <summary>
        /// データ送信時にインターバルの設定が必要かどうかを取得または設定します。
        /// </summary>
        protected override bool NeedToWaitInterval { get; set; }

        /// <summary>
        /// 送信するパラメータ名を取得します。
        /// シリアルナンバーの場合: serial_number
        /// 診断モードの場合: diagnostic_mode
        /// </summary>
        public string ParameterName { get; private set; }

        /// <summary>
        /// 受信パラメータを取得します。
        /// 受信したパラメータに"="が含まれていた場合は、
        /// "="の後ろの値を示します。
        /// </summary>
        public string ParameterValue { get; private set; }

        /// <summary>
        /// パラメータ読み出しコマンドを送信します。
        /// </summary>
        /// <param name="parameterName">指定されたパラメータコマンドを送受信します</param>
        /// <returns>送受信完了した<see cref="SharpCR"/>のインスタンスを返します。</returns>
        public static SharpCR Send(SharpCRParams parameterName)
        {
            SharpCR msg = new SharpCR(parameterName);
            // If construction failed, nothing is sent and the returned instance carries
            // MessageCreationError.
            if (msg.CommunicationStatus != CommunicationStatus.MessageCreationError)
            {
                msg.SendCommand();
            }

            return msg;
        }

        /// <summary>
        /// 指定されたパラメータの<see cref="SharpCR"/>インスタンスを初期化します。
        /// </summary>
        /// <param name="parameterName">送信したいパラメータ名を指定します。"serial_number"などです</param>
        private SharpCR(SharpCRParams parameterName)
        {
            // An unknown enum value returns before InitializeParams, so Cmd, ParameterName and the
            // offsets all stay unset.
            if (!this.ParamType.ContainsKey(parameterName))
            {
                this.CommunicationStatus = CommunicationStatus.MessageCreationError;
                return;
            }

            // ParameterName is both the text sent in the request and the name that ReshapeData
            // expects the reply to echo.
            this.ParameterName = this.ParamType[parameterName];

            this.InitializeParams();
        }

        /// <summary>
        /// <see cref="SharpCR"/>クラスが持つ必要のあるパラメータを初期化します。
        /// </summary>
        protected override void InitializeParams()
        {
            this.Cmd = "#CR";

            // 以下のCRが保存されているインデックスを逆から数えたオフセット値です。
            // dst << |" or " >>  DummyCRC or NewCRC or ""  <<" or \n| and "<<"\r"<< >> dst
            this.ReceiveCRCReverseIndexOffset = 5;

            // Index 3 is the length of "#CR", so the status is read right after those three
            // characters.
            this.ReceiveStatusIndex = 3;

            this.HasDataFiled = true;
            // The value field starts at index 6 and its length is the total reply length minus 11.
            // For a 30-character reply, that is Substring(6, 19).
            this.ReceiveDataIndex = 6;

            // 受信したデータのほかの部分の長さです。
            this.LengthExceptDataField = 11;

            // With reshaping enabled, the value field is expected to be in name=value form, which
            // ReshapeData parses.
            this.NeedToReshapeData = true;

            this.NeedToWaitInterval = false;
        }

        /// <summary>
        /// 送信メッセージを作成します。
        /// コマンドヌル文字
        /// </summary>
        /// <returns>送信メッセージを戻り値として返します。</returns>
        protected override string CreateMessage()
        {
            // The request is the command, the parameter name, the dummy CRC and the message end
            // joined with no separators, for example "#CRserial_number" followed by the last two
            // pieces.
            return this.Cmd + this.ParameterName + this.DummyCRC + MessageEnd;
        }

        /// <summary>
        /// 受信データを整形処理を行います。
        /// </summary>
        /// <param name="receiveData">受信データを指定します。</param>
        /// <returns>パラメータ名が一致し、"="の後ろの値を取り出せた場合、trueを返します。</returns>
        protected override bool ReshapeData(string receiveData)
        {
            // 送られてきたパラメータ名と同じ名前で、
            // データの開始インデックス(インデックス6)が"="であるかを確認
            var splitedData = receiveData.Split('=');
            // Split('=') on "serial_number=ABC1234" gives ["serial_number", "ABC1234"]. A
            // different name before the first "=" returns false and leaves ParameterValue
            // unchanged.
            if (splitedData[0] != this.ParameterName)
            {
                return false;
            }

            // Only the text between the first and second "=" is kept, so "a=b=c" yields "b".
            this.ParameterValue = splitedData[1];
            return true;
        }

        /// <summary>
        /// 受信した文字列を分析し、必要なパラメータに分ける処理を行います。
        /// </summary>
        /// <param name="receivedMessage">受信データを指定します。</param>
        /// <returns>受信データに問題がなく、パラメータの分配に成功した場合、trueを返します。</returns>
        protected override bool AnalyzeReceiveMessage(string receivedMessage)
        {
            // Any exception, such as a reply shorter than the fixed offsets, is caught and
            // reported as false. Status or receiveCRC may already have been assigned by then.
            try
            {
                // ステータスの取り出し
                this.Status = receivedMessage.Substring(
                    this.ReceiveStatusIndex,
                    this.ReceiveStatusLength);

                // 受信したメッセージからCRCを取り出す
                this.receiveCRC = receivedMessage.Substring(
                    receivedMessage.Length - this.ReceiveCRCReverseIndexOffset,
                    this.ReceiveCRCLength);

                // 受信したメッセージの値フィールドのみを取得
                this.receivedValue = receivedMessage.Substring(
                    this.ReceiveDataIndex,
                    receivedMessage.Length - this.LengthExceptDataField);

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
