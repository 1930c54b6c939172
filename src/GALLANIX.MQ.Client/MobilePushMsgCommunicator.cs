namespace GALLANIX.MQ.Client
{
    /// <summary>
    /// Hands mobile push requests to the mobile push service through its queue on the local broker.
    /// </summary>
    public static class MobilePushMsgCommunicator
    {
        public const string MOBILE_PUSH_QUEUE = "MobilePushNotification";

        /// <param name="xml">an encoded SendMessageToMobileAppReq</param>
        public static void SendMobilePushMsgToSubscribers(string xml)
        {
            PushMessageCommunicator.SendPushMessage(PushMessageCommunicator.GetActiveMQAddress(), MOBILE_PUSH_QUEUE, xml, true, 0, true);
        }
    }
}
