// Stand-in for the Apache.NMS client, which NuGet does not serve: a small STOMP 1.2 client.

namespace Apache.NMS.ActiveMQ
{
    public interface ITransport
    {
        /// <summary>
        /// True while the socket to the broker is open; false once the broker drops it or the
        /// connection is closed.
        /// </summary>
        bool IsConnected { get; }
    }
}
