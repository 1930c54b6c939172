// Stand-in for the Apache.NMS client, which NuGet does not serve: a small STOMP 1.2 client.

using Apache.NMS.ActiveMQ.Commands;

namespace Apache.NMS.ActiveMQ
{
    /// <summary>
    /// STOMP has no sessions: this only hands out destinations, consumers and producers of its
    /// connection.
    /// </summary>
    public class Session : ISession
    {
        private readonly Connection connection;

        internal Session(Connection connection)
        {
            this.connection = connection;
        }

        public IDestination GetQueue(string name)
        {
            return new ActiveMQQueue(name);
        }

        public IDestination GetTopic(string name)
        {
            return new ActiveMQTopic(name);
        }

        public IMessageConsumer CreateConsumer(IDestination destination)
        {
            return connection.Subscribe((ActiveMQDestination)destination);
        }

        public IMessageProducer CreateProducer(IDestination destination)
        {
            return new MessageProducer(connection, (ActiveMQDestination)destination);
        }

        public ITextMessage CreateTextMessage(string text)
        {
            return new ActiveMQTextMessage(text);
        }
    }
}
