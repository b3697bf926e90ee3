// STAND-IN: replaces the Windows service control manager's ServiceController, which Mono
// does not implement on Linux. It controls a service "<name>" as the mono-service process of
// <name>.exe beside the watcher, with the lock file <name>.lock (holding the process id) as its
// state. Compiled into the watcher only when not building on Windows.
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;

namespace GSGWatcher
{
    public class ServiceController
    {
        private readonly string m_strName;
        private readonly string m_strDir;

        public ServiceController(string name)
        {
            m_strName = name;
            m_strDir = Utility.fnGetAppBasePath();
            if (!File.Exists(ExePath))
            {
                throw new InvalidOperationException("Service " + name + " was not found on computer '.'.");
            }
        }

        private string ExePath
        {
            get { return Path.Combine(m_strDir, m_strName + ".exe"); }
        }

        private string LockPath
        {
            get { return Path.Combine(m_strDir, m_strName + ".lock"); }
        }

        private int ReadPid()
        {
            try
            {
                int pid;
                return int.TryParse(File.ReadAllText(LockPath).Trim(), out pid) ? pid : 0;
            }
            catch (IOException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Running while the process named in the lock file is alive.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                int pid = ReadPid();
                return (pid > 0 && Directory.Exists("/proc/" + pid)) ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            }
        }

        /// <summary>
        /// Sends SIGTERM, on which mono-service calls the service's OnStop.
        /// </summary>
        public void Stop()
        {
            int pid = ReadPid();
            if (pid > 0)
            {
                Process.Start(new ProcessStartInfo("kill", "-TERM " + pid) { UseShellExecute = false }).WaitForExit();
            }
        }

        public void Start()
        {
            if (File.Exists(LockPath) && Status == ServiceControllerStatus.Stopped)
            {
                File.Delete(LockPath);
            }
            ProcessStartInfo info = new ProcessStartInfo("mono-service",
                "-l:\"" + LockPath + "\" -d:\"" + m_strDir + "\" \"" + ExePath + "\"");
            info.UseShellExecute = false;
            Process.Start(info).WaitForExit();
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.Now > end)
                {
                    throw new System.ServiceProcess.TimeoutException("Time out has expired and the operation has not been completed.");
                }
                Thread.Sleep(100);
            }
        }
    }
}
