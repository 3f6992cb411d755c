/*
 * Provides the text-based counterpart of BaseSafety for the display commands. The subclass builds
 * a string message, and SendCommand transmits it on the shared CurrentConnection. It then checks
 * for disconnection, a minimum reply length and a two-character status. The subclass's
 * AnalyzeReceiveMessage slices the reply into Status, receiveCRC and receivedValue, and a false
 * return becomes ProtocolError. No CRC is compared here, and outgoing messages carry the fixed
 * DummyCRC.
 */
using System;
using BRIVETEC.Command.CRC_Calculator;

namespace BRIVETEC.Command
{
    /**
     * #PE or #SC　シャープディスプレイ用のコマンドクラス
     */ 
    internal abstract class BaseSharp : ICommand
    {
        /// <summary>
        /// サブクラスで使われる電文区切り
        /// </summary>
        protected readonly string MessageEnd = "\n";

        /// <summary>
        /// サブクラスで使われるダミー文字列
        /// </summary>
        protected readonly string DummyCRC = "FFFF";

        /// <summary>
        /// サブクラスで使われる定数。判定に使用する。
        /// </summary>
        protected readonly System.Collections.Generic.Dictionary<string, SharpParamType> TypeTable =
            new System.Collections.Generic.Dictionary<string, SharpParamType>()
            {
                { "0", SharpParamType.AsciiString },
                { "1", SharpParamType.Decimal },
                { "2", SharpParamType.Hexadecimal },
                { "3", SharpParamType.SignedDecimal },
                { "4", SharpParamType.SignedHexadecimal},
                // この設定は少しおかしな部分であるため、SharpSCの時のみ使用する。
                { "5", SharpParamType.AsciiString}
            };


        /// <summary>
        /// 現在の通信先を保持する
        /// </summary>
        public static ICommandSender CurrentConnection { protected get; set; }

        /// <summary>
        /// CRC演算用インスタンスを保持する
        /// </summary>
        public static CRC MyCRC { protected get; set; }
        
        /// <summary>
        /// Starts as NoReply. Status is not set in the constructor, so it stays null until a reply
        /// reaches the status check.
        /// </summary>
        public CommunicationStatus CommunicationStatus { get; protected set; }

        /// <summary>
        /// 応答によるエラーを表し、正常応答以外を表すメッセージを格納する
        /// </summary>
        public String Status { get; protected set; }

        /// <summary>
        /// Filled by a subclass's AnalyzeReceiveMessage; SendCommand reads it only when
        /// HasDataFiled and NeedToReshapeData are both true.
        /// </summary>
        protected String receivedValue;
        /// <summary>
        /// Stored by AnalyzeReceiveMessage but not compared anywhere in this class.
        /// </summary>
        protected String receiveCRC;
        
        public abstract String Cmd { get; protected set; }

        /// <summary>
        /// 受け取ったByteArrayの中から、受信したCRC4文字を切り出す際に、ArrayのLengthから数えて何文字前か
        /// </summary>
        protected abstract int ReceiveCRCReverseIndexOffset { set; get; }
        /// <summary>
        /// With an offset of 5 and this length of 4, the CRC occupies the four characters that end
        /// one before the last character of the reply.
        /// </summary>
        protected readonly int ReceiveCRCLength = 4;

        /// <summary>
        /// 受け取ったByteArrayの中から、受信したStatusを切り出す際に、indexから数えて何文字後か
        /// </summary>
        protected abstract int ReceiveStatusIndex { set; get; }
        protected readonly int ReceiveStatusLength = 2;


        protected abstract bool HasDataFiled { set; get; }

        /// <summary>
        /// 受け取ったByteArrayの中から、受信したDataを切り出す際に、
        /// indexから数えて何文字後か
        /// </summary>
        protected abstract int ReceiveDataIndex { set; get; }
        /// <summary>
        /// Acts as a minimum reply length; unlike BaseSafety, longer replies are accepted because
        /// no length header is checked.
        /// </summary>
        protected abstract int LengthExceptDataField { set; get; }

        protected abstract bool NeedToReshapeData { get; set; }
        protected abstract bool NeedToWaitInterval { get; set; }


        protected BaseSharp() : base()
        {
            CommunicationStatus = CommunicationStatus.NoReply;
        }

        protected abstract void InitializeParams();
        protected abstract String CreateMessage();
        /// <summary>
        /// Should return false rather than throw when the reply cannot be sliced; SendCommand maps
        /// false to ProtocolError.
        /// </summary>
        protected abstract bool AnalyzeReceiveMessage(String receivedMessage);
        protected abstract bool ReshapeData(String receiveData);


        public void SendCommand()
        {
            String reply;
            // 送信データを作る
            string sendMassage = CreateMessage();
            
            reply = CurrentConnection.Transmit(sendMassage);

            // As in BaseSafety, an empty reply counts as a disconnect only when the connection
            // reports itself closed.
            if (reply == String.Empty && !CurrentConnection.IsConnected)
            {
                CommunicationStatus = CommunicationStatus.DisconnectError;
            }
            // 受信データが規定の長さになっているか確認
            else if (IsCorrectLength(reply) && IsStatusOK(reply))
            {
                // 受信データの各要素を切り出す。情報の要求がうまくいかなかった場合は終了
                bool isready = AnalyzeReceiveMessage(reply);
                if (isready)
                {
                    // --------------------------------- 以下 プロパティに値をセットする
                    if (HasDataFiled && NeedToReshapeData)
                    {
                        // Reshaping runs only for commands that both have a data field and ask for
                        // it; otherwise a successful analysis is reported as OK.
                        bool hasReshaped = ReshapeData(receivedValue);
                        if (hasReshaped)
                        {
                            CommunicationStatus = CommunicationStatus.OK;
                        }
                        else
                        {
                            CommunicationStatus = CommunicationStatus.DataReshapeError;
                        }
                    }
                    else
                    {
                        CommunicationStatus = CommunicationStatus.OK;
                    }
                }
                else
                {
                    CommunicationStatus = CommunicationStatus.ProtocolError;
                }
            }
            // インターバルが必要かどうかを確認
            if (NeedToWaitInterval)
            {
                // The interval wait runs after every attempt, whether it succeeded or failed.
                System.Threading.Thread.Sleep(Config.CommunicationInterval);
            }
        }

        /// <summary>
        /// 受信データがLengthExceptDataFieldで表されるheaderの長さと等しいかどうか
        /// </summary>
        private bool IsCorrectLength(String reply)
        {
            var isCorrect = false;
            
            // 返答電文が0ならば終了
            if (reply == string.Empty)
            {
                CommunicationStatus = CommunicationStatus.NoReply;
            }
            else if ((reply.Length - LengthExceptDataField) < 0)
            {
                // Example: with LengthExceptDataField 10, a 9-character reply gives LengthError,
                // while 10 or more characters go on to the status check.
                CommunicationStatus = CommunicationStatus.LengthError;
            }
            else
            {
                isCorrect = true;
            }

            return isCorrect;
        }


        private bool IsStatusOK(String reply)
        {
            bool isOK = false;
            // エラーチェック
            if (reply.Length < ReceiveStatusIndex + ReceiveStatusLength)
            {
                CommunicationStatus = CommunicationStatus.LengthError;
            }
            else
            {
                // Status keeps the received code even when it differs from CommunicationStatusOK.
                Status = reply.Substring(ReceiveStatusIndex, ReceiveStatusLength);
                if (Status != CommandConfig.CommunicationStatusOK)
                {
                    CommunicationStatus = CommunicationStatus.StatusError;
                }
                else
                {
                    isOK = true;
                }
            }
            return isOK;
        }

    }
}
