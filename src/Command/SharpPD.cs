using System;

namespace BRIVETEC.Command
{
    /* シャープディスプレイ用：セッティングモードへの移行
     */
    class SharpPD : BaseSharp
    {
        /// <summary>
        /// 送信するメッセージのCmd情報を持つ
        /// </summary>
        public override string Cmd { get; protected set; }

        protected override int ReceiveCRCReverseIndexOffset { set; get; }
        protected override int ReceiveStatusIndex { set; get; }
        protected override bool HasDataFiled { set; get; }
        protected override int ReceiveDataIndex { set; get; }
        protected override int LengthExceptDataField { set; get; }
        protected override bool NeedToReshapeData { set; get; }
        protected override bool NeedToWaitInterval { set; get; }

        /// <summary>
        /// コマンドを送信し、結果のオブジェクトを返す
        /// </summary>
        public static SharpPD Send()
        {
            // This command takes no argument, so it is sent without any creation check.
            SharpPD result = new SharpPD();
            result.SendCommand();
            return result;
        }

        /// <summary>
        /// static methodを使わせるため、他でのインスタンス化を遠回しに無効化
        /// </summary>
        private SharpPD() : base()
        {
            InitializeParams();
        }

        /// <summary>
        /// Cmd情報やIndexを初期化
        /// </summary>
        protected override void InitializeParams()
        {
            // Offsets and flags are the same as #IN except NeedToWaitInterval.
            Cmd = "#PD";
            ReceiveCRCReverseIndexOffset = 5;
            ReceiveStatusIndex = 3;
            HasDataFiled = false;
            ReceiveDataIndex = 0;
            LengthExceptDataField = 10;
            NeedToReshapeData = false;
            // This is the only command shown here that requests the send interval wait.
            NeedToWaitInterval = true;
        }

        /// <summary>
        /// 送信すべきStringを作る
        /// </summary>
        protected override String CreateMessage()
        {
            // The message is only the command, CRC placeholder and terminator.
            return Cmd + DummyCRC + MessageEnd;
        }

        /// <summary>
        /// 受け取ったメッセージからステータスとCRCを抜き出す。
        /// </summary>
        /// <returns> 抜き出しに成功したかどうか </returns>
        protected override bool AnalyzeReceiveMessage(string receivedMessage)
        {
            try
            {
                Status = receivedMessage.Substring(ReceiveStatusIndex, ReceiveStatusLength);
                // A reply shorter than the offsets throws here and is reported as false.
                receiveCRC = receivedMessage.Substring(receivedMessage.Length - ReceiveCRCReverseIndexOffset, ReceiveCRCLength);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 使わない
        /// </summary>
        protected override bool ReshapeData(String receiveData)
        {
            return true;
        }
    }
}
