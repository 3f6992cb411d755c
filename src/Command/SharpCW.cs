namespace BRIVETEC.Command
{
    using System.Collections.Generic;

    /// <summary>
    /// パラメータ書き込み#CWコマンドです。
    /// </summary>
    internal class SharpCW : BaseSharp
    {
        /// <summary>パラメータ名と値の書式（ToStringの書式）の辞書型</summary>
        private readonly Dictionary<SharpCWParams, string[]> ParamType = new Dictionary<SharpCWParams, string[]>
            {
                { SharpCWParams.DiagnosticModeSet, new[] { CommandConfig.DiagnosticModeChangeParamName, CommandConfig.DiagnosticModeChangeParamLength } },
                { SharpCWParams.DeveloperModeSet, new[] { CommandConfig.DeveloperModeChangeParamName, CommandConfig.DeveloperModeChangeParamLength } },
                { SharpCWParams.ContamiChannelSet, new[] { CommandConfig.ContamiChannelSetParamName, CommandConfig.ContamiChannelSetParamLength } },
                { SharpCWParams.DAValueSet, new[] { CommandConfig.DAValueSetParamName, CommandConfig.DAValueSetParamLength } },
                { SharpCWParams.ContamiAdjustingFlagSet, new[] { CommandConfig.ContamiAdjustingFlagSetParamName, CommandConfig.ContamiAdjustingFlagSetParamLength } },
                { SharpCWParams.ContamiThresholdLow, new[] { CommandConfig.ContamiThresholdLowName, CommandConfig.ContamiThresholdParamsLength } },
                { SharpCWParams.ContamiThresholdHigh, new[] { CommandConfig.ContamiThresholdHighName, CommandConfig.ContamiThresholdParamsLength } },
                { SharpCWParams.Reserved3, new[] { CommandConfig.Reserved3ParamName, CommandConfig.Reserved3ParamLength } }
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

        /// <summary>受信データを取り出す始点のインデックスです。</summary>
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
        /// 送信する"パラメータ名=値"
        /// </summary>
        private readonly string parameter;

        /// <summary>
        /// パラメータ書き込みコマンドを送信します。
        /// </summary>
        /// <param name="parameterName">書き込むパラメータを指定します</param>
        /// <param name="value">書き込む値を指定します</param>
        /// <returns>送受信完了した<see cref="SharpCW"/>のインスタンスを返します。</returns>
        public static SharpCW Send(SharpCWParams parameterName, int value)
        {
            // The constructor reports an unknown parameter through CommunicationStatus rather than
            // an exception, so this instance is always returned and callers must check that
            // status.
            SharpCW msg = new SharpCW(parameterName, value);
            // On a creation error InitializeParams never ran, so Cmd and the receive indexes are
            // unset and nothing may be sent.
            if (msg.CommunicationStatus != CommunicationStatus.MessageCreationError)
            {
                msg.SendCommand();
            }

            return msg;
        }

        /// <summary>
        /// 指定されたパラメータの<see cref="SharpCW"/>インスタンスを初期化します。
        /// </summary>
        private SharpCW(SharpCWParams parameterName, int value)
        {
            // Only parameters listed in ParamType can be written; any other enum value stops here
            // with MessageCreationError.
            if (!this.ParamType.ContainsKey(parameterName))
            {
                this.CommunicationStatus = CommunicationStatus.MessageCreationError;
                return;
            }

            // The second array entry is a numeric format string; with a format such as "0000", a
            // value of 12 is sent as "NAME=0012".
            this.parameter = this.ParamType[parameterName][0] + "=" + value.ToString(this.ParamType[parameterName][1]);

            // This runs only after the parameter text is built; the early return above skips it.
            this.InitializeParams();
        }

        /// <summary>
        /// <see cref="SharpCW"/>クラスが持つ必要のあるパラメータを初期化します。
        /// </summary>
        protected override void InitializeParams()
        {
            this.Cmd = "#CW";
            // The CRC is counted back from the end of the reply: in a 20-character reply it starts
            // at index 15.
            this.ReceiveCRCReverseIndexOffset = 5;
            // The status is read from index 3, which equals the length of "#CW".
            this.ReceiveStatusIndex = 3;
            this.HasDataFiled = false;
            this.ReceiveDataIndex = 0;
            this.LengthExceptDataField = 10;
            this.NeedToReshapeData = false;
            this.NeedToWaitInterval = false;
        }

        /// <summary>
        /// 送信メッセージを作成します。
        /// </summary>
        protected override string CreateMessage()
        {
            // The layout is command, "name=value", CRC placeholder and terminator, with no
            // separator between them.
            return this.Cmd + this.parameter + this.DummyCRC + this.MessageEnd;
        }

        /// <summary>
        /// 受信した文字列からステータスとCRCを取り出します。
        /// </summary>
        protected override bool AnalyzeReceiveMessage(string receivedMessage)
        {
            try
            {
                // A reply too short for either Substring throws ArgumentOutOfRangeException, which
                // is turned into false here.
                this.Status = receivedMessage.Substring(this.ReceiveStatusIndex, this.ReceiveStatusLength);
                this.receiveCRC = receivedMessage.Substring(receivedMessage.Length - this.ReceiveCRCReverseIndexOffset, this.ReceiveCRCLength);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// CW通信ではこのメソッドは使用しません。
        /// </summary>
        protected override bool ReshapeData(string receiveData)
        {
            // NeedToReshapeData is false, so this only has to report success.
            return true;
        }
    }
}
