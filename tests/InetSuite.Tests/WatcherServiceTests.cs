/*
 * Exercises the GSG watcher service end to end. Each test writes the XML settings file, runs one
 * watcher cycle on its background worker until a marker line appears in the log, stops the worker
 * and checks the log text. Gateway ports are either held open by local SmtpServer instances or
 * left closed, so that the watcher starts the gateway service through the service control manager.
 * Other cases make the settings invalid or delete them to reach the error paths. A separate test
 * drives the size-based rotation of KEventLogger in a temp file.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using GSGWatcher;
using PelsaLio.InetSuite;
using Xunit;

namespace InetSuite.Tests
{
    /// <summary>
    /// Runs the watcher's check cycle as the service does, against a settings file and gateway
    /// ports on 127.0.0.1. The tests share the log and settings file beside the exe, so they run
    /// one after the other in this class.
    /// </summary>
    public class WatcherServiceTests
    {
        private static readonly string BaseDir = Utility.fnGetAppBasePath();
        /// <summary>
        /// RunCycle deletes this file first, so each cycle's log starts empty and a marker from an
        /// earlier cycle cannot satisfy the wait.
        /// </summary>
        private static readonly string LogPath = Path.Combine(BaseDir, "GSGWatcher.Log");

        private static void WriteSettings(string outEnabled, int outPort, string inEnabled, int inPort)
        {
            File.WriteAllText(Path.Combine(BaseDir, Constants.CONFIG_FILE),
                "<GSGSettings><OutgoingSettings><IsEnabled>" + outEnabled + "</IsEnabled><BindingIP>127.0.0.1</BindingIP>" +
                "<OutgoingPort>" + outPort + "</OutgoingPort><EnterpriseServerTLS>None</EnterpriseServerTLS></OutgoingSettings>" +
                "<IncomingSettings><IsEnabled>" + inEnabled + "</IsEnabled><BindingIP>127.0.0.1</BindingIP>" +
                "<IncomingPort>" + inPort + "</IncomingPort><EnterpriseServerTLS>None</EnterpriseServerTLS></IncomingSettings></GSGSettings>");
        }

        /// <summary>
        /// Starts the service's worker and polls the log every 200 ms, for up to 30 s, until
        /// waitFor appears. It then runs the protected ServiceBase.OnStop by reflection and waits
        /// up to 10 s for the private worker to go idle. It returns the last snapshot it read, so
        /// lines written during the stop are not in it. If the marker never appears, the snapshot
        /// is still returned and the caller's asserts fail.
        /// </summary>
        private static string RunCycle(string waitFor)
        {
            File.Delete(LogPath);
            GSGWatcherService service = new GSGWatcherService();
            service.StartThread();
            DateTime end = DateTime.Now.AddSeconds(30);
            string log = string.Empty;
            while (DateTime.Now < end && !log.Contains(waitFor))
            {
                Thread.Sleep(200);
                log = File.Exists(LogPath) ? File.ReadAllText(LogPath) : string.Empty;
            }
            typeof(ServiceBase).GetMethod("OnStop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);
            BackgroundWorker worker = (BackgroundWorker)typeof(GSGWatcherService)
                .GetField("threadForWathing", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service);
            // The stop ends the loop without one more check and its wait of a whole period.
            DateTime stopped = DateTime.Now.AddSeconds(10);
            while (worker.IsBusy && DateTime.Now < stopped)
            {
                Thread.Sleep(100);
            }
            // A worker still busy after 10 s fails the test here, instead of leaving a thread
            // running into the next cycle.
            Assert.False(worker.IsBusy);
            return log;
        }

        /// <summary>
        /// Binds an SmtpServer on the given port so the watcher's port check finds a listener
        /// there. The caller owns the server and disposes it.
        /// </summary>
        private static SmtpServer Listen(int port)
        {
            SmtpServer server = new SmtpServer();
            server.LocalBinding = "127.0.0.1";
            server.Port = port;
            server.Start();
            return server;
        }

        [Fact]
        public void CyclesFindTheGatewayUpOrRestartItOrSkipWhatIsOff()
        {
            int outPort = LineClient.FreePort();
            int inPort = LineClient.FreePort();
            WriteSettings("1", outPort, "1", inPort);
            // Both ports are held open for this cycle, so the watcher is expected to report both
            // paths running and restart nothing.
            using (Listen(outPort))
            using (Listen(inPort))
            {
                string log = RunCycle("GSG running on right port for outgoing");
                Assert.Contains("Starting watcher thread", log);
                Assert.Contains("GSG running on right port for incomoing. No need to restart it.", log);
                Assert.DoesNotContain("Restarting GSG.", log);
                // The file is read again because OnStop writes the stop message after RunCycle
                // took its snapshot.
                Assert.Contains("Stopping watcher service", File.ReadAllText(LogPath));
            }

            // The listeners are already disposed here, and with both flags set to 0 the watcher is
            // expected to skip both checks rather than restart anything.
            WriteSettings("0", outPort, "0", inPort);
            string offLog = RunCycle("Incoming path is not enabled");
            Assert.Contains("Outoing path is not enabled for GSG so not checking.", offLog);
            Assert.DoesNotContain("Restarting GSG.", offLog);

            // An outgoing flag of "x" is expected to make the loop throw, and the watcher is
            // expected to log the exception.
            WriteSettings("x", outPort, "0", inPort);
            Assert.Contains("Exception in loop", RunCycle("Exception in loop"));

            // With no settings file, the cycle is expected to log that the configuration file does
            // not exist.
            File.Delete(Path.Combine(BaseDir, Constants.CONFIG_FILE));
            string missing = RunCycle("does not exist");
            Assert.Contains("The configuration file", missing);
        }

        [Fact]
        public void CycleRestartsAStoppedGatewayThroughTheControlManager()
        {
            int outPort = LineClient.FreePort();
            int inPort = LineClient.FreePort();
            WriteSettings("1", outPort, "1", inPort);
            // Nothing listens on the two fresh ports, so the watcher should find the gateway down
            // and start it through this service. The test relies on that service being installed
            // and controllable.
            GSGWatcher.ServiceController gateway = new GSGWatcher.ServiceController("QuatefenSecureGateway");
            try
            {
                string log = RunCycle("Starting GSG done !");
                Assert.Contains("GSG is not running, need to restart.", log);
                Assert.Contains("Starting GSG done !", log);
                Assert.Equal(ServiceControllerStatus.Running, gateway.Status);
                // The connection is retried because the gateway's listener may not accept at once.
                // Its first line is expected to be a 220 greeting.
                using (LineClient client = ConnectWithRetry(outPort))
                {
                    Assert.StartsWith("220", client.Reply());
                }
            }
            finally
            {
                // Stopping in finally leaves the gateway stopped even when an assert fails. The
                // wait for Stopped lasts at most 10 s.
                gateway.Stop();
                gateway.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(10));
            }
        }

        /// <summary>
        /// Tries to connect up to 52 times, sleeping 100 ms after each SocketException. On the
        /// failure where i is 51 it rethrows, after about 5.1 s of sleeping in total.
        /// </summary>
        private static LineClient ConnectWithRetry(int port)
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    return new LineClient(port);
                }
                catch (System.Net.Sockets.SocketException)
                {
                    if (i > 50)
                    {
                        throw;
                    }
                    Thread.Sleep(100);
                }
            }
        }

        [Fact]
        public void LoggerRotatesByFileSizeAndKeepsTheBackups()
        {
            // A GUID in the name keeps runs apart. The final loop deletes the log and its numbered
            // backups by matching this name as a prefix.
            string path = Path.Combine(Path.GetTempPath(), "rotate-" + Guid.NewGuid().ToString("N") + ".log");
            KEventLogger logger = new KEventLogger(path);
            // A 1 KB limit with entries of over 600 characters forces several rotations across
            // eight writes. With NoOfBackups set to 2, the test expects backups .1 and .2 but no
            // .3.
            logger.FileSizeInKb = 1;
            logger.NoOfBackups = 2;
            string line = new string('x', 600);
            for (int i = 0; i < 8; i++)
            {
                logger.fnLog(i + line, KEventLogger.INFORMATION, false);
            }
            Assert.True(File.Exists(path + ".1"));
            Assert.True(File.Exists(path + ".2"));
            Assert.False(File.Exists(path + ".3"));
            // After the last rotation the current file holds only the newest entries, so it stays
            // under 2 KB and contains entry 7. Backup .1 keeps the [INFO] tag.
            Assert.True(new FileInfo(path).Length < 2048);
            Assert.Contains("7" + line, File.ReadAllText(path));
            Assert.Contains("[INFO]", File.ReadAllText(path + ".1"));
            foreach (string file in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(path) + "*"))
            {
                File.Delete(file);
            }
        }
    }
}
