// Stand-in for the company library (Dendrit.Utils.Common): process-wide switches and the messages
// that a calculation or a transfer reports, each message naming the elements it is about.
using System.Collections;
using System.Collections.Generic;

namespace Dendrit.Utils.Common
{
    public class Globals
    {
        public static Globals Instance { get; } = new Globals();

        public bool UseCache { get; set; }

        /// <summary>Set when the cached element lists are to be built anew; true until first built.</summary>
        public bool ClearPipeSystemDict { get; set; } = true;
        public bool ClearFlexPipeSystemDict { get; set; } = true;
        public bool ClearFamilyInstanceDict { get; set; } = true;
    }
}

namespace Dendrit.Utils.Common.Messages
{
    public enum MessageSeverity
    {
        Info,
        Warning,
        Error,
    }

    /// <summary>The codes of the messages that a quick fix can mend.</summary>
    public static class MessageCodes
    {
        public const string OpenEnd = "OpenEnd";
        public const string FlowDirection = "FlowDirection";
    }

    public class Message
    {
        public Message(MessageSeverity severity, string text, IEnumerable<string> elementIds = null, string code = null)
        {
            Severity = severity;
            Text = text;
            ElementIds = new List<string>(elementIds ?? new string[0]);
            Code = code;
        }

        public MessageSeverity Severity { get; }
        public string Text { get; }

        /// <summary>The ids of the model elements the message is about.</summary>
        public IReadOnlyList<string> ElementIds { get; }

        /// <summary>What kind of problem the message reports, one of MessageCodes or null.</summary>
        public string Code { get; }

        public override string ToString() => $"{Severity}: {Text}";
    }

    public interface IMessageCollection : IEnumerable<Message>
    {
        int Count { get; }

        void Add(Message message);
    }

    public class MessageCollection : IMessageCollection
    {
        private readonly List<Message> _messages = new List<Message>();

        public int Count => _messages.Count;

        public void Add(Message message) => _messages.Add(message);

        public IEnumerator<Message> GetEnumerator() => _messages.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
