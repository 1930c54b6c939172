// Stand-in for the Apache.NMS client, which NuGet does not serve: a small STOMP 1.2 client.

namespace Apache.NMS
{
    public delegate void MessageListener(IMessage message);

    public interface IMessageConsumer
    {
        /// <summary>
        /// Raised on the connection's one dispatch thread, one message at a time, while the
        /// connection is started.
        /// </summary>
        event MessageListener Listener;
    }
}
