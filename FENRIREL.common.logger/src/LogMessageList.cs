using System.Collections.Generic;
using System.Diagnostics;

namespace FENRIREL.common.logger
{
    /// <summary>
    /// Collects messages in insertion order to be written later through Log.LogMessages or joined
    /// by Log.LogFormat; adding writes nothing out.
    /// </summary>
    public class LogMessageList
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly List<LogMessage> _messages;
        /// <summary>
        /// Returns the live list, so callers can also add or remove entries directly.
        /// </summary>
        public List<LogMessage> Messages => _messages;
        public LogMessageList()
        {
            this._messages = new List<LogMessage>();
        }

        public void LogLine(LogMessage message)
        {
            Messages.Add(message);
        }

        public void LogLine(Log.Lvl level, string text)
        {
            Messages.Add(new LogMessage(level, text));
        }
    }
}
