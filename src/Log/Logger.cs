/*
 * Appends timestamped log lines to one file per day in a Log folder under the application base
 * directory, and removes old files by last write time; one lock serializes writes and deletes
 * within the process.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Security.Permissions;

namespace ComposerSDK.Log
{
    public interface ILogger
    {
        bool IsInformationEnabled { get; set; }
        bool IsWarningEnabled { get; set; }
        bool IsErrorEnabled { get; set; }

        void Write(string source, string message, LogLevel level);
        void Delete(DateTime expiryDate);
    }

    public enum LogLevel
    {
        Debug,
        Information,
        Warning,
        Error
    }

    /// <summary>
    /// 日志：每次调用写一行（时间、级别、来源、消息）到程序目录下 Log 文件夹中的当日文件，多线程安全
    /// </summary>
    public class Logger : ILogger
    {
        public static readonly Logger Instance = new Logger();

        private readonly object fLock = new object();
        private readonly string fFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");

        public bool IsInformationEnabled { get; set; } = true;
        public bool IsWarningEnabled { get; set; } = true;
        public bool IsErrorEnabled { get; set; } = true;

        public void Write(string source, string message, LogLevel level)
        {
            // Only Information, Warning and Error can be switched off; Debug has no flag and is
            // always written.
            if ((level == LogLevel.Information && !IsInformationEnabled) || (level == LogLevel.Warning && !IsWarningEnabled) || (level == LogLevel.Error && !IsErrorEnabled))
                return;
            // The time is taken before waiting on the lock, so the file name and the line stamp
            // both reflect when Write was called.
            DateTime tNow = DateTime.Now;
            lock (fLock)
            {
                // Called on every write so logging still works if the folder was removed
                // meanwhile; it does nothing when the folder already exists.
                Directory.CreateDirectory(fFolder);
                File.AppendAllText(Path.Combine(fFolder, tNow.ToString("yyyyMMdd") + ".log"), tNow.ToString("yyyy-MM-dd HH:mm:ss.fff ") + level + " " + source + " " + message + Environment.NewLine, Encoding.UTF8);
            }
        }

        /// <summary>
        /// 删除最后写入时间早于 expiryDate 的日志文件
        /// </summary>
        public void Delete(DateTime expiryDate)
        {
            lock (fLock)
            {
                if (!Directory.Exists(fFolder)) return;
                foreach (string tFile in Directory.GetFiles(fFolder, "*.log"))
                {
                    // Ages files by last write time, not by the date in the file name, so a file
                    // appended to after the expiry date survives.
                    if (File.GetLastWriteTime(tFile) < expiryDate) File.Delete(tFile);
                }
            }
        }
    }
}
