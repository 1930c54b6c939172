using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// A web console subscription; Type is a SubscriptionType and Filter an encoded NotificationFilter.
    /// </summary>
    public class AppNotificationSubscription
    {
        public int Id { get; set; }
        public int SubscriptionId { get; set; }
        public int SessionId { get; set; }
        public int Type { get; set; }
        public string Filter { get; set; }
        public int QclientId { get; set; }
        public string SubscriberId { get; set; }
        public int LocaleId { get; set; }
    }

    /// <summary>
    /// A console session; ConsoleType is a DM2ClientType.
    /// </summary>
    public class Umqsdksessions
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        public int ConsoleType { get; set; }
    }

    /// <summary>
    /// A mobile app installed by a user; AppType is a DM2ClientType.
    /// </summary>
    public class MdmInstalledApp
    {
        public int Id { get; set; }
        public int ActiveUserId { get; set; }
        public int AppType { get; set; }
    }

    /// <summary>
    /// A global parameter.
    /// </summary>
    public class MM_CONFIG
    {
        [Key]
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// An Edge Drive share of a client.
    /// </summary>
    public class EdgeShare
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int ShareId { get; set; }
        public int ClientId { get; set; }
        public string ShareName { get; set; }
        public string ItemGuid { get; set; }
        public string BrowseUrl { get; set; }
    }

    /// <summary>
    /// A share activity waiting for the next summary; EdgeActivityType is an EdgeActivityType and
    /// Subscriptions the JSON list of its subscribers.
    /// </summary>
    public class EdgeDetectedNotification
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public int ShareId { get; set; }
        public int EdgeActivityType { get; set; }
        public string EdgeActivityXml { get; set; }
        public string Subscriptions { get; set; }
        public long CreatedTime { get; set; }
    }
}
