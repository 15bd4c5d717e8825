/*
 * Routes leveled log text through one private singleton to the console, an append-only log file,
 * or both, with Log's static methods as the only entry points. Write handles whole lines and
 * WriteRaw handles fragments; both send Debug to the file only, write console text unlabeled and
 * unfiltered, and pass file text through the level threshold and LogFormat's label prefix. Two
 * line-start flags shared by these paths let a later full line close a fragment that LogRaw left
 * open. SetLogFile must be called first, since file output is skipped while the path still holds
 * its default value.
 */
using System.Diagnostics;
using System.IO;
using System.Text;
using LogResources;

namespace FENRIREL.common.logger
{
  public class Log
  {
    /// <summary>
    /// Declaration order matters: the file threshold compares these values with &lt;=, so None is
    /// lowest and Always highest.
    /// </summary>
    public enum Lvl
    {
      None, 
      Debug, 
      Info, 
      Warning, 
      Error, 
      Critical, 
      Always, 
    }

    public enum OutputType
    {
      Console, 
      LogFile, 
      All, 
    }

    /// <summary>
    /// Eagerly created sole instance; every static member acts on its fields, and none of them take
    /// a lock.
    /// </summary>
    private static readonly Log instance = new Log();
    
    private string logFilePath = StringTable.GetEmptyString();

    private bool enabled;
    
    /// <summary>
    /// True when the last file write ended its line; Write uses it to close an open line, and
    /// WriteRaw uses it to decide whether to add a label.
    /// </summary>
    private bool logFileAtLineStart = true;

    private bool consoleAtLineStart = true;

    /// <summary>
    /// File threshold: with the default Debug, every level except None reaches the file.
    /// </summary>
    private Lvl logLevel = Lvl.Debug;

    private static Log Instance => instance;

    public static bool Enable
    {
      get
      {
        return Instance.enabled;
      }
      set
      {
        Instance.enabled = value;
      }
    }

    private string Logfile
    {
      get
      {
        return logFilePath;
      }
      set
      {
        logFilePath = value;
      }
    }

    private Log() {}

    public static void LogLine(Lvl lvl, string text, bool forceStartNewLine = true, OutputType type = OutputType.All)
    {
      Instance.Write(lvl, text, forceStartNewLine, type);
    }

    public static void LogLine(Lvl lvl, string text, OutputType type)
    {
      Instance.Write(lvl, text, true, type);
    }

    /// <summary>
    /// Writes text without ending the line, so several calls can build up one line.
    /// </summary>
    public static void LogRaw(Lvl lvl, string text, OutputType type = OutputType.All)
    {
      Instance.WriteRaw(lvl, text, type);
    }

    public static void LogMessage(LogMessage message, OutputType type = OutputType.All)
    {
      LogLine(message.Level, message.Text, type);
    }

    public static void LogMessages(LogMessageList list, OutputType type = OutputType.All)
    {
      foreach (LogMessage message in list.Messages)
      {
        LogLine(message.Level, message.Text, type);
      }
    }

    public static bool GetEnable()
    {
      return Instance.enabled;
    }

    public static void SetLogFile(string logFile)
    {
      Instance.Logfile = logFile;
    }

    public static void SetLogLevel(Lvl lvl)
    {
      Instance.logLevel = lvl;
    }

    public static string GetLogFile()
    {
      return Instance.Logfile;
    }

    public static string LogFormat(LogMessage message)
    {
      return LogFormat(message.Level, message.Text);
    }

    /// <summary>
    /// Messages are joined with no separator, so two messages give label, separator and first text,
    /// then the second label right after that text.
    /// </summary>
    public static string LogFormat(LogMessageList messages)
    {
      string result = StringTable.GetEmptyString();
      foreach (LogMessage message in messages.Messages)
      {
        result += LogFormat(message);
      }
      return result;
    }
    
    public static string LogFormat(Lvl lvl, string text)
    {
      string result;
      switch (lvl)
      {
        case Lvl.None: 
          result = StringTable.GetNoneLabel(); 
          break;
        case Lvl.Debug: 
          result = StringTable.GetDebugLabel(); 
          break;
        case Lvl.Info: 
          result = StringTable.GetInfoLabel(); 
          break;
        case Lvl.Warning: 
          result = StringTable.GetWarningLabel(); 
          break;
        case Lvl.Error: 
          result = StringTable.GetErrorLabel(); 
          break;
        case Lvl.Critical: 
          result = StringTable.GetCriticalLabel(); 
          break;
        case Lvl.Always: 
          result = StringTable.GetAlwaysLabel(); 
          break;
        // Any value outside the seven members, such as a cast integer, throws here.
        default: throw new System.ArgumentOutOfRangeException();
      }
      return result + StringTable.GetLevelSeparator() + text;
    }

