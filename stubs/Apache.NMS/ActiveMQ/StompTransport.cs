// Stand-in for the Apache.NMS client, which NuGet does not serve: a small STOMP 1.2 client.

using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Apache.NMS.ActiveMQ
{
    /// <summary>
    /// One STOMP frame: a command, its headers (the first of a repeated name wins) and a body.
    /// </summary>
    internal class StompFrame
    {
        public StompFrame(string command)
        {
            Command = command;
        }

        public string Command { get; private set; }

        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        public byte[] Body { get; set; } = new byte[0];

        public string Header(string name)
        {
            string value;
            return Headers.TryGetValue(name, out value) ? value : null;
        }
    }

    /// <summary>
    /// Writes and reads STOMP frames over a TCP socket. Writes may come from any thread; reads
    /// come from the connection's one reader thread.
    /// </summary>
    internal class StompTransport : ITransport
    {
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly BufferedStream input;
        private readonly object writeLock = new object();
        private volatile bool connected;

        public StompTransport(Uri brokerUri)
        {
            // Only tcp addresses are accepted here, while Apache.NMS.ActiveMQ also takes failover
            // and ssl addresses and speaks OpenWire rather than STOMP.
            if (!string.Equals(brokerUri.Scheme, "tcp", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("Only tcp://host:port broker addresses are supported: " + brokerUri);
            }
            client = new TcpClient();
            client.NoDelay = true;
            client.Connect(brokerUri.Host, brokerUri.Port);
            stream = client.GetStream();
            input = new BufferedStream(stream);
            connected = true;
        }

        public bool IsConnected => connected;

        public void Close()
        {
            connected = false;
            client.Close();
        }

        /// <summary>
        /// Each frame is built whole in memory and then written under writeLock, so frames from
        /// different threads never interleave on the socket. A failed write closes the transport,
        /// which makes IsConnected false before the exception reaches the caller.
        /// </summary>
        public void Write(StompFrame frame)
        {
            // CONNECT headers are not escaped in STOMP 1.2; all others are.
            bool escape = frame.Command != "CONNECT";
            StringBuilder head = new StringBuilder();
            head.Append(frame.Command).Append('\n');
            foreach (KeyValuePair<string, string> header in frame.Headers)
            {
                head.Append(escape ? Escape(header.Key) : header.Key).Append(':')
                    .Append(escape ? Escape(header.Value) : header.Value).Append('\n');
            }
            head.Append('\n');

            MemoryStream buffer = new MemoryStream();
            byte[] headBytes = Encoding.UTF8.GetBytes(head.ToString());
            buffer.Write(headBytes, 0, headBytes.Length);
            buffer.Write(frame.Body, 0, frame.Body.Length);
            buffer.WriteByte(0);

            lock (writeLock)
            {
                try
                {
                    stream.Write(buffer.GetBuffer(), 0, (int)buffer.Length);
                    stream.Flush();
                }
                catch (Exception)
                {
                    Close();
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads the next frame, skipping heart-beat newlines. Returns null when the socket ends.
        /// </summary>
        public StompFrame Read()
        {
            string line;
            do
            {
                line = ReadLine();
                if (line == null)
                {
                    return null;
                }
            }
            while (line.Length == 0);

            StompFrame frame = new StompFrame(line);
            while (true)
            {
                line = ReadLine();
                if (line == null)
                {
                    return null;
                }
                if (line.Length == 0)
                {
                    break;
                }
                int colon = line.IndexOf(':');
                if (colon < 0)
                {
                    continue;
                }
                string name = Unescape(line.Substring(0, colon));
                if (!frame.Headers.ContainsKey(name))
                {
                    frame.Headers[name] = Unescape(line.Substring(colon + 1));
                }
            }

            MemoryStream body = new MemoryStream();
            int length;
            // A valid content-length header makes the body exactly that many bytes, so a body may
            // contain zero bytes; without one, the body runs up to the first zero byte. In both
            // cases the frame's closing zero byte is consumed here.
            if (int.TryParse(frame.Header("content-length"), out length) && length >= 0)
            {
                byte[] bytes = new byte[length];
                int read = 0;
                while (read < length)
                {
                    int n = input.Read(bytes, read, length - read);
                    if (n <= 0)
                    {
                        return null;
                    }
                    read += n;
                }
                body.Write(bytes, 0, length);
                if (input.ReadByte() < 0)
                {
                    return null;
                }
            }
            else
            {
                int b;
                while ((b = input.ReadByte()) != 0)
                {
                    if (b < 0)
                    {
                        return null;
                    }
                    body.WriteByte((byte)b);
                }
            }
            frame.Body = body.ToArray();
            return frame;
        }

        private string ReadLine()
        {
            MemoryStream line = new MemoryStream();
            int b;
            while ((b = input.ReadByte()) != '\n')
            {
                if (b < 0)
                {
                    return null;
                }
                line.WriteByte((byte)b);
            }
            string text = Encoding.UTF8.GetString(line.GetBuffer(), 0, (int)line.Length);
            return text.EndsWith("\r") ? text.Substring(0, text.Length - 1) : text;
        }

        private static string Escape(string value)
        {
            return value.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n").Replace(":", "\\c");
        }

        private static string Unescape(string value)
        {
            if (value.IndexOf('\\') < 0)
            {
                return value;
            }
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\' && i + 1 < value.Length)
                {
                    i++;
                    switch (value[i])
                    {
                        case 'n': text.Append('\n'); break;
                        case 'r': text.Append('\r'); break;
                        case 'c': text.Append(':'); break;
                        default: text.Append(value[i]); break;
                    }
                }
                else
                {
                    text.Append(value[i]);
                }
            }
            return text.ToString();
        }
    }
}
