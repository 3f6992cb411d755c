/*
 * Sends the display power command as plain text: "#PE", then the dummy CRC "FFFF" and a newline. A
 * reply of at least ten characters with an OK status at indices 3-4 is accepted.
 * AnalyzeReceiveMessage then stores the status again, along with the four CRC characters found
 * five from the end. There is no data field, so nothing is reshaped, and each send waits
 * Config.CommunicationInterval afterwards.
 */
using System;
using BRIVETEC.Command.CRC_Calculator;

namespace BRIVETEC.Command
{
    /* シャープディスプレイ用：電源ON
     */
    class SharpPE : BaseSharp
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
        /// アイランドの辞書管理で便利なようコマンド返信値をstatic methodで返す
        /// 戻り値はオブジェクトであるので、値を必要とする場合は戻り値のプロパティを参照する
        /// </summary>
        public static SharpPE Send()
        {
            SharpPE result = new SharpPE();
            result.SendCommand();
            return result;
        }

        /// <summary>
        /// static methodを使わせるため、他でのインスタンス化を遠回しに無効化
        /// </summary>
        private SharpPE() : base()
        {
            InitializeParams();
        }

        /// <summary>
        /// Cmd情報やIndexを初期化
        /// </summary>
        protected override void InitializeParams()
        {
            // プロパティ初期化
            Cmd = "#PE";
            // Example: in a 10-character reply the CRC is read from indices 5 to 8, leaving index
            // 9 as the last character.
            ReceiveCRCReverseIndexOffset = 5;
            ReceiveStatusIndex = 3;
            HasDataFiled = false;
            ReceiveDataIndex = 0;
            // Ten is a minimum, not an exact length.
            LengthExceptDataField = 10;
            NeedToReshapeData = false;
            NeedToWaitInterval = true;
        }
        

        /// <summary>
        /// 送信すべきStringを作る
        /// </summary>
        protected override String CreateMessage()
        {
            // Produces "#PEFFFF\n".
            return Cmd + DummyCRC + MessageEnd;
        }

        /// <summary>
        /// 受け取ったメッセージに対して、情報の抜き出しを行い、プロパティにセットする。
        /// </summary>
        /// <returns> 抜き出しに成功したかどうか </returns>
        protected override bool AnalyzeReceiveMessage(string receivedMessage)
        {
            try
            {
                // Reads the same slice that IsStatusOK has already checked.
                Status = receivedMessage.Substring(ReceiveStatusIndex, ReceiveStatusLength);
                receiveCRC = receivedMessage.Substring(receivedMessage.Length - ReceiveCRCReverseIndexOffset, ReceiveCRCLength);
                return true;
            }
            catch
            {
                // Any slicing exception becomes false, which SendCommand reports as ProtocolError.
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
