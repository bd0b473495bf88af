/*
 * Appends timestamped messages, each followed by a blank line, to ImportPptx.log in the
 * application base directory. LogEx flattens an exception chain into one message and hands it to
 * Log.
 */
using System;
using System.Text;
using System.IO;

namespace ImportPptx
{
    class AppLogger
    {
        public static void Log(String msg)
        {
            string logDir = AppDomain.CurrentDomain.BaseDirectory;
            if (!Directory.Exists(logDir))
            {
                Directory.CreateDirectory(logDir);
            }

            // The name is joined by plain concatenation, so the path depends on BaseDirectory
            // ending with a separator.
            string logFile = logDir + "ImportPptx.log";
            if (File.Exists(logFile))
            {
                FileInfo fi = new FileInfo(logFile);
                // Past 102,400 bytes the log is deleted rather than rotated, so the next write
                // starts a new file.
                if (fi.Length > 100 * 1024)//100k
                {
                    fi.Delete();
                }
            }
            StreamWriter sw = new StreamWriter(logFile, true, System.Text.Encoding.Default);
            sw.WriteLine(DateTime.Now.ToString() + " " + msg);
            sw.WriteLine();
            sw.Flush();
            sw.Close();
        }

        public static void LogEx(String msg, Exception ex)
        {
            msg += " (Exception)";
            // Walks from the outer exception inward. For example, an IOException wrapping a
            // COMException adds two " -> [type] message" segments, outermost first.
            while (ex != null)
            {
                msg += " -> [" + ex.GetType() + "] " + ex.Message;
                ex = ex.InnerException;
            }
            AppLogger.Log(msg);
        }
    }
}
