/*
 * Defines the base for the application-wide UI states. Each state exposes whether normal actions
 * and cancellation are allowed. Change applies that state to the form held in the static UI
 * property, which must be set before any Change call. TransitState maps an ApplicationState value
 * to the shared instance of the matching state class.
 */
namespace BRIVETEC.SystemState
{
    internal abstract class BaseSystemState : ISystemState
    {
        public abstract bool IsExecutable { get; protected set; }

        public abstract bool IsCancelable { get; protected set; }

        public abstract ISystemState Transit(ApplicationState nextState);

        /// <summary>
        /// コンポネントの状態を、各状態に応じたものに変更する
        /// </summary>
        public abstract void Change();

        /// <summary>
        /// 状態に応じて操作する画面
        /// </summary>
        public static IOpticalWindowAdjusterForm UI { protected get; set; }

        /// <summary>
        /// 指定された状態に対応する状態オブジェクトを返す
        /// </summary>
        protected ISystemState TransitState(ApplicationState nextState)
        {
            ISystemState state;
            // Each case returns the shared instance from GetState, not a new object; an unmapped
            // value throws InvalidOperationException.
            switch (nextState)
            {
                case ApplicationState.Connected:
                    state = ConnectedState.GetState();
                    break;

                case ApplicationState.Disconnected:
                    state = DisconnectedState.GetState();
                    break;

                case ApplicationState.Calculating:
                    state = CalculatingState.GetState();
                    break;

                case ApplicationState.Stopping:
                    state = StoppingState.GetState();
                    break;

                case ApplicationState.InternalError:
                    state = InternalErrorState.GetState();
                    break;

                default:
                    throw new System.InvalidOperationException();
            }
            return state;
        }

        protected BaseSystemState()
        {
        }
    }
}