    /// <summary>
    /// Does nothing while the path equals the default value; otherwise it reopens the file in
    /// append mode on every call, so no handle is held between writes.
    /// </summary>
    private void WriteLogFile(string str, bool forceStartNewLine)
    {
      if (StringTable.GetEmptyString() != instance.Logfile)
      {
        bool isWriteLocked = true;

        Stopwatch stopWatch = new Stopwatch();
        stopWatch.Start();
        // Retries for up to 3000 ms while opening or writing throws, for example when another
        // process holds the file; each retry starts at once with no wait.
        do
        {
          try
          {
            // The encoding name and the replacement fallback texts come from StringTable, so
            // characters the encoding cannot represent are replaced instead of throwing.
            StreamWriter logFile = new StreamWriter(instance.Logfile, true, Encoding.GetEncoding(StringTable.GetEncodingName(), new EncoderReplacementFallback(StringTable.GetEncoderFallbackText()), new DecoderReplacementFallback(StringTable.GetDecoderFallbackText())));
            using (logFile)
            {
              if (forceStartNewLine)
              {
                logFile.WriteLine(str);
                logFileAtLineStart = true;
              }
              else
              {
                logFile.Write(str);
                logFileAtLineStart = false;
              }
              logFile.Flush();
              logFile.Close();
              isWriteLocked = false;
            }
          }
          catch
          {
          }
        }
        while (isWriteLocked && (stopWatch.ElapsedMilliseconds < 3000L));
        stopWatch.Stop();

        // After the timeout the failure is reported on the console only, as an Error-formatted
        // line with the path appended.
        if (isWriteLocked)
        {
          System.Console.WriteLine(LogFormat(Lvl.Error, StringTable.GetLogFileErrorPrefix() + instance.Logfile));
        }
      }
    }

    private void WriteConsole(string str, bool forceStartNewLine)
    {
      if (forceStartNewLine) 
      {
        System.Console.WriteLine(str);
        consoleAtLineStart = true;
      }
      else 
      {
        System.Console.Write(str);
        consoleAtLineStart = false;
      }
    }

    private void Write(Lvl lvl, string text, bool forceStartNewLine, OutputType type)
    { // Debug always to LogFile print only!
      // Debug text is forced to the file only, overriding the caller's type, and it still has to
      // pass the threshold.
      if (Lvl.Debug == lvl) type = OutputType.LogFile;
      // Write to Console?
      if ((OutputType.All == type) | (OutputType.Console == type))
      {
        // A prior LogRaw left the console mid-line, so an empty WriteLine ends that line before
        // the new one starts.
        if (forceStartNewLine && (!consoleAtLineStart)) {
          WriteConsole(StringTable.GetEmptyString(), true);
        }
        // Console text is never labeled and ignores the threshold; it always ends its line, so
        // consoleAtLineStart becomes true here.
        WriteConsole(text, true);
      }
      // Write to LogFile?
      if ((OutputType.All == type) | (OutputType.LogFile == type))
      {
        // Example: after SetLogLevel(Lvl.Warning), an Info message fails Warning <= Info and is
        // dropped from the file, while Error passes.
        if (logLevel <= lvl)
        {
          if (forceStartNewLine && (!logFileAtLineStart)) {
            WriteLogFile(StringTable.GetEmptyString(), true);
          }
          WriteLogFile(LogFormat(lvl, text), true);          
        }
      }
    }

    private void WriteRaw(Lvl lvl, string text, OutputType type)
    { // Debug always to LogFile print only!
      if (Lvl.Debug == lvl) type = OutputType.LogFile;
      // Write to Console?
      if ((OutputType.All == type) | (OutputType.Console == type))
      {
        // The console fragment is written as is and leaves consoleAtLineStart false.
        WriteConsole(text, false);
      }
      // Write to LogFile?
      if ((OutputType.All == type) | (OutputType.LogFile == type))
      {
        if (logLevel <= lvl)
        {
          // Only the first fragment of a file line gets the level label; later fragments are
          // appended bare until a full line sets the flag back to true.
          if (logFileAtLineStart) {
            WriteLogFile(LogFormat(lvl, text), false);
          } else {
            WriteLogFile(text, false);
          }
        }
      }
    }
  }
}
