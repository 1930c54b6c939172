// Stand-in for the Apache.NMS client, which NuGet does not serve: a small STOMP 1.2 client.

using System;

namespace Apache.NMS
{
    public enum MsgDeliveryMode
    {
        Persistent,
        NonPersistent
    }

    public interface IMessageProducer
    {
        /// <summary>
        /// How long a sent message lives; zero means it never expires.
        /// </summary>
        TimeSpan TimeToLive { get; set; }

        MsgDeliveryMode DeliveryMode { get; set; }

        void Send(IMessage message);
    }
}
