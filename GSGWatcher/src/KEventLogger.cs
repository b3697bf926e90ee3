using System;
using System.Diagnostics;
using System.IO;

namespace GSGWatcher
{
    /// <summary>
    /// Writes time-stamped lines to a log file. A file that has grown past FileSizeInKb is
    /// moved to .1 (the older backups one number up) before the next line, and only
    /// NoOfBackups backups are kept.
    /// </summary>
    public class KEventLogger
    {
        public const int INFORMATION = 0;
        public const int ERROR = 1;

        private const string EventSource = "GSGWatcher";

        private readonly string m_strPath;
        private readonly object m_objLock = new object();

        public KEventLogger(string strPath)
        {
            m_strPath = strPath;
            FileSizeInKb = 1024;
            NoOfBackups = 1;
        }

        public int FileSizeInKb { get; set; }

        public int NoOfBackups { get; set; }

        /// <summary>
        /// Appends the line; with bEventLog set it also goes to the event log.
        /// </summary>
        public void fnLog(string strText, int nLevel, bool bEventLog)
        {
            lock (m_objLock)
            {
                try
                {
                    fnRotate();
                    string strLine = String.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}{3}", DateTime.Now,
                        nLevel == ERROR ? "ERROR" : "INFO", strText, Environment.NewLine);
                    File.AppendAllText(m_strPath, strLine);
                }
                catch (Exception ex)
                {
                    LogEventStatic("Could not write to " + m_strPath + " : " + ex.Message, ERROR);
                }
            }
            if (bEventLog)
            {
                LogEventStatic(strText, nLevel);
            }
        }

        private void fnRotate()
        {
            FileInfo objFile = new FileInfo(m_strPath);
            if (!objFile.Exists || objFile.Length < (long)FileSizeInKb * 1024)
            {
                return;
            }
            if (NoOfBackups < 1)
            {
                File.Delete(m_strPath);
                return;
            }
            string strOldest = m_strPath + "." + NoOfBackups;
            if (File.Exists(strOldest))
            {
                File.Delete(strOldest);
            }
            for (int i = NoOfBackups - 1; i >= 1; i--)
            {
                string strBackup = m_strPath + "." + i;
                if (File.Exists(strBackup))
                {
                    File.Move(strBackup, m_strPath + "." + (i + 1));
                }
            }
            File.Move(m_strPath, m_strPath + ".1");
        }

        /// <summary>
        /// Writes an entry to the Windows event log under the GSGWatcher source; a failure to
        /// log is dropped.
        /// </summary>
        public static void LogEventStatic(string strText, int nLevel)
        {
            try
            {
                if (!EventLog.SourceExists(EventSource))
                {
                    EventLog.CreateEventSource(EventSource, "Application");
                }
                EventLog.WriteEntry(EventSource, strText,
                    nLevel == ERROR ? EventLogEntryType.Error : EventLogEntryType.Information);
            }
            catch (Exception)
            {
            }
        }
    }
}
