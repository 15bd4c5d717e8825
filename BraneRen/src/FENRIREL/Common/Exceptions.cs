using System;

namespace FENRIREL.Common
{
    /// <summary>
    /// A syntax error in one of the files the program reads. The messages are kept as a
    /// LogMessageList; File and Line are filled in by whoever knows them, often on the way up.
    /// </summary>
    public class InvalidSyntaxException : Exception
    {
        private LogMessageList m_messages;

        public string File { get; set; }
        public int Line { get; set; }

        public InvalidSyntaxException(string message) : this(new LogMessage(Log.Lvl.Error, message)) { }

        public InvalidSyntaxException(LogMessage message) : base(message.Text)
        {
            m_messages = new LogMessageList();
            m_messages.LogLine(message);
        }

        public InvalidSyntaxException(LogMessageList messages) : base(Log.LogFormat(messages))
        {
            m_messages = messages;
        }

        /// <summary>
        /// Logs where the error is (file and line, when known) and the messages, at the given level.
        /// </summary>
        public void LogExceptionDetails(Log.Lvl lvl)
        {
            Log.LogLine(lvl, GetType().Name + ":", true, Log.OutputType.All);
            if (!String.IsNullOrEmpty(File)) Log.LogLine(lvl, "   file: " + File, true, Log.OutputType.All);
            if (Line > 0) Log.LogLine(lvl, "   line: " + Line, true, Log.OutputType.All);
            foreach (LogMessage message in m_messages.Messages)
            {
                Log.LogLine(lvl, "   " + message.Text, true, Log.OutputType.All);
            }
        }
    }

    /// <summary>
    /// An error in the config file (or in data the config points at); the program ends with 3000.
    /// </summary>
    public class InvalidConfigException : InvalidSyntaxException
    {
        public InvalidConfigException(string message) : base(message) { }
        public InvalidConfigException(LogMessage message) : base(message) { }
        public InvalidConfigException(LogMessageList messages) : base(messages) { }
    }

    /// <summary>
    /// An error in a siteini file; the program ends with 4000.
    /// </summary>
    public class InvalidSiteIniSyntaxException : InvalidSyntaxException
    {
        public InvalidSiteIniSyntaxException(string message) : base(message) { }
        public InvalidSiteIniSyntaxException(LogMessage message) : base(message) { }
        public InvalidSiteIniSyntaxException(LogMessageList messages) : base(messages) { }
    }

    /// <summary>
    /// Grabbing one channel failed; the messages say why and the run goes on with the next channel.
    /// </summary>
    public class GrabbingException : Exception
    {
        public LogMessageList Messages { get; private set; }

        public GrabbingException(LogMessageList messages) : base(Log.LogFormat(messages))
        {
            Messages = messages;
        }
    }
}
