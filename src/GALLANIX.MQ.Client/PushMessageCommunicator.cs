using System;
using Apache.NMS;
using Apache.NMS.ActiveMQ;
using ApiMsg;
using GALLANIX.MQ.Base;

namespace GALLANIX.MQ.Client
{
    /// <summary>
    /// Sends messages to the broker. Each send opens its own connection and closes it once the
    /// broker has taken the message.
    /// </summary>
    public static class PushMessageCommunicator
    {
        /// <summary>
        /// The broker address from the settings, read again on each call.
        /// </summary>
        public static string GetActiveMQAddress()
        {
            return ProcessorSettings.Get("ActiveMQAddress");
        }

        /// <summary>
        /// Publishes a push notification to the topic "consoleType.type" of the local broker, with
        /// the property qClientId telling which client it is for.
        /// </summary>
        public static void SendPushMessage(int qClientId, SubscriptionType type, DM2ClientType consoleType, string message, double timeToLiveSeconds)
        {
            string destination = String.Format("{0}.{1}", consoleType.ToString(), QEnumCache.Instance.GetStringForType(type));
            Send(GetActiveMQAddress(), destination, false, message, TimeSpan.FromSeconds(timeToLiveSeconds), false, qClientId);
        }

        /// <summary>
        /// Sends a message to a queue or a topic of the broker at connectionString.
        /// </summary>
        /// <param name="timeToLive">seconds the message lives; 0 for ever</param>
        public static void SendPushMessage(string connectionString, string destination, string message, bool isQueue, int timeToLive, bool isPersistent)
        {
            Send(connectionString, destination, isQueue, message, TimeSpan.FromSeconds(timeToLive), isPersistent, null);
        }

        private static void Send(string connectionString, string destination, bool isQueue, string message, TimeSpan timeToLive, bool isPersistent, int? qClientId)
        {
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                throw new InvalidOperationException("Connection string to activeMQ is empty string");
            }
            IConnection connection = new ConnectionFactory(connectionString).CreateConnection();
            try
            {
                ISession session = connection.CreateSession();
                IMessageProducer producer = session.CreateProducer(isQueue ? session.GetQueue(destination) : session.GetTopic(destination));
                producer.TimeToLive = timeToLive;
                producer.DeliveryMode = isPersistent ? MsgDeliveryMode.Persistent : MsgDeliveryMode.NonPersistent;
                ITextMessage textMessage = session.CreateTextMessage(message);
                if (qClientId.HasValue)
                {
                    textMessage.Properties["qClientId"] = qClientId.Value;
                }
                producer.Send(textMessage);
            }
            finally
            {
                connection.Close();
            }
        }
    }
}
