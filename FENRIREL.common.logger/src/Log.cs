/*
 * Routes log text through one shared instance to the console, an appended log file, or both. All
 * public static methods feed two write paths: one that ends output with a newline and a raw one
 * that leaves the line open. Flags remember whether the last console and file writes ended a line.
 * A line write can then close an open line first, and a raw file write adds the level tag only at
 * a line start. Debug text goes only to the file, and only file output is level-filtered and
 * tagged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace FENRIREL.common.logger
{
    public class Log
    {
        //Singleton
        static readonly Log _instance = new Log();
        private Log() { }
        /// <summary>
        /// Values are ordered so the file filter can compare them: a message is written when
        /// LogLevel &lt;= its level, so Always passes every threshold.
        /// </summary>
        public enum Lvl
        {
            None = 0,
            Debug = 1,
            Info = 2,
            Warning = 3,
            Error = 4,
            Critical = 5,
            Always = 6,
        }
        public enum OutputType
        {
            Console = 0,
            LogFile = 1,
            All = 2,
        }
        /// <summary>
        /// An empty path makes file output a no-op; SetLogFile sets it.
        /// </summary>
        private string _logfile = "";
        private bool _enable = false;
        //Is last writing character new line char
        private bool _logFileLog = true;
        /// <summary>
        /// Same as the flag above, but for the console: true when the last console write ended with
        /// a newline.
        /// </summary>
        private bool _logFileConsole = true;

        static Log Instance => _instance;
        public static bool Enable
        {
            get => Instance._enable;
            set => Instance._enable = value;
        }
        /// <summary>
        /// Minimum level for file output; console output ignores it. Starts at Debug, so every
        /// level reaches the file until SetLogLevel raises it.
        /// </summary>
        private Lvl LogLevel = Lvl.Debug;
        private string Logfile
        {
            get => _logfile;
            set => _logfile = value;
        }

        static void WriteLogFile(string text, bool forceStartNewLine)
        {
            if ("" != Instance.Logfile)
            {
                // Each pass reopens the file in append mode. Any exception leaves errorState true
                // and the loop retries at once, with no pause, until a write succeeds or 3000 ms
                // pass. At least one attempt is always made.
                var errorState = true;
                var watch = new Stopwatch();
                watch.Start();
                var done = false;
                while (true == errorState && false == done)
                {
                    try
                    {
                        // Characters UTF-8 cannot encode are written as "(?)" instead of throwing.
                        using var streamwriter = new StreamWriter(Instance.Logfile, true,
                            Encoding.GetEncoding("UTF-8",
                            new EncoderReplacementFallback("(?)"),
                            new DecoderReplacementFallback("(error)")
                            ));
                        if (forceStartNewLine)
                        {
                            streamwriter.WriteLine(text);
                            Instance._logFileLog = true;
                        }
                        else
                        {
                            streamwriter.Write(text);
                            Instance._logFileLog = false;
                        }
                        errorState = false;
                    }
                    catch
                    {
                    }
                    // loop until written to logfile or after 3 seconds
                    done = watch.ElapsedMilliseconds >= 3000;
                }
                watch.Stop();
                // After a timeout only this Error line reaches the console; the text itself is not
                // written anywhere.
                if (errorState)
                    Console.WriteLine(LogFormat(Lvl.Error, "Could not write to " + Instance.Logfile));
            }
        }

        static void WriteConsole(string text, bool forceStartNewLine)
        {
            if (forceStartNewLine)
            {
                Console.WriteLine(text);
                Instance._logFileConsole = true;
            }
            else
            {
                Console.Write(text);
                Instance._logFileConsole = false;
            }
        }

        void write(Lvl lvl, string text, bool forceStartNewLine, OutputType type)
        {
            // Overrides the caller's OutputType, so Debug text never reaches the console, even
            // with All or Console.
            if (Lvl.Debug == lvl)      //force debug to logfile only
                type = OutputType.LogFile;
            if (OutputType.All == type || type == OutputType.Console)
            {
                // If a raw write left the console line open, a bare newline is emitted first so
                // this line starts on its own.
                if ((forceStartNewLine) && (false == _logFileConsole))
                    WriteConsole("", true);
                WriteConsole(text, true);
            }
            // Only file output is checked against LogLevel and given the level tag from LogFormat;
            // console output above is written as-is.
            if (OutputType.All == type || OutputType.LogFile == type)
                if (this.LogLevel <= lvl)
                {
                    if ((forceStartNewLine) && (false == _logFileLog))
                        WriteLogFile("", true);
                    WriteLogFile(LogFormat(lvl, text), true);
                }
        }
        /// <summary>
        /// Console text is appended without a newline. In the file the tag is added only when the
        /// previous file write ended a line: after a line, LogRaw(Info, "a") then LogRaw(Info, "b")
        /// yields "[  Info  ] ab" with the line left open.
        /// </summary>
        void write(Lvl lvl, string text, OutputType type)
        {
            if (Lvl.Debug == lvl)      //force debug to logfile only
                type = OutputType.LogFile;
            if (OutputType.All == type || type == OutputType.Console)
            {
                WriteConsole(text, false);
            }

            if (OutputType.All == type || OutputType.LogFile == type)
                if (this.LogLevel <= lvl)
                {
                    if (Instance._logFileLog)
                        WriteLogFile(LogFormat(lvl, text), false);
                    else
                        WriteLogFile(text, false);
                }
        }

        #region Static methods to use
        public static void LogLine(Lvl lvl, string text, bool forceStartNewLine = true, OutputType type = OutputType.All)
        {
            Instance.write(lvl, text, forceStartNewLine, type);
        }
        public static void LogLine(Lvl lvl, string text, OutputType type)
        {
            // Always starts a new line, so LogMessage and LogMessages, which call this overload,
            // close any open raw line first.
            Instance.write(lvl, text, true, type);
        }
        public static void LogRaw(Lvl lvl, string text, OutputType type = OutputType.All)
        {
            Instance.write(lvl, text, type);
        }
        #region LogMessage

        public static void LogMessage(LogMessage message, OutputType type = OutputType.All)
        {
            LogLine(message.Level, message.Text, type);
        }

        public static void LogMessages(LogMessageList list, OutputType type = OutputType.All)
        {
            foreach (var message in list.Messages)
            {
                LogLine(message.Level, message.Text, type);
            }
        }

        #endregion
        public static bool GetEnable() => Instance._enable;
        public static void SetLogFile(string logFile) => Instance.Logfile = logFile;
        public static void SetLogLevel(Lvl lvl) => Instance.LogLevel = lvl;

        public static string GetLogFile() => Instance.Logfile;
        public static string LogFormat(LogMessage message)
        {
            return LogFormat(message.Level, message.Text);
        }

        public static string LogFormat(LogMessageList messages)
        {
            string text = "";
            foreach (var message in messages.Messages)
            {
                // Formatted messages are joined with no separator or newline: Info "a" and Error
                // "b" give "[  Info  ] a[Error   ] b".
                text += LogFormat(message);
            }
            return text;
        }

        /// <summary>
        /// Prefixes text with a ten-character level tag and one space. A value outside the enum,
        /// such as a cast integer, throws ArgumentOutOfRangeException, also from the write paths.
        /// </summary>
        public static string LogFormat(Lvl lvl, string text)
        {
            string lvlText = "";
            switch (lvl)
            {
                case Lvl.None:
                    lvlText = "[  None  ]";
                    break;
                case Lvl.Debug:
                    lvlText = "[  Debug ]";
                    break;
                case Lvl.Info:
                    lvlText = "[  Info  ]";
                    break;
                case Lvl.Warning:
                    lvlText = "[Warning ]";
                    break;
                case Lvl.Error:
                    lvlText = "[Error   ]";
                    break;
                case Lvl.Critical:
                    lvlText = "[Critical]";
                    break;
                case Lvl.Always:
                    lvlText = "[        ]";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return lvlText + " " + text;
        }
        #endregion
    }
}
