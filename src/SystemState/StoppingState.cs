/*
 * Represents the UI state while a cancelled adjustment winds down: neither normal actions nor
 * another cancel are allowed. Like the other states, it is a lazily created shared instance, and
 * Transit accepts any target.
 */
namespace BRIVETEC.SystemState
{
    internal class StoppingState : BaseSystemState
    {
        private static StoppingState Entity { get; set; }

        public override bool IsExecutable { get; protected set; }

        public override bool IsCancelable { get; protected set; }

        public static ISystemState GetState()
        {
            if (Entity == null)
            {
                Entity = new StoppingState();
            }
            return Entity;
        }

        private StoppingState()
        {
            // 通常アクションは実行できないようにしておく
            IsExecutable = false;
            // Cancel is off because a stop is already in progress.
            IsCancelable = false;
        }
        public override ISystemState Transit(ApplicationState nextState)
        {
            return TransitState(nextState);
        }

        public override void Change()
        {
            UI.AsyncSwitchSearchEnable(false);
            UI.AsyncSwitchConnectionEnable(false);
            UI.AsyncSwitchDisconnectionEnable(false);
            UI.AsyncSwitchCOMListEnable(false);

            // Unlike in CalculatingState, the adjust button is disabled regardless of
            // Config.ExecCancelEnable.
            UI.AsyncSwitchAdjustEnable(false);
            UI.AsyncChangeAdjustText(
                                "Suspending" + System.Environment.NewLine + "Adjustment",
                                "中止処理中"
                                );

            UI.AsyncSwitchFolderSelectEnable(false);
            UI.AsyncSwitchInputEnable(false);
            // IsAdjusting stays true while stopping, since the adjustment has not finished yet.
            UI.IsAdjusting = true;
        }
    }
}
