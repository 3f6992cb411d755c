namespace BRIVETEC
{
    /// <summary>
    /// Outcomes of pre-preparation; InitializeState maps OK and two errors to specific results and
    /// the rest to ErrorOccured.
    /// </summary>
    enum PrePrepareResult { OK, SerialGetError, MSGetError, MSSettingCheckError, SettingModeError, FileCreationError }
}
