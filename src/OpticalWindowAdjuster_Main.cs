/*
 * Holds the adjuster's shared state and wires its parts together. The constructor connects UI
 * callbacks to the Connection and to the execution methods. It also registers the adjustment steps
 * as static callbacks on the adjust-state classes, which is how the state machine calls back into
 * this instance. SetSystemState is the single path for system-state changes. OutputLogs and
 * OutputParameters send each message or value both to the UI and to the output file manager.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BRIVETEC.AdjustState;
using BRIVETEC.Command;
using BRIVETEC.SystemState;

namespace BRIVETEC
{
    internal partial class OpticalWindowAdjuster
    {
        public IOpticalWindowAdjusterForm UI { get; private set; }
        private IAdjustState currentAdjustState;
        private Connection currentConnection;
        private ISystemState currentSystemState;
        private CancellationTokenSource mainTaskCancelToken;

        private string currentSerialNumber;
        private ContamiValues resultValue;
        /// <summary>
        /// The arrays are allocated up front so CancelMainExec can index them before any run.
        /// PrepareAdjust replaces lowAdjust, and CheckContamiValue fills the check entries.
        /// </summary>
        private ContamiAdjust[] lowAdjust = new ContamiAdjust[Config.MaxContamiChannel];
        private ContamiCheck[] lowCheck = new ContamiCheck[Config.MaxContamiChannel];
        private ContamiCheck[] highCheck = new ContamiCheck[Config.MaxContamiChannel];
        private OutputFile outputManager;
        private Task adjustTask;
        private DateTime adjustStartTime;


        /// <summary>
        /// メイン画面を受け取り、UXMとしての処理を開始します。
        /// </summary>
        /// <param name="systemUI"></param>
        public OpticalWindowAdjuster(IOpticalWindowAdjusterForm systemUI)
        {
            UI = systemUI;
            BaseSystemState.UI = systemUI;

            outputManager = new OutputFile(Config.MaxContamiChannel);

            InitializeAdjustState();
            // This replaces the NotStartState that InitializeAdjustState has just set.
            currentAdjustState = new InitializeState();

            currentConnection = new Connection();
            UI.SearchSerialPortsCallback = currentConnection.SearchSerialPorts;
            UI.ConnectCallback = currentConnection.Connect;
            UI.DisconnectCallback = currentConnection.Disconnect;
            UI.AsyncStartAdjustCallback = AsyncStartAdjust;
            UI.ExecutionCancelCallback = CancelMainExec;
            UI.ExitApplicationCallback = ExitApplication;

            currentConnection.SetSystemStateCallback = SetSystemState;
            currentConnection.AsyncShowLogsCallback = OutputLogs;

            // The state is seeded before SetSystemState, because SetSystemState calls Transit on
            // the current state.
            currentSystemState = DisconnectedState.GetState();
            SetSystemState(ApplicationState.Disconnected);
            BaseContamiData.OutputLogCallback = OutputLogs;

            currentSerialNumber = string.Empty;
            mainTaskCancelToken = null;
        }

        private void InitializeAdjustState()
        {
            currentAdjustState = new NotStartState();
            // These callbacks are assigned through type names, so every instance of those state
            // classes shares them.
            BaseAdjustState.SetSystemStateCallback = SetSystemState;
            BaseAdjustState.AsyncShowLogsCallback = OutputLogs;
            BaseAdjustState.OutputFileCallback = outputManager.OutputAllFiles;

            InitializeState.PrePrepareCallback = PrePrepareExecution;
            PasswordAuthState.PasswordAuthCallback = AuthenticatePassword;
            PrepareState.PrepareCallback = PrepareAdjust;
            AdjustingState.AdjustCallback = AdjustMain;
            WriteState.WriteCallback = WriteContamiTable;
            CheckState.CheckCallback = CheckContamiValue;
            CheckState.CheckAllChannelResultCallback = IsCheckCompleted;
            ClearState.ClearCallback = ClearParameters;
        }

        /// <summary>
        /// システムのステートを指定ステートに遷移します。
        /// </summary>
        /// <param name="nextState"></param>
        private void SetSystemState(ApplicationState nextState)
        {
            // Transit returns the next state object, and Change applies it.
            currentSystemState = currentSystemState.Transit(nextState);
            currentSystemState.Change();
        }

        /// <summary>
        /// UI上へのパラメータ出力、及びファイル出力への反映を同時に行います。
        /// </summary>
        /// <param name="type"></param>
        /// <param name="innerChannel"></param>
        /// <param name="value"></param>
        private void OutputParameters(ParameterType type, DASelectType DAType, int innerChannel, int value, bool isValidValue = true)
        {
            UI.AsyncShowParameters(type, DAType, innerChannel, value, isValidValue);
            // innerChannel is 0-based, matching the arrays the values came from.
            outputManager.AddCSVData(type, DAType, innerChannel, value);
        }

        /// <summary>
        /// UI上へのログ出力、及びファイル出力への反映を同時に行います。
        /// </summary>
        private void OutputLogs(NoticeLevel level, ShowMessages messages)
        {
            UI.AsyncShowLogs(level, messages);
            outputManager.AddDetailLog(level, messages);
        }

        private void WaitDualScanMode()
        {
            // Counts down DualScanWaitTime seconds, showing one dot per remaining second. The
            // messages go only to the UI, not to the detail log. A value of zero or less skips the
            // wait.
            for (int count = Config.DualScanWaitTime; count > 0; count--)
            {
                ThrowExceptionIfMainTaskCanceled();
                UI.AsyncShowLogs(NoticeLevel.Info, new ShowMessages("Preparing sensor to start adjustment" + new string('.', count), "DualScanモード待ち：残り" + count + "秒"));
                Thread.Sleep(1000);
            }
        }
    }
}
