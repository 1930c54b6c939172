// Stand-in for the Apache.NMS client, which NuGet does not serve: a small STOMP 1.2 client.

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Apache.NMS.ActiveMQ.Commands;

namespace Apache.NMS.ActiveMQ
{
    /// <summary>
    /// A STOMP 1.2 connection to an ActiveMQ broker. It connects on the first CreateSession or
    /// Start. One reader thread takes frames off the socket; one dispatch thread hands messages to
    /// the consumers' listeners, only while the connection is started.
    /// </summary>
    public class Connection : IConnection
    {
        /// <summary>
        /// Bounds how long Close waits for the broker's receipt of DISCONNECT before it closes the
        /// socket anyway.
        /// </summary>
        private const int DISCONNECT_WAIT_MS = 5000;

        private readonly Uri brokerUri;
        private readonly object connectLock = new object();
        private readonly object deliveryLock = new object();
        private readonly Queue<KeyValuePair<MessageConsumer, IMessage>> pending = new Queue<KeyValuePair<MessageConsumer, IMessage>>();
        private readonly ConcurrentDictionary<string, MessageConsumer> consumers = new ConcurrentDictionary<string, MessageConsumer>();
        private readonly ManualResetEventSlim disconnected = new ManualResetEventSlim(false);
        private StompTransport transport;
        private volatile bool started;
        private volatile bool closed;
        private int lastSubscriptionId;

        internal Connection(Uri brokerUri)
        {
            this.brokerUri = brokerUri;
        }

        /// <summary>
        /// Names this connection's threads. It is not sent to the broker: only durable
        /// subscriptions need it there, and the broker would refuse a reconnect under the same id
        /// until it has noticed that the old socket dropped.
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// The socket to the broker; null until the connection has connected.
        /// </summary>
        public ITransport ITransport => transport;

        /// <summary>
        /// Only a broker ERROR frame is written to standard error here, and a socket that breaks
        /// ends the reader silently, leaving IsStarted true; Apache.NMS reports a connection
        /// failure to the connection's ExceptionListener instead.
        /// </summary>
        public bool IsStarted => started && !closed;

        public ISession CreateSession()
        {
            EnsureConnected();
            return new Session(this);
        }

        public void Start()
        {
            EnsureConnected();
            lock (deliveryLock)
            {
                started = true;
                Monitor.PulseAll(deliveryLock);
            }
        }

        /// <summary>
        /// Stops delivery. Returns once a listener that is running has finished; later messages
        /// wait until Start.
        /// </summary>
        public void Stop()
        {
            lock (deliveryLock)
            {
                started = false;
            }
        }

        public void Close()
        {
            lock (connectLock)
            {
                if (closed)
                {
                    return;
                }
                closed = true;
                started = false;
            }
            if (transport != null)
            {
                if (transport.IsConnected)
                {
                    try
                    {
                        // The receipt tells that the broker has handled every frame sent before.
                        StompFrame disconnect = new StompFrame("DISCONNECT");
                        disconnect.Headers["receipt"] = "disconnect";
                        transport.Write(disconnect);
                        disconnected.Wait(DISCONNECT_WAIT_MS);
                    }
                    catch (Exception)
                    {
                        // The socket is already gone.
                    }
                }
                transport.Close();
            }
            lock (pending)
            {
                Monitor.PulseAll(pending);
            }
            lock (deliveryLock)
            {
                Monitor.PulseAll(deliveryLock);
            }
        }

        internal IMessageConsumer Subscribe(ActiveMQDestination destination)
        {
            string id = Interlocked.Increment(ref lastSubscriptionId).ToString();
            MessageConsumer consumer = new MessageConsumer();
            consumers[id] = consumer;
            StompFrame subscribe = new StompFrame("SUBSCRIBE");
            subscribe.Headers["id"] = id;
            subscribe.Headers["destination"] = destination.StompName;
            subscribe.Headers["ack"] = "auto";
            transport.Write(subscribe);
            return consumer;
        }

