// Stand-in for the Apache.NMS client, which NuGet does not serve: a small STOMP 1.2 client.

namespace Apache.NMS
{
    /// <summary>
    /// A queue or a topic, as handed out by ISession.GetQueue and ISession.GetTopic.
    /// </summary>
    public interface IDestination
    {
    }
}
