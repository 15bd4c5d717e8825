/*
 * Provides a process-wide logger that callers reach only through static methods, which forward to
 * one private instance and write to the console, to an appended log file, or to both. LogLine
 * writes whole lines and LogRaw writes fragments. Both go through _Log2Console and _Log2File,
 * which record whether the last write ended a line. Later calls use that to close an unfinished
 * line or to add a level prefix. Debug messages are redirected to the file only, and only file
 * output is filtered by the level set with setLogLevel.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;

namespace FENRIREL.Common
{
    public class Log
    {
        public enum Lvl
        {
            None = 0,
            Debug = 1,
            Info = 2,
            Warning = 3,
            Error = 4,
            Critical = 5,
            Always = 6
        }

        /// <summary>
        /// Values are compared by equality, not as bit flags: All is a separate value meaning
        /// console and file, not a combination of the other two.
        /// </summary>
        public enum OutputType
        {
            Console = 0x00,
            LogFile = 0x01,
            All = 0x02,
        }


        //singeleton implementation: http://msdn.microsoft.com/en-us/library/ff650316.aspx
        static readonly Log _instance = new Log();
        private string m_logfile = "";
        private bool m_logging;
        /// <summary>
        /// True when the last file write ended with a newline; it starts true so that the first raw
        /// fragment still gets a level prefix.
        /// </summary>
        private bool m_firstOnLineFile = true;
        private bool m_firstOnLineConsole = true;
        /// <summary>
        /// Minimum level written to the file; with the default Debug, a None message (0) is below
        /// it and never reaches the file.
        /// </summary>
        private Lvl m_logLvlFile = Lvl.Debug;

        private Log()
        {
        }

        private static Log Instance
        {
            get
            {
                return _instance;
            }
        }
        public static bool Enable
        {
            get { return Instance.m_logging; }
            set { Instance.m_logging = value; }
        }
        private string logfile
        {
            get { return m_logfile; }
            set { m_logfile = value; }
        }
        /// <summary>
        /// http://msdn.microsoft.com/en-us/library/w1sw53ys
        /// </summary>
        public static void LogLine(Lvl lvl, string text, bool forceStartNewLine = true, OutputType type = OutputType.All)
        {
            Instance._LogLine(lvl, text, forceStartNewLine, type);
        }
        /// <summary>
        /// Lets callers choose the output without also passing forceStartNewLine, which the
        /// defaulted overload would need positionally.
        /// </summary>
        public static void LogLine(Lvl lvl, string text, OutputType type)
        {
            Instance._LogLine(lvl, text, true, type);
        }
        public static void LogRaw(Lvl lvl, string text, OutputType type = OutputType.All)
        {
            Instance._Log(lvl, text, type);
        }
        public static void LogMessage(LogMessage message, OutputType type = OutputType.All)
        {
            LogLine(message.Level, message.Text, type);
        }

        public static void LogMessages(LogMessageList list, OutputType type = OutputType.All)
        {
            foreach (LogMessage msg in list.Messages)
            {
                LogLine(msg.Level, msg.Text, type);
            }
        }
        private void _Log2File(string text, bool line)
        {
            // An empty path turns file output off, so anything logged before setLogFile is called
            // reaches the console only.
            if ("" == _instance.logfile)
                return;

            // Opening the file can throw; exceptions are swallowed and the open is retried at once
            // until it succeeds or 3000 ms pass, after which the text is lost and the line-start
            // flag is left unchanged.
            bool retry = true;
            Stopwatch runtime = Stopwatch.StartNew();
            do
            {
                try
                {
                    // Appends in UTF-8; characters the encoder cannot represent are written as (?)
                    // instead of throwing.
                    StreamWriter file = new StreamWriter(_instance.logfile, true, Encoding.GetEncoding("UTF-8",
                                new EncoderReplacementFallback("(?)"),
                                new DecoderReplacementFallback("(error)")));

                    using (file)
                    {
                        if (line)
                        {
                            file.WriteLine(text);
                            _instance.m_firstOnLineFile = true;
                        }
                        else
                        {
                            file.Write(text);
                            _instance.m_firstOnLineFile = false;
                        }

                        file.Flush();
                        file.Close();
                        retry = false;
                    }
                }
                catch
                {
                }
            } while (retry && runtime.ElapsedMilliseconds < 3000 );

            runtime.Stop();
        }

        private void _Log2Console(string text, bool line)
        {
            if (line)
            {
                Console.WriteLine(text);
                _instance.m_firstOnLineConsole = true;
            }
            else
            {
                Console.Write(text);
                _instance.m_firstOnLineConsole = false;
            }
            
        }
        private void _LogLine(Lvl lvl, string text, bool forceStartNewLine, OutputType type)
        {
            // Debug output never reaches the console, whatever type the caller passed.
            if(Lvl.Debug == lvl)
                type = OutputType.LogFile;

            if (OutputType.All == type || OutputType.Console == type)
            {
                // If an earlier LogRaw fragment left the console mid-line, end that line first so
                // this message starts on its own line.
                if(forceStartNewLine && !_instance.m_firstOnLineConsole)
                    _instance._Log2Console("", line:true);

                _instance._Log2Console(text, line: true);
            }
            if (OutputType.All == type || OutputType.LogFile == type)
            {
               // Example: after setLogLevel(Warning), Info (2) is skipped and Error (4) is
               // written; the console branch above has no such check.
               if((int)m_logLvlFile <= (int)lvl)
                {
                    if (forceStartNewLine && !_instance.m_firstOnLineFile)
                        _instance._Log2File("", line: true);

                    // The file gets the bracketed level prefix, while the console got only the
                    // bare text.
                    _instance._Log2File(LogFormat(lvl, text), line: true);
                }
            }
        }
        private void _Log(Lvl lvl, string text, OutputType type)
        {
            if (Lvl.Debug == lvl)
                type = OutputType.LogFile;

            if (OutputType.All == type || OutputType.Console == type)
            {
                _instance._Log2Console(text, line: false);
            }
            if (OutputType.All == type || OutputType.LogFile == type)
            {
                if ((int)m_logLvlFile <= (int)lvl)
                {
                    // Only the first fragment of a line gets the prefix, so a line built from
                    // several LogRaw calls carries one tag.
                    if (_instance.m_firstOnLineFile)
                        _instance._Log2File(LogFormat(lvl, text), line: false);
                    else
                        _instance._Log2File(text, line: false);
                }
            }
        }
        public static bool getEnable() { return Instance.m_logging; }
        public static void setLogFile(string logFile) { Instance.logfile = logFile; }
        public static void setLogLevel(Lvl lvl) { Instance.m_logLvlFile = lvl; }
        public static string getLogFile() { return Instance.logfile; }
        public static string LogFormat(LogMessage message)
        {
            return LogFormat(message.Level, message.Text);
        }
        public static string LogFormat(LogMessageList messages)
        {
            // Joins the formatted messages with no separator, e.g. two messages give "[  Info  ]
            // a[Error   ] b".
            string str = "";
            foreach (LogMessage msg in messages.Messages)
            {
                str += LogFormat(msg);
            }
            return str;
        }
        public static string LogFormat(Lvl lvl, string text)
        {
            // Every tag is ten characters wide so that texts line up in the file; a value outside
            // the enum, such as (Lvl)7, throws.
            string str = "";
            switch (lvl)
            {
                case Lvl.None:
                    str = "[  None  ]";
                    break;
                case Lvl.Debug:
                    str = "[  Debug ]";
                    break;
                case Lvl.Info:
                    str = "[  Info  ]";
                    break;
                case Lvl.Warning:
                    str = "[Warning ]";
                    break;
                case Lvl.Error:
                    str = "[Error   ]";
                    break;
                case Lvl.Critical:
                    str = "[Critical]";
                    break;
                case Lvl.Always:
                    str = "[        ]";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return str + " " + text;
        }
    }
}