        internal void Send(ActiveMQDestination destination, ITextMessage message, TimeSpan timeToLive, MsgDeliveryMode deliveryMode)
        {
            byte[] body = Encoding.UTF8.GetBytes(message.Text ?? string.Empty);
            StompFrame send = new StompFrame("SEND");
            send.Headers["destination"] = destination.StompName;
            send.Headers["content-type"] = "text/plain";
            send.Headers["content-length"] = body.Length.ToString();
            // With a content-length the broker would make a bytes message; this keeps it text.
            send.Headers["amq-msg-type"] = "text";
            send.Headers["persistent"] = deliveryMode == MsgDeliveryMode.Persistent ? "true" : "false";
            if (timeToLive > TimeSpan.Zero)
            {
                send.Headers["expires"] = (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + (long)timeToLive.TotalMilliseconds).ToString();
            }
            // Each property is sent as a STOMP header in invariant text, so its type is lost: the
            // int qClientId 42 arrives as the string "42".
            foreach (string name in message.Properties.Keys)
            {
                send.Headers[name] = Convert.ToString(message.Properties[name], System.Globalization.CultureInfo.InvariantCulture);
            }
            send.Body = body;
            transport.Write(send);
        }

        private void EnsureConnected()
        {
            lock (connectLock)
            {
                if (closed)
                {
                    throw new InvalidOperationException("The connection is closed.");
                }
                if (transport != null)
                {
                    return;
                }
                StompTransport newTransport = new StompTransport(brokerUri);
                try
                {
                    StompFrame connect = new StompFrame("CONNECT");
                    connect.Headers["accept-version"] = "1.2";
                    connect.Headers["host"] = brokerUri.Host;
                    connect.Headers["heart-beat"] = "0,0";
                    newTransport.Write(connect);
                    StompFrame reply = newTransport.Read();
                    if (reply == null || reply.Command != "CONNECTED")
                    {
                        string error = reply == null ? "the broker closed the socket" : reply.Header("message") ?? reply.Command;
                        throw new InvalidOperationException("Could not connect to " + brokerUri + ": " + error);
                    }
                }
                catch (Exception)
                {
                    newTransport.Close();
                    throw;
                }
                transport = newTransport;
                // The threads are named with ClientId as it is at this moment, so a ClientId set
                // after connecting only changes the property; the stub accepts that change, while
                // Apache.NMS throws when ClientId is changed on a connected connection.
                new Thread(ReadFrames) { IsBackground = true, Name = "STOMP reader " + ClientId }.Start();
                new Thread(Dispatch) { IsBackground = true, Name = "STOMP dispatch " + ClientId }.Start();
            }
        }

        private void ReadFrames()
        {
            try
            {
                StompFrame frame;
                while ((frame = transport.Read()) != null)
                {
                    switch (frame.Command)
                    {
                        case "MESSAGE":
                            MessageConsumer consumer;
                            if (consumers.TryGetValue(frame.Header("subscription") ?? string.Empty, out consumer))
                            {
                                lock (pending)
                                {
                                    pending.Enqueue(new KeyValuePair<MessageConsumer, IMessage>(consumer, ToMessage(frame)));
                                    Monitor.PulseAll(pending);
                                }
                            }
                            break;
                        case "RECEIPT":
                            if (frame.Header("receipt-id") == "disconnect")
                            {
                                disconnected.Set();
                            }
                            break;
                        case "ERROR":
                            Console.Error.WriteLine("STOMP error from {0}: {1} {2}", brokerUri, frame.Header("message"), Encoding.UTF8.GetString(frame.Body));
                            break;
                    }
                }
            }
            catch (Exception)
            {
                // The socket was closed or broke; either way the connection is gone.
            }
            finally
            {
                transport.Close();
                disconnected.Set();
            }
        }

        private void Dispatch()
        {
            while (true)
            {
                KeyValuePair<MessageConsumer, IMessage> next;
                lock (pending)
                {
                    while (!closed && pending.Count == 0)
                    {
                        Monitor.Wait(pending);
                    }
                    if (closed)
                    {
                        return;
                    }
                    next = pending.Dequeue();
                }
                lock (deliveryLock)
                {
                    while (!closed && !started)
                    {
                        Monitor.Wait(deliveryLock);
                    }
                    if (closed)
                    {
                        return;
                    }
                    next.Key.Deliver(next.Value);
                }
            }
        }

        private static IMessage ToMessage(StompFrame frame)
        {
            ActiveMQTextMessage message = new ActiveMQTextMessage(Encoding.UTF8.GetString(frame.Body));
            // Every STOMP header of the frame, such as destination, message-id and subscription,
            // becomes a string property; in Apache.NMS, Properties holds only the properties the
            // sender set, each keeping its type.
            foreach (KeyValuePair<string, string> header in frame.Headers)
            {
                message.Properties[header.Key] = header.Value;
            }
            return message;
        }
    }
}
