namespace BRIVETEC
{
    /// <summary>
    /// 書き込んだDA値でのコンタミ値をチェックするクラス
    /// </summary>
    internal class ContamiCheck : BaseContamiData
    {
        /// <summary>
        /// チェックするDA値
        /// </summary>
        private readonly int daValue;

        /// <summary>
        /// チェック結果を取得する
        /// </summary>
        public ContamiCheckResult CheckResult { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="type">制御DAのタイプ（低出力、高出力）</param>
        /// <param name="contamiChannel">扱うコンタミ対象のチャンネル</param>
        /// <param name="daValue">チェックするDA値</param>
        public ContamiCheck(DASelectType type, int contamiChannel, int daValue)
        {
            // Channel and DA type are set before anything else reads MyChannel.
            this.Initialize(type, contamiChannel);
            this.daValue = daValue;
            this.ProcessingDescription = "checking";
            // Only the channel is set here, so a failed or stopped check leaves the other result
            // fields at their defaults.
            this.CheckResult = new ContamiCheckResult() { channel = contamiChannel };
        }

        /// <summary>
        /// コンタミチェック処理の開始
        /// </summary>
        public override void StartCalculation()
        {
            // If the sensor setting fails, no averaging is tried.
            if (!this.InitializeSensorSetting(this.daValue))
            {
                this.IsErrorOccured = true;
                return;
            }

            var average = this.CalculateContamiAverage(this.daValue, Config.ContamiCheckAverageCount);

            // Termination is checked before the value test, so a cancelled check is not marked as
            // an error.
            if (this.IsTerminated)
            {
                return;
            }

            // Config.IllegalValue, which is -1, marks an average that could not be calculated.
            if (average.Average == Config.IllegalValue)
            {
                this.IsErrorOccured = true;
                return;
            }

            // The comparison is strict: with the default threshold of 50, an average of 49 passes
            // and 50 fails.
            this.CheckResult = new ContamiCheckResult()
            {
                channel = this.MyChannel,
                checkAverage = average.Average,
                checkMax = average.Max,
                checkMin = average.Min,
                IsValidValue = average.Average < Config.ContamiDefaultCheckThreshold
            };
        }
    }
}
