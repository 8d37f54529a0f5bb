/*
 * Writes text logs into a "log" folder, with one lazily created static instance for each log file.
 * Creating an instance deletes any old file at its path. The appending StreamWriter is opened only
 * on the first Log call made while EnableFileLog is set. The Default instance can also pass
 * messages to LoggerCallback. CloseAndClearLogs closes the writers and drops every instance, so
 * the next access to a log starts a new file.
 */
using System;
using System.IO;

namespace Xcam.Utils
{
    public class Logger
    {
        /// <summary>
        /// Receives each message logged through Default while EnableCallback is set, whether or not
        /// file logging is enabled.
        /// </summary>
        public static Action<string> LoggerCallback = null;
        public static bool EnableCallback = false;
        /// <summary>
        /// Nothing reaches any file unless this is true at the moment of each Log call.
        /// </summary>
        public static bool EnableFileLog = false;

        public enum Level
        {
            None,
            Debug,
            Warning,
            Error,
            Severe,
            Notice
        }

        static Logger _default;
        static Logger _cal;
        static Logger _calError;
        static Logger _solver;
        static Logger _singleMarket;
        static Logger _worstMarket;
        static Logger _debug;
        static Logger _depFinder;
        static Logger _targetFinder;
        static Logger _scratch;

        static Logger _demandGraph;

        protected string _path;
        protected TextWriter _writer;
        /// <summary>
        /// An existing file at the path is deleted so the instance starts a new file. The directory
        /// is created only when no file existed, since an existing file means its folder is already
        /// there. The file itself is opened later by Log.
        /// </summary>
        protected Logger(string path)
        {
            _path = path;

            if (File.Exists(path))
            {
                File.Delete(path);
                return;
            }

            string outputDir = Util.GetFolderOfFile(_path);

            if (!Directory.Exists(outputDir))
            {
                Directory.CreateDirectory(outputDir);
            }
        }

        /// <summary>
        /// The path is relative to the process's current directory; for example, "cal.log" becomes
        /// log/cal.log, joined with the platform's separator.
        /// </summary>
        public static string GetLogPath(string fileName)
        {
            return Path.Combine("log", fileName);
        }

        /// <summary>
        /// Taken only by CloseAndClearLogs; the lazy getters create instances without it.
        /// </summary>
        private static object _lockObj = new object();

        /// <summary>
        /// Each getter builds its instance on first access and keeps it until CloseAndClearLogs.
        /// The first access therefore also deletes the previous file with that name.
        /// </summary>
        public static Logger Default
        {
            get
            {
                if (_default == null)
                {
                    _default = new Logger(GetLogPath("default.log"));
                }

                return _default;
            }
        }

        public static Logger CalLog
        {
            get
            {
                if (_cal == null)
                {
                    _cal = new Logger(GetLogPath("cal.log"));
                }

                return _cal;
            }
        }

        /// <summary>
        /// The header rows go through Log, so they reach the file only if EnableFileLog is already
        /// true when this property is first read. They are not written again afterwards.
        /// </summary>
        public static Logger CalErrorLog
        {
            get
            {
                if (_calError == null)
                {
                    _calError = new Logger(GetLogPath("cal_error.csv"));

                    _calError.Log(Level.None, "*Calibration");

                    string header = string.Format("Region, Sector, Subsector, Technology, output, cal output");

                    _calError.Log(Level.None, header);
                }

                return _calError;
            }
        }

        public static Logger SolverLog
        {
            get
            {
                if (_solver == null)
                {
                    _solver = new Logger(GetLogPath("solver.csv"));
                }

                return _solver;
            }
        }

        public static Logger SingleMarketLog
        {
            get
            {
                if (_singleMarket == null)
                {
                    _singleMarket = new Logger(GetLogPath("single_market.log"));
                }

                return _singleMarket;
            }
        }

        public static Logger WorstMarketLog
        {
            get
            {
                if (_worstMarket == null)
                {
                    _worstMarket = new Logger(GetLogPath("worst_market.log"));
                }

                return _worstMarket;
            }
        }

