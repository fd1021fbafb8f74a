using System;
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

    /// <summary>
    /// ILogger has enable switches for Information, Warning and Error only; Debug has none.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Information,
        Warning,
        Error
    }
}
