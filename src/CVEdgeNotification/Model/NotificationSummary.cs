using System.Collections.Generic;
using ApiMsg;

namespace CVEdgeNotification.Model
{
    /// <summary>
    /// The detected notifications of one share and activity type, oldest first.
    /// </summary>
    public class NotificationSummary
    {
        public int shareId { get; set; }
        public EdgeActivityType edgeActivityType { get; set; }
        public int count { get; set; }
        public long minCreatedTime { get; set; }
        public List<DetectedNotificationsInfo> detectedNotificationList { get; set; }
    }
}
