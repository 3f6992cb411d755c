enum SafetyFEParams
{
    WriteComplete,
    WriteConfirm,
    WriteDiscard,
    WriteEndWithoutReboot,
}
