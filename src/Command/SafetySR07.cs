/*
 * Sends the SAFETY laser command "SR" with sub-command "07" and parses the master-slave settings
 * from the reply. Send builds an instance, whose constructor sets the command and response layout,
 * then runs the base SendCommand. ReshapeData reads the 8-character data field as four 2-character
 * items, in this order: master-slave flag, master or slave number, slave count and slave output
 * flag. It fills the four Received properties and returns false at the first item it cannot
 * interpret.
 */
namespace BRIVETEC.Command
{
    /// <summary>
    /// SAFETYレーザー：センサー情報リクエスト
    /// </summary>
    internal class SafetySR07 : BaseSafety
    {
        /// <summary>
        /// レーザーへ送信するコマンド
        /// </summary>
        public override string Cmd { get; protected set; }

        /// <summary>
        /// サブコマンド
        /// </summary>
        protected string SubCmd { get; set; }

        /// <summary>
        /// コマンド＋データフィールド部の長さ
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
        /// データフィールドがあるのか否か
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
        /// レスポンスのマスタスレーブ機能設定状態
        /// </summary>
        public bool ReceivedMasterSlaveEnable { get; private set; }

        /// <summary>
        /// レスポンスのマスタ機能/スレーブ機能設定数状態
        /// </summary>
        public int ReceivedMasterOrSlaveNumber { get; private set; }

        /// <summary>
        /// レスポンスのスレーブ数
        /// </summary>
        public int ReceivedSlaveCount { get; private set; }

        /// <summary>
        /// レスポンスのスレーブ出力設定状態
        /// </summary>
        public bool ReceivedSlaveOutputEnable { get; private set; }

        /// <summary>
        /// Offsets within the 8-character data field, not within the whole response. The items sit
        /// at 0, 2, 4 and 6, each 2 characters long, which together fill DataLength exactly.
        /// </summary>
        private readonly int ReceivedMasterSlaveEnableFlagDataInnerIndex = 0;
        private readonly int ReceivedMasterSlaveEnableFlagLength = 2;
        private readonly int ReceivedMasterOrSlaveNumberDataInnerIndex = 2;
        private readonly int ReceivedMasterOrSlaveNumberLength = 2;
        private readonly int ReceivedSlaveCountDataInnerIndex = 2 + 2;
        private readonly int ReceivedSlaveCountLength = 2;
        private readonly int ReceivedSlaveOutputEnableFlagDataInnerIndex = 2 + 2 + 2;
        private readonly int ReceivedSlaveOutputEnableLength = 2;

