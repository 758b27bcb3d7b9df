using System;

namespace Custom.Utils.Sqlite.Models
{
    public interface ISqliteModel
    {
        int Id { get; set; }
    }
    /// <summary>
    /// Addresses (separated by ';') waiting to be black- or whitelisted.
    /// </summary>
    public class ListItem : ISqliteModel
    {
        public int Id { get; set; }
        public string Addresses { get; set; }
        public int ListItemType { get; set; }
    }
    /// <summary>
    /// A saved report mail waiting to be sent.
    /// </summary>
    public class ReportItem : ISqliteModel
    {
        public int Id { get; set; }
        public byte[] Data { get; set; }
    }
    /// <summary>
    /// A spam report request waiting to be sent.
    /// </summary>
    public class RequestReportItem : ISqliteModel
    {
        public int Id { get; set; }
        public DateTime Date { get; set; }
    }
}
