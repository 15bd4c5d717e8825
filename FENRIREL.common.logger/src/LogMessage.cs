/*
 * Pairs one level with one text as a mutable value that Log.LogMessage and Log.LogFormat read; the
 * backing fields are hidden in the debugger.
 */
using System.Diagnostics;

namespace FENRIREL.common.logger
{
    public class LogMessage
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        Log.Lvl level;
        public Log.Lvl Level { get => level; set => level = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string text;
        public string Text { get => text; set => text = value; }

        public LogMessage(Log.Lvl level, string text)
        {
            Level = level;
            Text = text;
        }
    }
}
