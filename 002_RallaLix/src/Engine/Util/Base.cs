using RallaLix.Java.Lang;
namespace RallaLix.Engine.Util
{
    public class Base
    {
        /// <summary>
        /// Constant that allows to set RC4 40bit RC4 encryption in the
        /// PdfEncryptionProperties
        /// </summary>
        public const int RC4_40BIT = 1;

        /// <summary>
        /// Constant that allows to set RC4 128bit RC4 encryption in the
        /// PdfEncryptionProperties
        /// </summary>
        public const int RC4_128BIT = 2;

        /// <summary>
        /// Constant that allows to set 128bit AES encryption
        /// </summary>
        public const int AES_128BIT = 3;

        /// <summary>
        /// Constant that allows to set 256bit AES encryption in the DocProperties
        /// </summary>
        public const int AES_256BIT = 4;

        /// <summary>a property name in environment that might be used to set a default log level</summary>
        public const string PD4ML_LOG_LEVEL = "pd4ml.log.level";

        /// <summary>no log messages</summary>
        public const short NO_LOG = 0;

        /// <summary>usage log level for messages like licensing status</summary>
        public const short LOG_USAGE = 1 << 1;

        /// <summary>log level for fatal errors that might halt PDF generation</summary>
        public const short LOG_FATAL = 1 << 2;

        /// <summary>log level for errors like failed pdf generation, invalid page break</summary>
        public const short LOG_ERROR = 1 << 3;

        /// <summary>log level for errors like inaccessible URL</summary>
        public const short LOG_WARN = 1 << 4;

        /// <summary>log level for less important messages like internal processing status</summary>
        public const short LOG_INFO = 1 << 5;

        /// <summary>log level for messages related to parsing; high consumption option</summary>
        public const short LOG_PARSE = 1 << 6;

        /// <summary>log level for caching messages; high consumption option</summary>
        public const short LOG_CACHE = 1 << 7;

        /// <summary>log level for debug messages</summary>
        public const short LOG_DEBUG = 1 << 8;

        /// <summary>log level for tracing messages; high consumption option</summary>
        public const short LOG_TRACE = 1 << 9;

        /// <summary>log level for fonts; high consumption option</summary>
        public const short LOG_FONTS = 1 << 10;

        /// <summary>
        /// log level for css messages valid in the context of web page rendering,
        /// rarely useful for report generation
        /// </summary>
        public const short LOG_CSS = 1 << 11;

        /// <summary>enables all logging options</summary>
        public const short LOG_ALL = -1;

        /// <summary>
        /// log to include usage, fatal and error messages, but not warn, info, parse,
        /// fonts or trace options
        /// </summary>
        public const short LOG_MINIMAL = 14; //usage, fatal, error

        /// <summary>log to include all error, warning, audit and info, but not parse, fonts or trace</summary>
        public const short LOG_VERBOSE = 62; //usage, fatal, error, warn, info

        /// <summary>
        /// a log level setting attached to the component containing general log command flags
        /// </summary>
        protected internal short debugLevel;

        /// <summary>
        /// This is filled in lazily on first log output and then reused.
        /// </summary>
        protected internal string componentName = null;

        /// <summary>For clone() only</summary>
        protected internal Base()
        {
        }

        protected internal Base(short debugLevel) : this(debugLevel, null)
        {
        }

        protected internal Base(short debugLevel, string componentName)
        {
            this.debugLevel = debugLevel;
            this.componentName = componentName;
        }

        /// <returns>whether results of instances of this class expire in cache</returns>
        protected internal virtual bool ExpiresInCache()
        {
            return true;
        }

