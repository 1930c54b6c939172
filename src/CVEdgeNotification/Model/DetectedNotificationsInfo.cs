using System.Collections.Generic;
using ApiMsg;

namespace CVEdgeNotification.Model
{
    /// <summary>
    /// One detected share activity with its share details and subscribers.
    /// </summary>
    public class DetectedNotificationsInfo
    {
        public int _id { get; set; }
        public int shareId { get; set; }
        public string shareName { get; set; }
        public string browseUrl { get; set; }
        public EdgeActivityType edgeActivityType { get; set; }
        public string edgeActivityXml { get; set; }
        public List<NotificationSubscription> subscriptions { get; set; }
    }
}
