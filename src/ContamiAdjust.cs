/*
 * Searches for the DA value at which one channel's measured contamination average first falls
 * below the configured target, then confirms it with a second measurement and stores the result in
 * CalcResult. The constructor chooses the start value, condition and step functions for the DA
 * type, and only the low-output type is accepted. StartCalculation changes the DA value by the
 * large step until the condition is met. It then backs up to the last unmet value and continues in
 * small steps, sending each new value to the sensor with a CW command. Errors and early
 * termination are reported through base-class flags rather than exceptions.
 */
namespace BRIVETEC
{
    using System;
    using BRIVETEC.Command;

    internal class ContamiAdjust : BaseContamiData
    {
        /// <summary>
        /// 初期DA値を取得する。
        /// </summary>
        private readonly Func<int> InitializeDAValue;

        /// <summary>
        /// コンタミ・DA値決定の条件式を取得する。
        /// </summary>
        private readonly Func<int, bool> IsSatisfiedCondition;

        /// <summary>
        /// DA値調整の小ステップへ移行時のDA値増減処理を取得する。
        /// </summary>
        private readonly Func<int, int> ModifyDAValueSmall;

        /// <summary>
        /// 現在のコンタミ・DA値調整の大小を取得する。
        /// </summary>
        private ContamiValueAdjustStep currentStep;

        /// <summary>
        /// DA値調整の大ステップへ移行時のDA値増減処理を取得する。
        /// </summary>
        private readonly Func<int, int> ModifyDAValueLarge;

        /// <summary>
        /// コンタミ値の決定結果を取得する
        /// </summary>
        public ContamiCalculatedValue CalcResult { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="type">制御DAのタイプ（低出力、高出力）</param>
        /// <param name="contamiChannel">扱うコンタミ対象のチャンネル</param>
        public ContamiAdjust(DASelectType type, int contamiChannel)
        {
            this.Initialize(type, contamiChannel);

            // The search begins in large-step mode; StartCalculation switches to small-step mode
            // at most once per instance.
            this.currentStep = ContamiValueAdjustStep.LargeStep;

            this.ProcessingDescription = "adjusting";

            if (type == DASelectType.Low)
            {
                this.InitializeDAValue =
                () =>
                {
                    return Config.LowStartValue;
                };

                this.IsSatisfiedCondition =
                average =>
                {
                    // Met only when the average is strictly below AdjustTargetValue; an average
                    // equal to the target counts as not yet met.
                    if (average >= Config.AdjustTargetValue)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                };

                this.ModifyDAValueLarge =
                daValue =>
                {
                    return daValue + Config.ContamiLargeAdjustValue;
                };

                this.ModifyDAValueSmall =
                daValue =>
                {
                    return daValue + Config.ContamiSmallAdjustValue;
                };
            }
            else
            {
                // Any type other than Low throws, so no adjuster for the high-output side can be
                // constructed.
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// コンタミ計算処理の開始
        /// </summary>
        public override void StartCalculation()
        {
            int decisionValue = Config.IllegalValue;

            int daValue = this.InitializeDAValue();
            // Holds the last DA value whose average did not meet the condition; the switch to
            // small steps restarts from it.
            int beforeDaValue = daValue;

            bool isFoundTargetDA = false;
            // A failed initial setting ends the calculation before any measurement is taken.
            bool isChangeSensorParamOK = this.InitializeSensorSetting(daValue);

            if (!isChangeSensorParamOK)
            {
                this.IsErrorOccured = true;
                return;
            }

            // The body runs at least once, even for a start value outside the limits. The loop
            // ends once the DA value reaches MinContamiDAValue or MaxContamiDAValue (both
            // exclusive) or a decision is found.
            do
            {
                var average = this.CalculateContamiAverage(daValue, Config.ContamiDecisionAverageCount);

                // Checked right after sampling, so an abort returns without setting an error or a
                // result.
                if (IsTerminated)
                {
                    return;
                }

                if (average.Average == Config.IllegalValue)
                {
                    this.IsErrorOccured = true;
                    return;
                }
                else
                {
                    if (this.IsSatisfiedCondition(average.Average))
                    {
                        if (this.currentStep == ContamiValueAdjustStep.LargeStep)
                        {
                            this.currentStep = ContamiValueAdjustStep.SmallStep;
                            // Restarts from the last unmet value plus one small step. With start
                            // 100, large step 10 and small step 1: 100 and 110 miss and 120 meets,
                            // so the next value is 111. If the very first measurement meets the
                            // condition, the next value is the start plus one small step.
                            daValue = this.ModifyDAValueSmall(beforeDaValue);

                            SharpCW cw = SharpCW.Send(SharpCWParams.DAValueSet, daValue);

                            if (cw == null || cw.CommunicationStatus != CommunicationStatus.OK)
                            {
                                this.IsErrorOccured = true;
                                this.ErrorDetailMessage = new ShowMessages("Failed to change sensor parameter.", "#CWコマンドエラー：コンタミDA値の設定に失敗しました");
                                return;
                            }
                        }
                        else
                        {
                            // Only a condition met during small steps is accepted; the average
                            // measured there becomes the decision average in the result.
                            decisionValue = average.Average;
                            isFoundTargetDA = true;
                        }
                    }
                    else
                    {
                        beforeDaValue = daValue;
                        // Each miss first records the current value, then moves by the step size
                        // of the current mode.
                        daValue = this.currentStep == ContamiValueAdjustStep.LargeStep ? this.ModifyDAValueLarge(daValue) : this.ModifyDAValueSmall(daValue);

                        SharpCW cw = SharpCW.Send(SharpCWParams.DAValueSet, daValue);

                        if (cw == null || cw.CommunicationStatus != CommunicationStatus.OK)
                        {
                            this.IsErrorOccured = true;
                            this.ErrorDetailMessage = new ShowMessages("Failed to change sensor parameter.", "#CWコマンドエラー：コンタミDA値の設定に失敗しました");
                            return;
                        }
                    }
                }
            }
            while (daValue > Config.MinContamiDAValue && daValue < Config.MaxContamiDAValue && !isFoundTargetDA);

            if (isFoundTargetDA)
            {
                // The accepted DA value is measured again with ContamiCheckAverageCount samples;
                // its average, maximum and minimum go into CalcResult beside the decision average.
                var average = this.CalculateContamiAverage(daValue, Config.ContamiCheckAverageCount);

                if (IsTerminated)
                {
                    return;
                }

                if (average.Average == Config.IllegalValue)
                {
                    this.IsErrorOccured = true;
                    return;
                }
                else
                {
                        this.CalcResult = new ContamiCalculatedValue()
                        {
                            channel = this.MyChannel,
                            type = this.MyType,
                            daValue = daValue,
                            decisionAverage = decisionValue,
                            checkAverage = average.Average,
                            checkMax = average.Max,
                            checkMin = average.Min
                        };
                }
            }
            else
            {
                // Reached when the DA value left the allowed range; the message includes the last
                // value tried.
                this.IsErrorOccured = true;
                this.ErrorDetailMessage = new ShowMessages("Failed to calculate the value.", "規定の範囲内でのDA値決定に失敗しました（DA値=" + daValue + "）");
                return;
            }
        }
    }
}
