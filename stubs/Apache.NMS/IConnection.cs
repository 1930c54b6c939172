// Stand-in for the Apache.NMS client, which NuGet does not serve: a small STOMP 1.2 client.

namespace Apache.NMS
{
    /// <summary>
    /// A connection to the broker. Messages reach consumers only while it is started; a stopped
    /// connection holds them until Start is called again.
    /// </summary>
    public interface IConnection
    {
        string ClientId { get; set; }

        bool IsStarted { get; }

        void Start();

        void Stop();

        void Close();

        ISession CreateSession();
    }
}
