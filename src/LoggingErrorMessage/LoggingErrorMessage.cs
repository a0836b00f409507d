using System;
using System.IO;

namespace LoggingErrorMessage
{
    public static class LoggingErrorMessage
    {
        // Appends one line to the day's error log in logPath, which ends with a directory separator.
        public static void WriteErrorLog(string logPath, string pageName, string functionName, string message)
        {
            // AppendAllText creates the file but not its folder; CreateDirectory does nothing when
            // the folder already exists.
            Directory.CreateDirectory(logPath);
            File.AppendAllText(logPath + "ErrorLog_" + DateTime.Now.ToString("yyyyMMdd") + ".txt",
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + pageName + "\t" + functionName + "\t" + message + Environment.NewLine);
        }
    }
}
