// Stand-in for the Apache.NMS client, which NuGet does not serve: a small STOMP 1.2 client.

using System;

namespace Apache.NMS.ActiveMQ
{
    public class ConnectionFactory
    {
        private readonly Uri brokerUri;

        /// <param name="brokerUri">the broker's STOMP address, tcp://host:port</param>
        public ConnectionFactory(string brokerUri)
        {
            this.brokerUri = new Uri(brokerUri);
        }

        public IConnection CreateConnection()
        {
            return new Connection(brokerUri);
        }
    }
}
