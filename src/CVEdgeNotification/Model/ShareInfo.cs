namespace CVEdgeNotification.Model
{
    /// <summary>
    /// An Edge Drive share.
    /// </summary>
    public class ShareInfo
    {
        public int shareId { get; set; }
        public string shareName { get; set; }
        public string itemGuid { get; set; }
        public string browseUrl { get; set; }
    }
}
