/*
 * Holds log messages as level and text pairs so they can be gathered first and then written or
 * formatted together through Log.LogMessages and Log.LogFormat.
 */
using System.Collections.Generic;
namespace FENRIREL.Common
{
    public class LogMessage
    {
        public Log.Lvl Level { get; set; }
        public string Text { get; set; }

        public LogMessage(Log.Lvl level, string text)
        {
            this.Level = level;
            this.Text = text;
        }

    }
    public class LogMessageList
    {
        private List<LogMessage> _list;
        /// <summary>
        /// Returns the list itself, so callers can change the stored messages.
        /// </summary>
        public List<LogMessage> Messages { get { return _list; } }

        public LogMessageList()
        {
            _list = new List<LogMessage>();
        }
        public void LogLine(LogMessage message)
        {
            _list.Add(message);
        }
        public void LogLine(Log.Lvl level, string text)
        {
            _list.Add(new LogMessage(level, text));
        }
    }
}
