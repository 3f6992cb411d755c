namespace BRIVETEC
{
    /// <summary>
    /// Levels passed to AsyncShowLogs; InitializeState uses DialogNG for every notice it raises.
    /// </summary>
    enum NoticeLevel { CommandLog, Info, Error, DialogNG, DialogOK }
}
