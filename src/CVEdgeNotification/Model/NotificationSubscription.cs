using ApiMsg;

namespace CVEdgeNotification.Model
{
    /// <summary>
    /// A subscriber recorded with a detected notification.
    /// </summary>
    public class NotificationSubscription
    {
        public int qClientId { get; set; }
        public string subscriberId { get; set; }
        public int subscriptionId { get; set; }
        public int userId { get; set; }
        public DM2ClientType consoleType { get; set; }
    }
}
