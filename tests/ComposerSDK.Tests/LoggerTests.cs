/*
 * Tests for the shared Logger.Instance, which writes to one file per day, named yyyyMMdd.log, in a
 * Log folder under the base directory. One test checks that a level switched off writes nothing;
 * the other checks that Delete removes an older file and keeps today's.
 */
using System;
using System.IO;
using ComposerSDK.Log;
using Xunit;

namespace ComposerSDK.Tests
{
    public class LoggerTests
    {
        private static readonly string fFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");

        private static string Today()
        {
            return File.ReadAllText(Path.Combine(fFolder, DateTime.Now.ToString("yyyyMMdd") + ".log"));
        }

        [Fact]
        public void AWriteReachesTheDaysFileUnlessItsSwitchIsOff()
        {
            // Fresh GUID texts keep lines from earlier runs in the same day's file from matching.
            string tOn = Guid.NewGuid().ToString(), tOff = Guid.NewGuid().ToString();
            Logger.Instance.Write("test", tOn, LogLevel.Error);
            Logger.Instance.IsWarningEnabled = false;
            try
            {
                Logger.Instance.Write("test", tOff, LogLevel.Warning);
            }
            finally
            {
                // Restored in finally because Logger.Instance is shared across tests.
                Logger.Instance.IsWarningEnabled = true;
            }
            Assert.Contains("Error test " + tOn, Today());
            Assert.DoesNotContain(tOff, Today());
        }

        [Fact]
        public void DeleteRemovesFilesOlderThanTheDate()
        {
            Logger.Instance.Write("test", "today", LogLevel.Debug);
            string tOld = Path.Combine(fFolder, "20000101.log");
            File.WriteAllText(tOld, "old");
            // The file is old both by name and by write time; today's file, written above, must
            // survive.
            File.SetLastWriteTime(tOld, new DateTime(2000, 1, 1));
            Logger.Instance.Delete(DateTime.Today);
            Assert.False(File.Exists(tOld));
            Assert.Contains("today", Today());
        }
    }
}
