// Stand-in for the Apache.NMS client, which NuGet does not serve: a small STOMP 1.2 client.

using System.Collections.Generic;

namespace Apache.NMS
{
    /// <summary>
    /// A message. Its properties travel as STOMP headers; a received message carries all the
    /// headers of its frame there, as strings.
    /// </summary>
    public interface IMessage
    {
        IPrimitiveMap Properties { get; }
    }

    public interface ITextMessage : IMessage
    {
        string Text { get; set; }
    }

    public interface IPrimitiveMap
    {
        object this[string key] { get; set; }

        ICollection<string> Keys { get; }
    }
}
