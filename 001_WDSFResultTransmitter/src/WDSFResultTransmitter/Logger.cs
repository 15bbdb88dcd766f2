using System;

namespace WDSFResultTransmitter
{
    /// <summary>
    /// The program's log: each line with its time and level is appended to File, in the user's
    /// temp folder, which the main window opens in notepad after sending.
    /// </summary>
    public class Logger
    {
        public enum Level
        {
            Info,
            Warning,
            Error
        }

        private static readonly Logger _instance = new Logger();

        public static Logger Instance
        {
            get { return _instance; }
        }

        public string File { get; private set; }

        private Logger()
        {
            File = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "WDSFResultTransmitter.log");
        }

        public void Log(Level level, string message)
        {
            System.IO.File.AppendAllText(File, string.Format("{0} {1}: {2}{3}", DateTime.Now, level, message, Environment.NewLine));
        }

        /// <summary>
        /// Logs the message and stack of the exception as an error, with those of its inner
        /// exception.
        /// </summary>
        public void Log(Exception ex)
        {
            string message = ex.Message + Environment.NewLine + ex.StackTrace;
            if (ex.InnerException != null)
                message += Environment.NewLine + "Inner exception: " + ex.InnerException.Message + Environment.NewLine + ex.InnerException.StackTrace;
            Log(Level.Error, message);
        }
    }
}
