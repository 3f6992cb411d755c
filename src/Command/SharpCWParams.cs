/*
 * Parameter selectors for Sharp CW commands. Several of them, such as ContamiChannelSet and
 * DAValueSet, match entries in SharpCRParams.
 */
namespace BRIVETEC.Command
{
    /* ---------------------------------------------
     * SHARPプロトコルCWコマンドの編集について
       ・CWコマンド内で不使用の文字列は、Resrved Xを割り当てる
     */
    enum SharpCWParams
    {
        DiagnosticModeSet,
        DeveloperModeSet,
        ContamiChannelSet,
        DAValueSet,
        ContamiAdjustingFlagSet,
        ContamiThresholdLow,
        ContamiThresholdHigh,
        Reserved3, 
    }
}
