/*
 * Selectors for Safety FE commands: write complete, confirm, discard, and end without reboot.
 */
namespace BRIVETEC.Command
{
    enum SafetyFEParams
    {
        WriteComplete,
        WriteConfirm,
        WriteDiscard,
        WriteEndWithoutReboot,
    }
}