        /// <summary>
        /// コマンド送信
        /// </summary>
        /// <returns>インスタンス(データ持ってます)</returns>
        public static SafetySR07 Send()
        {
            // The constructor is private, so every instance comes from Send and has already been
            // sent. The Received properties keep their defaults, false and 0, until ReshapeData
            // assigns them.
            SafetySR07 instance = new SafetySR07();
            instance.SendCommand();

            return instance;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private SafetySR07() : base()
        {
            this.InitializeParams();
        }

        /// <summary>
        /// インスタンスの初期化
        /// </summary>
        protected override void InitializeParams()
        {
            // 送信コマンド
            this.Cmd = @"SR";

            // サブコマンド
            this.SubCmd = @"07";

            // 14 in four upper-case hex digits is "000E". The CRC is computed over "000ESR07", the
            // length, command and sub-command text.
            this.CmdLength = 14.ToString("X4");

            // レスポンス文字列設定
            this.CRCIndex = 19;
            this.StatusIndex = 9;
            // Data runs 8 characters, from index 11 to 18, and ends exactly where the CRC begins
            // at 11 + 8 = 19.
            this.DataIndex = 11;
            this.DataLength = 8;

            this.HasDataFiled = true;

            // データの取り出し処理を行う
            this.NeedToReshapeData = true;

            // 送信間隔待ち無し
            this.NeedToWaitInterval = false;
        }

        /// <summary>
        /// メッセージ（STX＋長さ＋コマンド＋サブコマンド＋CRC＋ETX）生成
        /// </summary>
        /// <returns>生成したメッセージ</returns>
        protected override byte[] CreateMessage()
        {
            // データ部の長さ
            byte[] returnArray = ConcatByteArray(STX, this.CmdLength);

            // コマンド文字列
            returnArray = ConcatByteArray(returnArray, this.Cmd);

            // サブコマンド文字列
            returnArray = ConcatByteArray(returnArray, this.SubCmd);

            // CRC
			returnArray = ConcatByteArray(returnArray, MyCRC.CalculateCRC(this.CmdLength + this.Cmd + this.SubCmd));

            // 終端文字
            returnArray = ConcatByteArray(returnArray, ETX);

            // メッセージ終わり
            return returnArray;
        }

        /// <summary>
        /// receiveData needs at least 8 characters; a shorter string makes Substring throw
        /// ArgumentOutOfRangeException instead of returning false.
        /// </summary>
        protected override bool ReshapeData(string receiveData)
        {
            bool result;

            // マスタスレーブ機能設定状態(RL非送信時："00" / RL送信時："11")
            string receiveMasterSlaveEnableFlagData = receiveData.Substring(this.ReceivedMasterSlaveEnableFlagDataInnerIndex, this.ReceivedMasterSlaveEnableFlagLength);
            // Only the two CommandConfig codes are accepted; any other pair returns false before
            // anything later is parsed.
            if (receiveMasterSlaveEnableFlagData == CommandConfig.MasterSlaveFunctionEnable)
            {
                this.ReceivedMasterSlaveEnable = true;
            }
            else if (receiveMasterSlaveEnableFlagData == CommandConfig.MasterSlaveFunctionDisable)
            {
                this.ReceivedMasterSlaveEnable = false;
            }
            else
            {
                return false;
            }

            // マスタ機能/スレーブ機能設定数状態
            int masterSlaveNumberData;
            // Parsed as hex, so "0A" gives 10. NumberStyles.HexNumber also allows leading or
            // trailing spaces but no sign or "0x" prefix, and a failed parse returns false.
            bool masterSlaveCountResult = int.TryParse(receiveData.Substring(this.ReceivedMasterOrSlaveNumberDataInnerIndex, this.ReceivedMasterOrSlaveNumberLength), System.Globalization.NumberStyles.HexNumber, null, out masterSlaveNumberData);
            if (!masterSlaveCountResult)
            {
                return false;
            }

            // If a later item fails, this value and the flag above stay set, so a false result can
            // leave the properties partly updated.
            this.ReceivedMasterOrSlaveNumber = masterSlaveNumberData;

            // スレーブ数 (その8・2桁ある)
            int slaveCount;
            // Also parsed as hex: "1F" gives 31, and the largest two-digit value, "FF", gives 255.
            bool slaveCountReuslt = int.TryParse(receiveData.Substring(this.ReceivedSlaveCountDataInnerIndex, this.ReceivedSlaveCountLength), System.Globalization.NumberStyles.HexNumber, null, out slaveCount);
            if (!slaveCountReuslt)
            {
                return false;
            }

            this.ReceivedSlaveCount = slaveCount;

            // スレーブ出力設定状態(00：スレーブ出力設定無効 ／ FF：スレーブ出力設定有効)
            string receiveSlaveOutputEnableFlagData = receiveData.Substring(this.ReceivedSlaveOutputEnableFlagDataInnerIndex, this.ReceivedSlaveOutputEnableLength);
            // Same scheme as the first flag: only the two CommandConfig codes count. Anything else
            // makes the result false, and ReceivedSlaveOutputEnable keeps its previous value.
            if (receiveSlaveOutputEnableFlagData == CommandConfig.SlaveOutputSettingEnable)
            {
                this.ReceivedSlaveOutputEnable = true;
                result = true;
            }
            else if (receiveSlaveOutputEnableFlagData == CommandConfig.SlaveOutputSettingDisable)
            {
                this.ReceivedSlaveOutputEnable = false;
                result = true;
            }
            else
            {
                result = false;
            }

            // 出力結果
            return result;
        }
    }
}
