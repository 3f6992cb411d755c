/*
 * Sends framed ASCII commands over the shared CurrentConnection and validates the reply before
 * exposing its data. A subclass sets the frame offsets in InitializeParams and builds the outgoing
 * bytes in CreateMessage. SendCommand then transmits them and checks the reply in a fixed order:
 * disconnection, the hexadecimal length header, the two-character status, then the CRC. Only when
 * all pass is the data field cut into ReceivedValue and optionally passed to ReshapeData. Failures
 * are recorded in CommunicationStatus rather than thrown, so callers must inspect it after
 * sending.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BRIVETEC.Command.CRC_Calculator;

namespace BRIVETEC.Command
{
    internal abstract class BaseSafety : ICommand
    {
        /// <summary>
        /// 電文の開始を表すSTX
        /// </summary>
        protected readonly byte[] STX = { 0x02 };

        /// <summary>
        /// ETXと同じ意味
        /// </summary>
        protected readonly byte[] ETX = { 0x03 };

        /// <summary>
        /// 受信データにおいて、データ長表現までのindexがゼロからの何個離れているか
        /// </summary>
        protected readonly int LengthIndex = 1;

        /// <summary>
        /// 受信データにおいて、データ長表現の文字数
        /// </summary>
        protected readonly int MessageLength = 4;

        /// <summary>
        /// 受信データにおいて、CRCフィールドの文字数
        /// </summary>
        protected readonly int CRCLength = 4;

        /// <summary>
        /// 受信データにおいて、ステータスフィールドの文字数
        /// </summary>
        protected readonly int StatusLength = 2;

        /// <summary>
        /// 現在の通信先を保持する
        /// </summary>
        public static ICommandSender CurrentConnection { protected get; set; }

        /// <summary>
        /// CRC演算用インスタンスを保持する
        /// </summary>
        public static CRC MyCRC { protected get; set; }

        /// <summary>
        /// Starts as NoReply and is overwritten by the first check that fails, or set to OK when
        /// the reply is accepted.
        /// </summary>
        public CommunicationStatus CommunicationStatus { get; protected set; }

        /// <summary>
        /// 応答によるエラーを表し、正常応答以外を表すメッセージを格納する
        /// </summary>
        public String Status { get; protected set; }

        /// <summary>
        /// 各プロパティの初期設定を行う
        /// </summary>
        protected BaseSafety()
        {
            // With these defaults, an instance whose reply never reaches a check reports NoReply
            // with an empty Status and ReceivedValue.
            CommunicationStatus = CommunicationStatus.NoReply;
            Status = String.Empty;
            ReceivedValue = String.Empty;
        }

        /// <summary>
        /// 受信したデータをそのまま格納する。画面表示を想定している
        /// </summary>
        public String ReceivedValue { get; protected set; }

        /// <summary>
        /// 送信したコマンドを表すプロパティ
        /// </summary>
        public abstract String Cmd { get; protected set; }

        /// <summary>
        /// Four hexadecimal digits written into the frame right after STX; the subclasses here use
        /// "000E", which is 14.
        /// </summary>
        protected abstract String CmdLength { set; get; }
        /// <summary>
        /// Index of the four-character CRC in the reply; the expected CRC is computed over
        /// everything from the length header up to this index.
        /// </summary>
        protected abstract int CRCIndex { set; get; }
        /// <summary>
        /// Index of the two-character status in the reply, which is compared with
        /// CommandConfig.CommunicationStatusOK.
        /// </summary>
        protected abstract int StatusIndex { set; get; }
        protected abstract bool HasDataFiled { set; get; }
        /// <summary>
        /// DataIndex and DataLength give the slice copied into ReceivedValue; the reply must be at
        /// least DataIndex + DataLength characters long.
        /// </summary>
        protected abstract int DataIndex { set; get; }
        protected abstract int DataLength { set; get; }
        /// <summary>
        /// When false, an extracted data slice is accepted as OK without calling ReshapeData.
        /// </summary>
        protected abstract bool NeedToReshapeData { set; get; }
        /// <summary>
        /// When true, SendCommand sleeps for Config.CommunicationInterval after every attempt,
        /// including failed ones.
        /// </summary>
        protected abstract bool NeedToWaitInterval { set; get; }


        /// <summary>
        /// 各プロパティを初期化する
        /// </summary>
        protected abstract void InitializeParams();

        /// <summary>
        /// 送信するメッセージを作る
        /// </summary>
        protected abstract byte[] CreateMessage();

        /// <summary>
        /// 受信したデータを整形し、情報やフラグとして格納しやすい値の組に変換する。
        /// </summary>
        /// <returns>整形できたかどうかを表す値。ここを境界にエラー扱いとなる</returns>
        protected abstract bool ReshapeData(String receiveData);

        /// <summary>
        /// デバッグ用にメンバ変数の値を表示させたい時使用する
        /// </summary>
        public string RawReplyData { get; private set; }

        /// <summary>
        /// デバッグ用にメンバ変数の値を表示させたい時使用する
        /// </summary>
        public string RawSendData { get; private set; }

        /// <summary>
        /// コマンドを送信し、通信状態を検査しながらプロパティを更新する。
        /// </summary>
        public void SendCommand()
        {
            String reply;
            // 送信データを作る
            var sendBytes = CreateMessage();
            
            // The outgoing bytes are decoded as ASCII only to keep a readable copy for debugging.
            RawSendData = Encoding.ASCII.GetString(sendBytes);

            // 実際にデータを送信し、返信が全くない場合は抜ける
            reply = CurrentConnection.Transmit(sendBytes);

            RawReplyData = reply;
            
            // An empty reply counts as a disconnect only if the connection also reports itself
            // closed. An empty reply on an open connection falls through to IsCorrectLength, which
            // records NoReply.
            if (reply == String.Empty && !CurrentConnection.IsConnected)
            {
                CommunicationStatus = CommunicationStatus.DisconnectError;
            }
            // 受信データの長さ、ステータス、CRCを確認
            else if (IsCorrectLength(reply) && IsStatusOK(reply) && IsCorrectCRC(reply))
            {
                // --------------------------------- 以下 プロパティに値をセットする
                // 受信データが規定の長さになっているか確認
                bool isNotEnoughLength = reply.Length < (DataIndex + DataLength);
                // Even after the header check the data slice must fit; for SafetyVR, DataIndex 11
                // plus DataLength 107 needs at least 118 characters.
                if (isNotEnoughLength)
                {
                    CommunicationStatus = CommunicationStatus.LengthError;
                }
                else
                {
                    ReceivedValue = reply.Substring(DataIndex, DataLength);

                    // データの追加整形が必要か否かを確認
                    if (NeedToReshapeData)
                    {
                        // ReshapeData's result decides between OK and DataReshapeError; the raw
                        // slice stays in ReceivedValue either way.
                        bool hasReshaped = ReshapeData(ReceivedValue);
                        // 受信値に対して追加整形が必要な場合は、整形結果に応じたステータスを設定する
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
            }
            // インターバルが必要かどうかを確認
            if (NeedToWaitInterval)
            {
                // The wait runs after every path, so a command flagged for an interval always
                // delays whatever is sent next.
                System.Threading.Thread.Sleep(Config.CommunicationInterval);
            }
        }


        /// <summary>
        /// 受信データがLength + MessageLengthで表されるheaderの長さと等しいかどうか
        /// </summary>
        private bool IsCorrectLength(String reply)
        {
            var isCorrect = false;
            
            // 返答電文が0ならば終了
            if (reply == string.Empty)
            {
                CommunicationStatus = CommunicationStatus.NoReply;
            }
            // Data Message domain仕様には含まれにくいが、DIO仕様には含まれるエラー
            // 返答電文がheaderの領域足らないため、取得できない場合は、通信エラー
            else if(reply.Length < LengthIndex + MessageLength)
            {
                CommunicationStatus = CommunicationStatus.LengthError;
            }
            else
            {
                // length + MessageLength 表現のstring を intに変換する
                int replyMessageLength;
                // The four characters after STX are parsed as hexadecimal and must equal the whole
                // reply length. Example: a header "0010" reads as 16, so the reply must be exactly
                // 16 characters including STX and ETX. A non-hex header or any other length gives
                // LengthError.
                var isLengthHeader = int.TryParse(reply.Substring(LengthIndex, MessageLength),
                    System.Globalization.NumberStyles.HexNumber, null, out replyMessageLength);
                // 変換失敗した場合は解析不能かつ、header長とdata長の不一致
                if((!isLengthHeader) || (reply.Length != replyMessageLength))
                {
                    CommunicationStatus = CommunicationStatus.LengthError;
                }
                else
                {
                    isCorrect = true;
                }
            }
            return isCorrect;
        }

        private bool IsStatusOK(String reply)
        {
            bool isOK = false;
            // エラーチェック
            if (reply.Length < StatusIndex + StatusLength)
            {
                CommunicationStatus = CommunicationStatus.LengthError;
            }
            else
            {
                // Status is stored before the comparison, so after a StatusError callers can read
                // the device's code from Status.
                Status = reply.Substring(StatusIndex, StatusLength);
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

        
        /// <summary>
        /// 受信された返信CRCの値を、計算で求めた値と比較することで、transmission系のエラーがないかを確認する
        /// </summary>
        private bool IsCorrectCRC(String reply)
        {
            bool isOK = false;
            // The CRC slice must fit before anything else is checked; when
            // Config.ReceiveCRCCheckEnable is off, the received CRC is not compared at all.
            if (reply.Length < (CRCIndex + CRCLength))
            {
                CommunicationStatus = CommunicationStatus.LengthError;
            }
            else if (Config.ReceiveCRCCheckEnable)
            {
                String receivedCRC = reply.Substring(CRCIndex, CRCLength);
                // The CRC input runs from LengthIndex up to CRCIndex, covering everything between
                // STX and the CRC. With CRCIndex 11, that is the ten characters at indices 1 to
                // 10, compared against the four at 11 to 14.
                String CalculatedCRC = MyCRC.CalculateCRC(reply.Substring(LengthIndex, CRCIndex - LengthIndex));
                if (receivedCRC != CalculatedCRC)
                {
                    CommunicationStatus = CommunicationStatus.CRCError;
                }
                else
                {
                    isOK = true;
                }
            }
            else
            {
                isOK = true;
            }
            return isOK;
        }


        /// <summary>
        /// 補助用functionであり、継承先から使う
        /// </summary>
        protected static byte[] ConcatByteArray(byte[] firstArray, byte[] secondArray)
        {
            // Copies both arrays into a new one; the inputs are left as they are.
            byte[] ReturnArray = new byte[firstArray.Length + secondArray.Length];
            firstArray.CopyTo(ReturnArray, 0);
            secondArray.CopyTo(ReturnArray, firstArray.Length);
            return ReturnArray;
        }

        /// <summary>
        /// 補助用functionであり、継承先から使う
        /// </summary>
        /// <param name="firstArray"> 先に挿入するByteArray </param>
        /// <param name="addString"> 後ろに挿入するstring </param>
        protected static byte[] ConcatByteArray(byte[] firstArray, String addString)
        {
            byte[] ReturnArray = new byte[firstArray.Length + addString.Length];
            // Appends the UTF-8 bytes of the string; the callers here pass header, command,
            // parameter and CRC text.
            byte[] secondArray = Encoding.UTF8.GetBytes(addString);
            firstArray.CopyTo(ReturnArray, 0);
            secondArray.CopyTo(ReturnArray, firstArray.Length);
            return ReturnArray;
        }
    }
}
