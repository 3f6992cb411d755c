namespace BRIVETEC
{
    /// <summary>
    /// アプリケーション設定クラスです。
    /// </summary>
    internal static class Config
    {
        /// <summary>アプリケーションのバージョン</summary>
        public static readonly string Version = "1.0.0";

        /// <summary>コンタミのチャンネル数</summary>
        public static readonly int MaxContamiChannel = 8;

        /// <summary>DualScanモード待ち時間（秒）</summary>
        public static readonly int DualScanWaitTime = 3;

        /// <summary>アプリケーション終了時の待ち時間（ミリ秒）</summary>
        public static readonly int FinalizeWaitTime = 1000;

        /// <summary>パスワード認証の有効/無効</summary>
        public static readonly bool PasswordAuthenticationEnable = true;

        /// <summary>調整中止の有効/無効</summary>
        public static readonly bool ExecCancelEnable = false;

        /// <summary>コマンド送信間隔（ミリ秒）</summary>
        public static readonly int CommunicationInterval = 50;

        /// <summary>受信CRCチェックの有効/無効</summary>
        public static readonly bool ReceiveCRCCheckEnable = true;

        /// <summary>計算できなかった値</summary>
        public static readonly int IllegalValue = -1;

        /// <summary>コンタミテーブルの異常DA値</summary>
        public static readonly int IllegalContamiDAValue = 0xFFFF;

        /// <summary>コンタミ判定値の最小値</summary>
        public static readonly int MinContamiValue = 0;

        /// <summary>コンタミ判定値の最大値</summary>
        public static readonly int MaxContamiValue = 474;

        /// <summary>コンタミ判定値の既定値（調整後のチェック閾値）</summary>
        public static readonly int ContamiDefaultCheckThreshold = 50;

        /// <summary>コンタミチェック用パラメータのリセット値</summary>
        public static readonly int ContamiCheckParamsResetValue = 0;

        /// <summary>コンタミDA値の最小値</summary>
        public static readonly int MinContamiDAValue = 0;

        /// <summary>コンタミDA値の最大値</summary>
        public static readonly int MaxContamiDAValue = 0x0FFF;

        /// <summary>Low側DA値の調整開始値</summary>
        public static readonly int LowStartValue = 1000;

        /// <summary>DA値調整の大ステップ幅</summary>
        public static readonly int ContamiLargeAdjustValue = 200;

        /// <summary>DA値調整の小ステップ幅</summary>
        public static readonly int ContamiSmallAdjustValue = 20;

        /// <summary>調整目標値（コンタミ値がこれを下回るDA値を求める）</summary>
        public static readonly int AdjustTargetValue = 30;

        /// <summary>Low側DA値に加えるオフセット</summary>
        public static readonly int LowDAValueOffset = 100;

        /// <summary>DA値決定時の平均回数</summary>
        public static readonly int ContamiDecisionAverageCount = 20;

        /// <summary>コンタミチェック時の平均回数</summary>
        public static readonly int ContamiCheckAverageCount = 100;

        /// <summary>ロックアウトチェック前の再起動待ち時間（秒）</summary>
        public static readonly int LockoutCheckRebootWaitTime = 3;

        /// <summary>調整終了時の再起動待ち時間（秒）</summary>
        public static readonly int RebootWaitTime = 3;

        /// <summary>CSVファイル出力の有効/無効</summary>
        public static readonly bool CSVFileOutputEnable = true;

        /// <summary>詳細ログファイル出力の有効/無効</summary>
        public static readonly bool DetailLogFileOutputEnable = true;

        /// <summary>出力ファイル暗号化の有効/無効</summary>
        public static readonly bool FileEncryptEnable = true;
    }
}
