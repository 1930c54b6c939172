// Stand-in for the Apache.NMS client, which NuGet does not serve: a small STOMP 1.2 client.

using System;

namespace Apache.NMS.ActiveMQ
{
    public class MessageConsumer : IMessageConsumer
    {
        internal MessageConsumer()
        {
        }

        public event MessageListener Listener;

        internal void Deliver(IMessage message)
        {
            try
            {
                Listener?.Invoke(message);
            }
            catch (Exception e)
            {
                // A failing listener must not stop delivery of the messages after it.
                Console.Error.WriteLine("Message listener failed: {0}", e);
            }
        }
    }
}
