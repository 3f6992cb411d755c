/*
 * Parameter selectors for Sharp CR commands. The first eleven members, SerialNumber through
 * FPGACRC, form the region marked Read 0-10.
 */
namespace BRIVETEC.Command
{
    /* ---------------------------------------------
     * SHARPプロトコルCRコマンドの編集について
       ・CRコマンド内で不使用の文字列は、Resrved Xを割り当てる
     */
    enum SharpCRParams
    {
        #region Read 0-10
        SerialNumber,
        DiagnosticMode,
        MainProgramCRC,
        FixedSettingCRC,
        LevelCorrectionCRC,
        DistCorrectionCRC,
        APDCorrectionCRC,
        ContamiTableCRC,
        UserSettingCRC,
        AreaCRC,
        FPGACRC,
        #endregion
        /// <summary>
        /// The members from here on fall outside the Read 0-10 region.
        /// </summary>
        ContamiChannel,
        DAValue,
        DeveloperMode,
        UserPassword, 
        ContamiThresholdLow,
        ContamiThresholdHigh,
        Reserved3,
    }
}
