using CoreLibrary.Log;

namespace CoreLibrary.ShiftOrm
{
    /// <summary>
    /// The caller's view of an ORM job: its log, remote log and progress.
    /// </summary>
    public interface IReverseUi
    {
        void LogMsg(string msg, LogLevel level);

        void RemoteLogMsg(string msg, LogLevel level);

        /// <summary>
        /// GenOrmImport passes either a page's HTML or the item's text as page.
        /// </summary>
        void RemoteLogMsg(string msg, string page, LogLevel level);

        /// <summary>
        /// GenOrmImport sends percent values from 0 up to, but not including, 100.
        /// </summary>
        void UpdateProgress(int percent);

        void FlushLogs();
    }

    public enum ItemDataType
    {
        None,
        RequestRepair,
        Repair,
        Mechanical,
        Paint,
        PaintBlend,
        PaintPearl,
        PaintOther,
        Parts,
        Misc,
        Towing
    }

    public enum RowType
    {
        Type,
        Data,
        Junk
    }
}
