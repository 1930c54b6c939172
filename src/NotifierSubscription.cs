
/*
 * Subscription record extended with console type, operation details, target console type and
 * mobile app type.
 */
namespace GALLANIX.MQ.Processor
{
    public class NotifierSubscription: ApiMsg.Subscription
    {
        public ApiMsg.DM2ClientType ConsoleType { get; set; }
        public string operationDetails { get; set; }
        /// <summary>
        /// Matchers read this field to choose NEW_COMET subscriptions.
        /// </summary>
        public  ApiMsg.NotificationTargetConsoleType targetConsoleType;
        public AppMsg.MobileApplicationType mobileAppType { get; set;}

    }
}
