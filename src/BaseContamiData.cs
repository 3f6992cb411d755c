namespace BRIVETEC
{
    using System;
    using BRIVETEC.Command;

    /// <summary>
    /// 1チャンネル分のコンタミ測定（調整・チェック）の基底クラス
    /// </summary>
    internal abstract class BaseContamiData
    {
        /// <summary>
        /// メインスレッドのログ出力関数へのコールバックを設定する。
        /// </summary>
        public static Action<NoticeLevel, ShowMessages> OutputLogCallback { protected get; set; }

        /// <summary>
        /// 制御DAのタイプ（低出力、高出力）を取得する。
        /// </summary>
        public DASelectType MyType { get; private set; }

        /// <summary>
        /// 扱うコンタミ対象のチャンネル（1始まり）を取得する。
        /// </summary>
        public int MyChannel { get; private set; }

        /// <summary>
        /// 処理内容（ログ表示用）を取得する。
        /// </summary>
        public string ProcessingDescription { get; protected set; }

        /// <summary>
        /// エラーが発生したかどうかを取得する。
        /// </summary>
        public bool IsErrorOccured { get; protected set; }

        /// <summary>
        /// 発生したエラーの内容を取得する。
        /// </summary>
        public ShowMessages ErrorDetailMessage { get; protected set; }

        /// <summary>
        /// 測定の中止要求を取得または設定する。
        /// </summary>
        public bool IsTerminated { get; set; }

        /// <summary>
        /// コンタミ計算処理の開始
        /// </summary>
        public abstract void StartCalculation();

        /// <summary>
        /// 対象のタイプとチャンネルを設定する。
        /// </summary>
        protected void Initialize(DASelectType type, int channel)
        {
            // Error and termination flags are reset for a new run. ErrorDetailMessage is not
            // cleared here.
            this.MyType = type;
            this.MyChannel = channel;
            this.IsErrorOccured = false;
            this.IsTerminated = false;
        }

        /// <summary>
        /// センサに測定するチャンネルとDA値を設定する。
        /// </summary>
        protected bool InitializeSensorSetting(int daValue)
        {
            // The channel is set before the DA value. The && skips the DA value send when setting
            // the channel fails.
            bool isSucceeded = SharpCW.Send(SharpCWParams.ContamiChannelSet, this.MyChannel).CommunicationStatus == CommunicationStatus.OK
                && SharpCW.Send(SharpCWParams.DAValueSet, daValue).CommunicationStatus == CommunicationStatus.OK;
            if (!isSucceeded)
            {
                this.ErrorDetailMessage = new ShowMessages("Failed to change sensor parameter.", "#CWコマンドエラー：コンタミチャンネル・DA値の設定に失敗しました");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 受光レベルを指定回数取得し、その平均・最小・最大を求める。
        /// 取得に失敗した場合、平均はConfig.IllegalValueとなる。
        /// </summary>
        protected AverageValue CalculateContamiAverage(int daValue, int count)
        {
            // Min starts at int.MaxValue and Max at int.MinValue, so the first sample replaces
            // both. If there are no samples, they keep those extremes and Average stays
            // Config.IllegalValue.
            var result = new AverageValue() { Average = Config.IllegalValue, Min = int.MaxValue, Max = int.MinValue };
            // The sum is a long, so adding many int readings cannot overflow it.
            long sum = 0;
            int samples = 0;

            // IsTerminated is checked before each read. A stop request ends the loop early, and
            // the average uses only the samples already taken.
            for (int i = 0; i < count && !this.IsTerminated; i++)
            {
                OutputLogCallback(NoticeLevel.CommandLog, new ShowMessages(
                    "Channel " + this.MyChannel + " " + this.ProcessingDescription,
                    "channel" + this.MyChannel + "：DA値=" + daValue + "で受光レベルを取得しています（" + (i + 1) + "/" + count + "）"));

                SharpGT gt = SharpGT.Send();
                if (gt.CommunicationStatus != CommunicationStatus.OK)
                {
                    this.ErrorDetailMessage = new ShowMessages("Failed to obtain sensor data.", "#GTコマンドエラー：受光レベルの取得に失敗しました");
                    // A failed read returns at once with Average still IllegalValue, and the
                    // samples already summed are dropped. Min and Max may already hold values.
                    return result;
                }

                // One reading may hold several values, and all of them are pooled into a single
                // average.
                foreach (int value in gt.IntensityValue)
                {
                    sum += value;
                    samples++;
                    result.Min = Math.Min(result.Min, value);
                    result.Max = Math.Max(result.Max, value);
                }
            }

            if (samples > 0)
            {
                // Integer division truncates. For example, a sum of 10 over 4 samples gives 2.
                result.Average = (int)(sum / samples);
            }
            else
            {
                // A count of zero, or termination before the first read, leaves no samples.
                this.ErrorDetailMessage = new ShowMessages("Failed to obtain sensor data.", "受光レベルのデータがありません");
            }

            return result;
        }
    }
}
