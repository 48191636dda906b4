using System;

namespace TelbeTia
{
    /// <summary>
    /// One record written to the local database: AssetID is the service's ID, isNew tells an
    /// insert (reported with InsertExportLog) from an update or delete (UpdateExportLog).
    /// </summary>
    public class ExportLog
    {
        public Guid AssetID { get; set; }
        public bool isNew { get; set; }
    }
}
