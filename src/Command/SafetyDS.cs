/*
 * Sends the DS request with a fixed "00" parameter and reads the two-character data field that
 * sits before the status in the reply. Send creates, sends and returns the instance in one call,
 * so callers read CommunicationStatus and ReceivedValue from the returned object.
 */
using System;

namespace BRIVETEC.Command
{
    /// <summary>
    /// 最新の異物検出情報を要求する
    /// 返信仕様は、光路検査情報データ取得要求CC＝ＰＶと、返信データが異なる
    /// </summary>
    internal class SafetyDS : BaseSafety
    {

        /// <summary>
        /// 送信するメッセージのCmd情報を持つ
        /// </summary>
        public override string Cmd { get; protected set; }

        /// <summary>
        /// アイランドで逐一用意するのが面倒なので、ここで共通化しておく
        /// </summary>
        protected override String CmdLength { set; get; }
        protected override int CRCIndex { set; get; }
        protected override int StatusIndex { set; get; }
        protected override int DataIndex { set; get; }
        protected override int DataLength { set; get; }
        protected override bool HasDataFiled { set; get; }
        protected override bool NeedToReshapeData { set; get; }
        protected override bool NeedToWaitInterval { set; get; }

        /// <summary>
        /// アイランドの辞書管理で便利なようコマンド返信値をstatic methodで返す
        /// 戻り値はオブジェクトであるので、値を必要とする場合は戻り値のプロパティを参照する
        /// </summary>
        public static SafetyDS Send()
        {
            SafetyDS result = new SafetyDS();
            result.SendCommand();
            return result;
        }

        /// <summary>
        /// 遠回しなstatic methodのみインスタンス化を可能とする
        /// </summary>
        private SafetyDS() : base()
        {
            InitializeParams();
        }

        /// <summary>
        /// Cmd情報やIndexを初期化
        /// </summary>
        protected override void InitializeParams()
        {
            // プロパティ初期化
            Cmd = "DS";
            // "000E" is 14: STX, four header characters, "DS", "00", a four-character CRC and ETX
            // add up to 14 bytes.
            CmdLength = 14.ToString("X4");
            // Reply layout: data at 7-8, status at 9-10 and CRC at 11-14, so the CRC is computed
            // over indices 1 to 10, including both data and status.
            CRCIndex = 11;
            StatusIndex = 9;
            DataIndex = 7;
            DataLength = 2;
            HasDataFiled = true;
            // The two data characters are kept exactly as received.
            NeedToReshapeData = false;
            NeedToWaitInterval = false;

        }

        /// <summary>
        /// 送信するByteデータを作る
        /// </summary>
        protected override byte[] CreateMessage()
        {
            byte[] returnArray = ConcatByteArray(STX, CmdLength);
            returnArray = ConcatByteArray(returnArray, Cmd);
            returnArray = ConcatByteArray(returnArray, "00");
            // length + cmd + constnat.calcCRC(length, cmd, Dummy1)
            returnArray = ConcatByteArray(returnArray, MyCRC.CalculateCRC(CmdLength + Cmd + "00"));
            returnArray = ConcatByteArray(returnArray, ETX);
            return returnArray;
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
