/*
 * Requests the device information block with command VR and sub-command "00", expecting a
 * 107-character data field. The frame is built like the other safety commands. Send creates the
 * instance, sends it and returns it so the caller can read ReceivedValue.
 */
using System;

namespace BRIVETEC.Command
{
    /**
     * 装置情報を取るコマンド
     * BasicSpecificationsを表す
     */
    internal class SafetyVR : BaseSafety
    {
        /// <summary>
        /// 送信するメッセージのCmd情報を持つ
        /// </summary>
        public override string Cmd { get; protected set; }


        /// <summary>
        /// 送信するメッセージのCmd情報、Sub情報を持つ
        /// </summary>
        protected string SubCmd { get; set; }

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
        public static SafetyVR Send()
        {
            SafetyVR result = new SafetyVR();
            result.SendCommand();
            return result;
        }

        /// <summary>
        /// 遠回しなstatic methodのみインスタンス化を可能とする
        /// </summary>
        private SafetyVR() : base()
        {
            InitializeParams();
        }

        /// <summary>
        /// Cmd情報やIndexを初期化
        /// </summary>
        protected override void InitializeParams()
        {
            // プロパティ初期化
            Cmd = "VR";
            // SubCmd is also part of the CRC input in CreateMessage.
            SubCmd = "00"; // フラグの変更があったら、ReceivedParams_BasicSpecにまで反映するように気を付ける
            CmdLength = 14.ToString("X4");
            
            
            // 以下は継承元クラスのプロパティ

            CRCIndex = 118;
            StatusIndex = 9;
            // Data from index 11 for 107 characters ends at 117, so the CRC starts right after it
            // at 118; a reply needs at least 122 characters for the CRC check to read it.
            DataIndex = 11;
            DataLength = 107;
            HasDataFiled = true;
            // Although this is true, ReshapeData always returns true, so a reply whose data slice
            // fits ends as OK.
            NeedToReshapeData = true;
            NeedToWaitInterval = false;
        }

        /// <summary>
        /// 電文内容を作り上げる
        /// </summary>
        protected override byte[] CreateMessage()
        {
            byte[] returnArray = ConcatByteArray(STX, CmdLength);
            returnArray = ConcatByteArray(returnArray, Cmd);
            returnArray = ConcatByteArray(returnArray, SubCmd);
            // length + cmd + CRC(length + cmd + 00)
            returnArray = ConcatByteArray(returnArray, 
                MyCRC.CalculateCRC(CmdLength + Cmd + SubCmd)
                );
            returnArray = ConcatByteArray(returnArray, ETX);
            return returnArray;
        }

        /// <summary>
        /// 追加整形は行わない
        /// </summary>
        protected override bool ReshapeData(String receiveData)
        {
            return true;
        }
    }
}