        public static Logger DependencyFinderLog
        {
            get
            {
                if (_depFinder == null)
                {
                    _depFinder = new Logger(GetLogPath("dependency_finder.log"));
                }

                return _depFinder;
            }
        }

        public static Logger TargetFinderLog
        {
            get
            {
                if (_targetFinder == null)
                {
                    _targetFinder = new Logger(GetLogPath("target_finder.log"));
                }

                return _targetFinder;
            }
        }

        public static Logger DebugLog
        {
            get
            {
                if (_debug == null)
                {
                    _debug = new Logger(GetLogPath("debug.log"));
                }

                return _debug;
            }
        }

        public static Logger ScratchLog
        {
            get
            {
                if (_scratch == null)
                {
                    _scratch = new Logger(GetLogPath("scratch.csv"));

                    string header =
                        string.Format("Market Type,D/S/P,Period,Calc No," +
                           "Region,Sector,Subsec,Technology,Good," +
                           "Demand,Supply,Price,Delta");

                    _scratch.Log(Level.None, header);
                }

                return _scratch;
            }
        }

        public static Logger DemandGraphLog
        {
            get
            {
                if (_demandGraph == null)
                {
                    _demandGraph = new Logger(GetLogPath("demand_graph.csv"));
                }

                return _demandGraph;
            }
        }

        /// <summary>
        /// The callback fires only for the Default instance, and it fires before the EnableFileLog
        /// check, so callback output does not depend on file logging.
        /// </summary>
        public void Log(Level level, string msg)
        {
            if (EnableCallback && this == Default && LoggerCallback != null) {
                LoggerCallback(msg);
            }

            if( !EnableFileLog ) {
                return;
            }

            // The writer opens in append mode on first use. A .log file starts with a timestamp
            // line and a blank line, while a .csv file starts directly with its content so that a
            // header stays on the first row.
            if (_writer == null)
            {
                _writer = new StreamWriter(_path, true);

                if (Path.GetExtension(_path).ToLower() == (".log"))
                {
                    _writer.WriteLine(DateTime.Now.ToString());
                    _writer.WriteLine();
                }
            }

            if (_writer == null)
            {
                throw new ApplicationException(string.Format("\"{0}\" 로그파일 생성 실패.", _path));
            }

            string outputMsg = msg;

            // Level.None writes the text unchanged, which the CSV headers rely on. Other levels
            // add a prefix; for example, Warning gives "Warning: msg".
            if (level != Level.None)
            {
                outputMsg = string.Format("{0}: {1}", level, msg);
            }

            // Output sits in the StreamWriter's buffer until Flush is called or CloseAndClearLogs
            // closes the writer.
            _writer.WriteLine(outputMsg);
        }

        private void Close()
        {
            if (_writer != null)
            {
                _writer.Close();
            }
        }

        public void Flush()
        {
            if (_writer != null)
            {
                _writer.Flush();
            }
        }

        /// <summary>
        /// Closes every open writer and forgets all instances, so the next getter call deletes and
        /// restarts that log file.
        /// </summary>
        public static void CloseAndClearLogs()
        {
            lock (_lockObj)
            {
                if (_default != null)
                {
                    _default.Close();
                }

                if (_cal != null)
                {
                    _cal.Close();
                }

                if( _solver != null ) {
                    _solver.Close();
                }

                if (_singleMarket != null)
                {
                    _singleMarket.Close();
                }

                if (_worstMarket != null)
                {
                    _worstMarket.Close();
                }

                if (_debug != null)
                {
                    _debug.Close();
                }

                if (_targetFinder != null)
                {
                    _targetFinder.Close();
                }

                if (_depFinder != null)
                {
                    _depFinder.Close();
                }

                if (_scratch != null)
                {
                    _scratch.Close();
                }

                _calError?.Close();
                _demandGraph?.Close();

                _default = null;
                _cal = null;
                _solver = null;
                _singleMarket = null;
                _worstMarket = null;
                _debug = null;
                _depFinder = null;
                _targetFinder = null;
                _scratch = null;
                _calError = null;
                _demandGraph = null;
            }
        }
    }
}
