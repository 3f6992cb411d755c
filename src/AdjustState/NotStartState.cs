/*
 * Idle state before adjustment starts: Exec and FinalizeExec do nothing, Transit keeps this same
 * instance, and detailed log file output stays off.
 */
namespace BRIVETEC.AdjustState
{
    /// <summary>
    /// 調整前状態
    /// </summary>
    internal class NotStartState : BaseAdjustState
    {
        public NotStartState()
            : base()
        {
            // 詳細ログのファイル出力可否
            this.IsDetailLogFileOutputEnable = false;
        }

        public override void Exec() { }

        public override IAdjustState Transit()
        {
            return this;
        }

        public override void FinalizeExec() { }
    }
}
