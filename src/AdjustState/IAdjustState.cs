/*
 * Defines the contract for one step of the adjustment sequence. Each step runs, reports a
 * StateResult, and names the next step through Transit.
 */
namespace BRIVETEC.AdjustState
{
    interface IAdjustState
    {
        bool IsAdjustCompleted { get; }
        StateResult CalcResult { get; }
        bool IsDetailLogFileOutputEnable { get; }
        void Exec();
        IAdjustState Transit();
        void FinalizeExec();
        void SetSystemStateByResult();
    }

    /// <summary>
    /// NotStarted and Calculating are in-progress values; InitializeState.Transit throws on both.
    /// </summary>
    enum StateResult
    {
        NotStarted,
        Calculating,
        Completed,
        Canceled,
        ErrorOccured,
        FileCreateTestError,
        MasterSlaveSettingCheckError,
        PasswordAuthCanceled,
    }
}
