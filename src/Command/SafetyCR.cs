/*
 * Requests a data table selected by a SafetyCRParams value. Send builds the instance through the
 * private constructor, which looks the parameter up in DataType. Only a known parameter gets its
 * frame layout and request text, and only then is the command sent. An unknown parameter returns
 * an unsent object marked MessageCreationError, so callers must check CommunicationStatus before
 * reading ReceivedValue.
 */
using System;
using System.Collections.Generic;

namespace BRIVETEC.Command
{
    internal class SafetyCR : BaseSafety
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
        /// Holds the parameter text taken from DataType; it stays null when the parameter is not in
        /// the table.
        /// </summary>
        private String sendDataType = null;
        /// <summary>
        /// Only ContamiDATable has an entry, so it is the only parameter Send will transmit.
        /// </summary>
        private readonly Dictionary<SafetyCRParams, String> DataType = new Dictionary<SafetyCRParams, string>()
        {
            {SafetyCRParams.ContamiDATable, CommandConfig.ContamiTableParam},
        };


        /// <summary>
        /// 指定したパラメータのデータを要求する
        /// </summary>
        public static SafetyCR Send(SafetyCRParams parameterName)
        {
            SafetyCR result = new SafetyCR(parameterName);
            // Skipping SendCommand leaves the remaining properties at their base defaults, and
            // InitializeParams was never run for this instance.
            if (result.CommunicationStatus != CommunicationStatus.MessageCreationError)
            {
                result.SendCommand();
            }
            return result;
        }

        /// <summary>
        /// 遠回しなstatic methodのみインスタンス化を可能とする
        /// </summary>
        private SafetyCR(SafetyCRParams paramSelector) : base()
        {
            if (DataType.ContainsKey(paramSelector))
            {
                sendDataType = DataType[paramSelector];
                InitializeParams();
            } 
            else
            {
                // ベースコンストラクタによりここでプロパティリセット
                CommunicationStatus = CommunicationStatus.MessageCreationError;
            }
        }

        /// <summary>
        /// Cmd情報やIndexを初期化
        /// </summary>
        protected override void InitializeParams()
        {
            // プロパティ初期化
            Cmd = "CR";
            // The header is fixed at 14, written as "000E", regardless of the length of
            // sendDataType.
            CmdLength = 14.ToString("X4");
            // The CRC starts at index 4107, so a reply shorter than 4111 characters ends with
            // LengthError before any CRC comparison.
            CRCIndex = 4107;
            StatusIndex = 9;
            // Data starts right after the two status characters at index 9; its length comes from
            // CommandConfig.SafetyCWCorrectionDataLength.
            DataIndex = 11;
            DataLength = CommandConfig.SafetyCWCorrectionDataLength;
            HasDataFiled = true;
            NeedToReshapeData = false;
            NeedToWaitInterval = false;
        }

        /// <summary>
        /// 送信するByteデータを作る
        /// </summary>
        protected override byte[] CreateMessage()
        {
            // Frame order: STX, header, command, parameter text, the CRC of header, command and
            // parameter, then ETX.
            byte[] returnArray = ConcatByteArray(STX, CmdLength);
            returnArray = ConcatByteArray(returnArray, Cmd);
            returnArray = ConcatByteArray(returnArray, sendDataType);
            // length + cmd + constnat.calcCRC(length, cmd, Dummy1)
            returnArray = ConcatByteArray(returnArray, MyCRC.CalculateCRC(CmdLength + Cmd + sendDataType));
            returnArray = ConcatByteArray(returnArray, ETX);
            return returnArray;
        }

        /// <summary>
        /// 使わない
        /// </summary>
        protected override bool ReshapeData(String receiveData)
        {
            // Not called by SendCommand, because NeedToReshapeData is false.
            return true;
        }
    }
}
