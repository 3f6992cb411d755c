/*
 * System state contract: Transit returns the state for a requested ApplicationState, and two flags
 * report whether execution or cancelling is allowed.
 */
namespace BRIVETEC.SystemState
{
    interface ISystemState
    {
        bool IsExecutable { get; }
        bool IsCancelable { get; }

        ISystemState Transit(ApplicationState nextState);
        void Change();
    }
}