        /// <summary>Checks if exception should be forced due to mismtch between actual and trigger</summary>
        /// <param name="actual">actual Constants.ErrorPolicy defined for the session</param>
        /// <param name="trigger">Constants.ErrorPolicy that forces the exception</param>
        /// <returns>true if exception has to be forced</returns>
        public virtual bool ShouldForceException(Constants.ErrorPolicy? actual,
                                                 Constants.ErrorPolicy? trigger)
        {
            // A missing policy on either side never forces an exception.
            if (trigger == null || actual == null)
            {
                return false;
            }
            if (trigger != null)
            {
                switch (trigger)
                {
                    case Constants.ErrorPolicy.NONE:
                        // NONE breaks out and returns false below, so it never raises.
                        break; //fake option to avoid raising exception at all
                    case Constants.ErrorPolicy.RELAXED:
                        return false;
                    case Constants.ErrorPolicy.NORMAL:
                        // A trigger fires when the active policy is at least as strict, with
                        // strictness ordered NORMAL, then PEDANTIC, then STRICT. For example, a
                        // PEDANTIC trigger fires under STRICT or PEDANTIC but not under NORMAL.
                        return actual == Constants.ErrorPolicy.STRICT ||
                               actual == Constants.ErrorPolicy.PEDANTIC ||
                               actual == Constants.ErrorPolicy.NORMAL;
                    case Constants.ErrorPolicy.PEDANTIC:
                        return actual == Constants.ErrorPolicy.STRICT ||
                               actual == Constants.ErrorPolicy.PEDANTIC;
                    case Constants.ErrorPolicy.STRICT:
                        return actual == Constants.ErrorPolicy.STRICT;
                    default:
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// Generic method to handle logging, useful for various generator components.
        /// </summary>
        /// <param name="level">LOG_USAGE, LOG_FATAL, LOG_ERROR, LOG_WARN, LOG_INFO, LOG_PARSE, LOG_DEBUG, LOG_TRACE, LOG_FONTS, or LOG_CSS</param>
        /// <param name="actual">Constants.ErrorPolicy active at the present moment</param>
        /// <param name="trigger">Constants.ErrorPolicy at which the exception will be forced</param>
        /// <param name="msg">a message for logger</param>
        /// <exception cref="global::System.IO.IOException">if triggered by the policies</exception>
        public void Log(int level, Constants.ErrorPolicy? actual,
                        Constants.ErrorPolicy? trigger, string msg)
        {
            // The policy check comes before the level filter, so an exception is raised even when
            // this level is not being logged, and the message is then not printed.
            if (ShouldForceException(actual, trigger))
            {
                throw new global::System.IO.IOException(msg);
            }
            
            // This tests flags, so a message prints if its bit is in debugLevel. LOG_ALL (-1) has
            // every bit set.
            if ((level & debugLevel) > 0)
            {
                if (componentName == null)
                {
                    componentName = JClass.GetSimpleName(this.GetType());
                    // The name is cut to 15 characters to keep log columns aligned.
                    if (JString.Length(componentName) > 15)
                    {
                        componentName = componentName.Substring(0, 15);
                    }
                }
                PrintLog(level, debugLevel, componentName, msg);
            }
        }

        /// <summary>
        /// Generic method to handle logging, useful for various generator components,
        /// without error policy checks.
        /// </summary>
        /// <param name="level">LOG_USAGE, LOG_FATAL, LOG_ERROR, LOG_WARN, LOG_INFO, LOG_PARSE, LOG_DEBUG, LOG_TRACE, LOG_FONTS, or LOG_CSS</param>
        /// <param name="msg">a message for logger</param>
        public void Log2(int level, string msg)
        {
            if ((level & debugLevel) > 0)
            {
                if (componentName == null)
                {
                    componentName = JClass.GetSimpleName(this.GetType());
                    if (JString.Length(componentName) > 15)
                    {
                        componentName = componentName.Substring(0, 15);
                    }
                }
                PrintLog(level, debugLevel, componentName, msg);
            }
        }

        /// <summary>Logging</summary>
        /// <param name="level">the level of the message</param>
        /// <param name="debugLevel">the active log flags</param>
        /// <param name="componentName">the name of the component to log</param>
        /// <param name="msg">a message for log</param>
        public static void PrintLog(int level, int debugLevel,
                                    string componentName, string msg)
        {
            if ((level & debugLevel) > 0)
            {
                string lvl = string.Empty;
                // This matches exact single flags only; a level with several bits falls to the
                // default label. LOG_USAGE prints with the TRACE label.
                switch (level)
                {
                    case LOG_USAGE:
                        lvl = Res.TRACE;
                        break;
                    case LOG_WARN:
                        lvl = Res.WARN;
                        break;
                    case LOG_ERROR:
                        lvl = Res.ERROR;
                        break;
                    case LOG_FATAL:
                        lvl = Res.FATAL;
                        break;
                    case LOG_INFO:
                        lvl = Res.INFO;
                        break;
                    case LOG_PARSE:
                        lvl = Res.PARSE;
                        break;
                    case LOG_CACHE:
                        lvl = Res.CACHE;
                        break;
                    case LOG_DEBUG:
                        lvl = Res.DEBUG;
                        break;
                    case LOG_TRACE:
                        lvl = Res.TRACE;
                        break;
                    case LOG_FONTS:
                        lvl = Res.FONTS;
                        break;
                    default:
                        lvl = Res.INDEFINITE;
                        break;
                }
                JSystem.out_.Println(lvl + Res.fourblanks + componentName + Res.aroundColon + msg);
            }
        }
    }
}
