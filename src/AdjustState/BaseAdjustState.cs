/*
 * Runs one step of the adjustment sequence. Each step runs Exec, then Transit picks the next step
 * object, and FinalizeExec reports the outcome of a step that ends the run. The static callbacks
 * are shared by every step, so the host must assign them before any step runs. Subclasses can read
 * them, but only outside code can set them. SetSystemStateByResult turns a finished step's
 * CalcResult into the application-wide state.
 */
using System;

namespace BRIVETEC.AdjustState
{
    internal abstract class BaseAdjustState : IAdjustState
    {
        public static Action<ApplicationState> SetSystemStateCallback { protected get; set; }
        public static bool IsFileOutputEnable { protected get; set; }
        public static Action<NoticeLevel, ShowMessages> AsyncShowLogsCallback { protected get; set; }
        public static Func<bool> OutputFileCallback { protected get; set; }

        public bool IsDetailLogFileOutputEnable { get; protected set; }
        public bool IsAdjustCompleted { get; protected set; }
        public StateResult CalcResult { get; protected set; }

        protected String CompletedText = "Adjustment completed.";
        protected static readonly String FailedText = "Adjustment failed. Please try again." + Environment.NewLine +
                                    "If it fails repeatedly, contact the help desk.";
        
        /// <summary>
        /// A new step starts NotStarted with completion and detail logging off; subclass
        /// constructors override these as needed.
        /// </summary>
        public BaseAdjustState()
        {
            CalcResult = StateResult.NotStarted;
            IsAdjustCompleted = false;
            IsDetailLogFileOutputEnable = false;
        }
        
        public abstract void Exec();

        public abstract IAdjustState Transit();

        public void SetSystemStateByResult()
        {
            // Only finished results are mapped: cancel or error leads to InternalError, while
            // completion and the three handled check failures return to Connected. NotStarted,
            // Calculating or any other value throws, so call this only after Exec has settled
            // CalcResult.
            switch (CalcResult)
            {
                case StateResult.Canceled:
                case StateResult.ErrorOccured:
                    SetSystemStateCallback(ApplicationState.InternalError);
                    break;

                case StateResult.Completed:
                case StateResult.FileCreateTestError:
                case StateResult.MasterSlaveSettingCheckError:
                case StateResult.PasswordAuthCanceled:
                    SetSystemStateCallback(ApplicationState.Connected);
                    break;

                default:
                    throw new InvalidOperationException();
            }
        }

        public abstract void FinalizeExec();
    }
}
