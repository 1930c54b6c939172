// Stand-in for the Apache.NMS client, which NuGet does not serve: a small STOMP 1.2 client.

namespace Apache.NMS
{
    public interface ISession
    {
        IDestination GetQueue(string name);

        IDestination GetTopic(string name);

        IMessageConsumer CreateConsumer(IDestination destination);

        IMessageProducer CreateProducer(IDestination destination);

        ITextMessage CreateTextMessage(string text);
    }
}
