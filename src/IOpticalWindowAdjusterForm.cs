/*
 * Separates the adjustment logic from the window. Methods prefixed Async update controls, logs,
 * the serial number and parameter values. Setter-only delegates let the window pass user actions
 * back: port search, connect, disconnect, start, cancel and exit.
 */
using System;

namespace BRIVETEC
{
    interface IOpticalWindowAdjusterForm
    {
        string FileOutputFolder { get; }
        int AdjustTargetValue { get; }

        void AsyncSwitchInputEnable(bool isEnable);

        void AsyncSwitchSearchEnable(bool isEnable);
        /// <summary>
        /// Callbacks in this interface have no getter, so callers can only assign them.
        /// </summary>
        Func<string[]> SearchSerialPortsCallback { set; }

        void AsyncSwitchCOMListEnable(bool isEnable);

        void AsyncSwitchConnectionEnable(bool isEnable);
        Func<string, bool> ConnectCallback { set; }

        void AsyncSwitchDisconnectionEnable(bool isEnable);
        Action DisconnectCallback { set; }

        void AsyncSwitchFolderSelectEnable(bool isEnable);

        void AsyncSwitchAdjustEnable(bool isEnable);
        void AsyncChangeAdjustText(String simple, String detail);
        Action AsyncStartAdjustCallback { set; }

        void AsyncShowLogs(NoticeLevel level, ShowMessages messages);
        void AsyncShowSerialNumber(string serialNumber);
        /// <summary>
        /// Shows one value, identified by category, Low/High selector and channel, together with
        /// its validity flag.
        /// </summary>
        void AsyncShowParameters(ParameterType type, DASelectType DAType, int innerChannel, int value, bool isValidValue);
        void AsyncResetParameters();
        PasswordInput ShowPasswordInputDialog();
        /// <summary>
        /// This overload also takes the previous authentication result, so the dialog can reflect
        /// it.
        /// </summary>
        PasswordInput ShowPasswordInputDialog(PasswordAuthResult preAuthResult);


        bool IsAdjusting { set; }
        bool IsRebooting { set; }
        Action ExecutionCancelCallback { set; }
        Action ExitApplicationCallback { set; }
    }
}
