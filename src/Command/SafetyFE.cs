/*
 * Sends the SAFETY laser's write-end request with one of four confirmation codes, chosen by a
 * SafetyFEParams value. The constructor looks the value up in ConfirmStatus. A known value stores
 * its CommandConfig code and fills in the command layout; an unknown one only sets
 * CommunicationStatus to MessageCreationError. Send checks that status and skips SendCommand in
 * that case, so the caller always gets an instance back and must check its status.
 */
using System.Collections.Generic;

namespace BRIVETEC.Command
{
    /// <summary>
    /// SAFETYレーザー：書き込み終了要求
    /// </summary>
    internal class SafetyFE : BaseSafety
    {
        /// <summary>
        /// レーザーへ送信するコマンド
        /// </summary>
        public override string Cmd { get; protected set; }

        /// <summary>
        /// 送信文字列の，引数フィールド部を除いた長さ
        /// </summary>
        protected override string CmdLength { get; set; }

        /// <summary>
        /// レスポンス文字列：CRC部の位置（インデックス）
        /// </summary>
        protected override int CRCIndex { get; set; }

        /// <summary>
        /// レスポンス文字列：ステータス部の位置（インデックス）
        /// </summary>
        protected override int StatusIndex { get; set; }

        /// <summary>
        /// レスポンス文字列：データフィールド部の位置（インデックス）
        /// </summary>
        protected override int DataIndex { get; set; }

        /// <summary>
        /// レスポンス文字列：返却されるデータフィールド部の長さ
        /// </summary>
        protected override int DataLength { get; set; }

        /// <summary>
        /// 有効データがあるのか否か
        /// </summary>
        protected override bool HasDataFiled { get; set; }

        /// <summary>
        /// レスポンス文字列に対してデータ取り出し処理を行うのか否か
        /// </summary>
        protected override bool NeedToReshapeData { get; set; }

        /// <summary>
        /// 送信間隔時間の待ち処理を入れるのか否か
        /// </summary>
        protected override bool NeedToWaitInterval { get; set; }

        /// <summary>
        /// 送信文字列作成用のデータフィールド
        /// </summary>
        private string sendConfirmStatus;

        /// <summary>
        /// コマンド送信
        /// </summary>
        /// <param name="parameterName">確認コマンドの選択</param>
        /// <returns>送信インスタンス</returns>
        public static SafetyFE Send(SafetyFEParams parameterName)
        {
            // The constructor is private, so Send is the only way in, and Send decides from the
            // constructor's outcome whether anything goes on the wire.
            SafetyFE instance = new SafetyFE(parameterName);
            // An unmapped parameter leaves Cmd, CmdLength and the response indices unset, so
            // sending is skipped rather than building a message from them.
            if (instance.CommunicationStatus != CommunicationStatus.MessageCreationError)
            {
                instance.SendCommand();
            }

            // Returned even when nothing was sent; CommunicationStatus tells the caller which case
            // occurred.
            return instance;
        }

        /// <summary>
        /// 渡すパラメータとデータフィールドの対応表
        /// </summary>
        private readonly Dictionary<SafetyFEParams, string> ConfirmStatus = new Dictionary<SafetyFEParams, string>
        {
            { SafetyFEParams.WriteComplete, CommandConfig.FlashWriteComplete },
            { SafetyFEParams.WriteConfirm, CommandConfig.FlashWriteConfirm },
            { SafetyFEParams.WriteDiscard, CommandConfig.FlashWriteDiscard },
            { SafetyFEParams.WriteEndWithoutReboot, CommandConfig.FlashWriteEndWithoutReboot },
        };

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="paramSelector">パラメータ名称</param>
        private SafetyFE(SafetyFEParams paramSelector) : base()
        {
            // ConfirmStatus is an instance field initializer, which C# runs before the base
            // constructor and this body, so the table is already filled here.
            if (this.ConfirmStatus.ContainsKey(paramSelector))
            {
                // The chosen code becomes the argument field placed after "FE" in the message and
                // is part of the CRC input, which is "000E" + "FE" followed by the code.
                this.sendConfirmStatus = this.ConfirmStatus[paramSelector];
                this.InitializeParams();
            }
            else
            {
                // 対応表にないパラメータ
                this.CommunicationStatus = CommunicationStatus.MessageCreationError;
            }
        }

        /// <summary>
        /// インスタンスの初期化
        /// </summary>
        protected override void InitializeParams()
        {
            // 送信コマンド
            this.Cmd = @"FE";
            	
            // データサイズ
            this.CmdLength = 14.ToString("X4");

            // レスポンス文字列設定
            this.CRCIndex = 11;
            this.StatusIndex = 9;
            // 2 + 2 + 2 + 1 = 7. The response has a two-character data field, but
            // NeedToReshapeData is false, so its contents are not parsed.
            this.DataIndex = 2 + 2 + 2 + 1;
            this.DataLength = 2;
            this.HasDataFiled = true;

            // データを取りだす必要なし
            this.NeedToReshapeData = false;

            // 送信間隔待ち無し
            this.NeedToWaitInterval = false;
        }

        /// <summary>
        /// メッセージ（STX＋長さ＋コマンド＋確認ステータス＋CRC＋ETX）生成
        /// </summary>
        /// <returns>作成したメッセージ</returns>
        protected override byte[] CreateMessage()
        {
            // データ部の長さ
            byte[] returnArray = ConcatByteArray(STX, this.CmdLength);

            // コマンド文字
            returnArray = ConcatByteArray(returnArray, this.Cmd);

            // 送信確認ステータス
            returnArray = ConcatByteArray(returnArray, this.sendConfirmStatus);

            // CRC
            returnArray = ConcatByteArray(returnArray, MyCRC.CalculateCRC(this.CmdLength + this.Cmd + this.sendConfirmStatus));

            // 終端文字
            returnArray = ConcatByteArray(returnArray, ETX);

            // メッセージ終わり
            return returnArray;
        }

        /// <summary>
        /// レスポンスのデータ部の取り出し処理
        /// </summary>
        /// <returns>正常に取り出せたか否か</returns>
        protected override bool ReshapeData(string receiveData)
        {
            // データフィールドを取りだすことは行わないので，何でもtrueでよい
            return true;
        }
    }
}
