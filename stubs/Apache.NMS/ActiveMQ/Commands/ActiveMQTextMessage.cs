// Stand-in for the Apache.NMS client, which NuGet does not serve: a small STOMP 1.2 client.

using Apache.NMS.Util;

namespace Apache.NMS.ActiveMQ.Commands
{
    public class ActiveMQTextMessage : ITextMessage
    {
        private readonly PrimitiveMap properties = new PrimitiveMap();

        public ActiveMQTextMessage(string text)
        {
            Text = text;
        }

        public string Text { get; set; }

        public IPrimitiveMap Properties => properties;
    }
}
