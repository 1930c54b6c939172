// Stand-in for the Apache.NMS client, which NuGet does not serve: a small STOMP 1.2 client.

using System;
using Apache.NMS.ActiveMQ.Commands;

namespace Apache.NMS.ActiveMQ
{
    public class MessageProducer : IMessageProducer
    {
        private readonly Connection connection;
        private readonly ActiveMQDestination destination;

        internal MessageProducer(Connection connection, ActiveMQDestination destination)
        {
            this.connection = connection;
            this.destination = destination;
        }

        public TimeSpan TimeToLive { get; set; }

        public MsgDeliveryMode DeliveryMode { get; set; } = MsgDeliveryMode.Persistent;

        public void Send(IMessage message)
        {
            // Only text messages can be sent here, through the cast; Apache.NMS sends any message
            // type.
            connection.Send(destination, (ITextMessage)message, TimeToLive, DeliveryMode);
        }
    }
}
