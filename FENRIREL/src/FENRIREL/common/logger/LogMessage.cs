/*
 * Holds deferred log entries: LogMessage pairs a level with text, and LogMessageList collects them
 * in insertion order so that Log.LogMessages can write them, or Log.LogFormat render them, later
 * as one batch.
 */
using System.Collections.Generic;

namespace FENRIREL.common.logger
{
  public class LogMessage
  {
    private Log.Lvl level;
    private string text;

    public Log.Lvl Level
    {
      get
      {
        return level;
      }
      set
      {
        level = value;
      }
    }

    public string Text
    {
      get
      {
        return text;
      }
      set
      {
        text = value;
      }
    }

    public LogMessage(Log.Lvl level, string text)
    {
      Level = level;
      Text = text;
    }
  }

  public class LogMessageList
  {
    private readonly List<LogMessage> messages;
    public List<LogMessage> Messages
    {
      get
      {
        return messages;
      }
    }

    public LogMessageList()
    {
      messages = new List<LogMessage>();
    }

    /// <summary>
    /// Both overloads only append and nothing removes entries, so the list grows until the caller
    /// drops it.
    /// </summary>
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
