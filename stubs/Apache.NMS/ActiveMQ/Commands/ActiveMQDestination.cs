// Stand-in for the Apache.NMS client, which NuGet does not serve: a small STOMP 1.2 client.

namespace Apache.NMS.ActiveMQ.Commands
{
    public abstract class ActiveMQDestination : IDestination
    {
        protected ActiveMQDestination(string physicalName)
        {
            PhysicalName = physicalName;
        }

        public string PhysicalName { get; private set; }

        /// <summary>
        /// The STOMP name of the destination, e.g. /queue/NAME.
        /// </summary>
        internal abstract string StompName { get; }

        public override string ToString()
        {
            return StompName;
        }
    }

    public class ActiveMQQueue : ActiveMQDestination
    {
        public ActiveMQQueue(string name) : base(name)
        {
        }

        internal override string StompName => "/queue/" + PhysicalName;
    }

    public class ActiveMQTopic : ActiveMQDestination
    {
        public ActiveMQTopic(string name) : base(name)
        {
        }

        internal override string StompName => "/topic/" + PhysicalName;
    }
}
