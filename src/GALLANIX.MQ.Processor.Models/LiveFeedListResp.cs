/*
 * Gives the live feed list notification a fixed root element,
 * Endeavour_Notification_LiveFeedsList, which XMLDecoder.getTagType maps to its TagTypes constant;
 * XMLEncoder writes each feed in feedsList as its own child element and the simple members as
 * attributes.
 */
using System.Collections.Generic;
using CvEntitiesMsg;
using XmlManagedMsg;

namespace GALLANIX.MQ.Processor.Models
{
    [XmlRootName("Endeavour_Notification_LiveFeedsList")]
    public class LiveFeedListResp
    {
        public List<AlertLiveFeed> feedsList { get; set; }
        public int totalNoOfAlerts { get; set; }
    }

    public class AlertLiveFeed
    {
        public int liveFeedId { get; set; }
        public string alertName { get; set; }
        public int severity { get; set; }
        public int messageFormatType { get; set; }
        public int alertType { get; set; }
        public string alertcriteria { get; set; }
        public string description { get; set; }
        public ClientEntity client { get; set; }
    }
}
