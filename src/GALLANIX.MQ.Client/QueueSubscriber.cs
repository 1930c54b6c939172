using System;
using Apache.NMS;
using Apache.NMS.ActiveMQ;

namespace GALLANIX.MQ.Client
{
    public delegate void QMessageReceivedDelegate(string message);

    /// <summary>
    /// Consumes one queue and raises OnMessageReceived with the text of each message, on the
    /// connection's dispatch thread, one message at a time. Delivery starts when the first handler
    /// is attached, so no message arrives before anyone listens.
    /// </summary>
    public class QueueSubscriber
    {
        private readonly object lockObj = new object();
        private QMessageReceivedDelegate messageReceived;

        public QueueSubscriber(string destination, string connectionString, string clientId)
        {
            Connection = new ConnectionFactory(connectionString).CreateConnection();
            try
            {
                Connection.ClientId = clientId;
                ISession session = Connection.CreateSession();
                IMessageConsumer consumer = session.CreateConsumer(session.GetQueue(destination));
                consumer.Listener += Consumer_Listener;
            }
            catch (Exception)
            {
                Connection.Close();
                throw;
            }
        }

        public event QMessageReceivedDelegate OnMessageReceived
        {
            add
            {
                lock (lockObj)
                {
                    messageReceived += value;
                    if (!IsConnectionPaused && !Connection.IsStarted)
                    {
                        Connection.Start();
                    }
                }
            }
            remove
            {
                lock (lockObj)
                {
                    messageReceived -= value;
                }
            }
        }

        public IConnection Connection { get; private set; }

        public bool IsConnectionPaused { get; private set; }

        /// <summary>
        /// Stops the connection: messages wait at the subscriber until ResumeConnection.
        /// </summary>
        public void PauseConnection()
        {
            lock (lockObj)
            {
                IsConnectionPaused = true;
                Connection.Stop();
            }
        }

        public void ResumeConnection()
        {
            lock (lockObj)
            {
                IsConnectionPaused = false;
                Connection.Start();
            }
        }

        public void CloseConnection()
        {
            Connection.Close();
        }

        private void Consumer_Listener(IMessage message)
        {
            ITextMessage textMessage = message as ITextMessage;
            if (textMessage != null)
            {
                messageReceived?.Invoke(textMessage.Text);
            }
        }
    }
}
