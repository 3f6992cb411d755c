/*
 * Represents the UI state while an adjustment runs: normal actions are off but cancellation is
 * allowed. GetState lazily creates one shared instance, and Transit accepts any target state
 * through TransitState.
 */
namespace BRIVETEC.SystemState
{
    internal class CalculatingState : BaseSystemState
    {
        private static CalculatingState Entity { get; set; }

        public override bool IsExecutable { get; protected set; }

        public override bool IsCancelable { get; protected set; }

        public static ISystemState GetState()
        {
            // The first call creates the instance; later calls return the same one.
            if (Entity == null)
            {
                Entity = new CalculatingState();
            }
            return Entity;
        }

        private CalculatingState()
        {
            // 通常アクションは実行できないようにしておく
            IsExecutable = false;
            IsCancelable = true;
        }
        public override ISystemState Transit(ApplicationState nextState)
        {
            return TransitState(nextState);
        }

        /// <summary>
        /// コンポネントの状態を、連続動作中の場合の状態に変更する
        /// </summary>
        public override void Change()
        {
            UI.AsyncSwitchSearchEnable(false);
            UI.AsyncSwitchConnectionEnable(false);
            UI.AsyncSwitchDisconnectionEnable(false);
            UI.AsyncSwitchCOMListEnable(false);

            // The adjust button stays usable only when Config.ExecCancelEnable is on, and its
            // label then reads as a stop action. Otherwise it is disabled and only shows that
            // adjustment is running.
            UI.AsyncSwitchAdjustEnable(Config.ExecCancelEnable);
            UI.AsyncChangeAdjustText(
                                Config.ExecCancelEnable ? "Stop" + System.Environment.NewLine + "Adjusting" : "Adjusting",
                                Config.ExecCancelEnable ? "取得中止" : "調整中"
                                );

            UI.AsyncSwitchFolderSelectEnable(false);
            UI.AsyncSwitchInputEnable(false);
            // Marks the form as busy with an adjustment.
            UI.IsAdjusting = true;
        }
    }
}
