/*
 * Runs as a Windows service whose background worker, every nFrequency seconds, reads an XML
 * configuration file and checks whether the gateway service holds its configured outgoing and
 * incoming SMTP endpoints, and restarts that service when a check fails. The outgoing path first
 * opens a client connection to the configured IP and port, then tries to bind a server there; the
 * incoming path only tries the bind. An address-in-use error from the bind counts as healthy.
 * OnStart creates the logger and starts the worker, and OnStop sets the stop flag and signals the
 * shared event that ends the wait between passes.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Configuration;
using System.Net.Cache;
using System.Threading;
using System.Security.Cryptography;
using System.IO;
using System.Xml;
using System.Net.NetworkInformation;
using PelsaLio.InetSuite;
using System.ComponentModel;

namespace GSGWatcher
{
    public class GSGWatcherService : ServiceBase
    {
        // Winsock "address already in use"
        private const int WSAEADDRINUSE = 10048;

        /// <summary>
        /// Created in StartThread and used by the worker and by OnStop, so StartThread must run
        /// before either of them logs.
        /// </summary>
        private KEventLogger m_objEventLogger = null;
        /// <summary>
        /// Runs threadForWathing_DoWork on a thread-pool thread; the handler is attached in
        /// StartThread.
        /// </summary>
        BackgroundWorker threadForWathing = new BackgroundWorker();
        /// <summary>
        /// Set by OnStop and checked at the top of each loop pass, so the loop exits at the next
        /// check after it becomes true.
        /// </summary>
        private bool m_bStop = false;
        /// <summary>
        /// Signalled by OnStop to cut short the wait between passes; as an auto-reset event, one
        /// wait consumes each signal.
        /// </summary>
        AutoResetEvent shutDownEvent = new AutoResetEvent(false);
        /// <summary>
        /// Seconds between passes, 60 unless the service_url setting parses as an integer; the wait
        /// multiplies it by 1000, so values above 2147483 do not fit in an int.
        /// </summary>
        int nFrequency = 60;
        public GSGWatcherService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // Returns as soon as the worker is started, so the start completes without waiting for
            // the first check.
            StartThread();
        }

        public void StartThread()
        {
            string strTemp = Utility.fnGetAppBasePath() + "\\" + "GSGWatcher.Log";
            // The logger has to exist before the worker starts, because every branch of the loop
            // logs through it.
            m_objEventLogger = new KEventLogger(strTemp);
            m_objEventLogger.FileSizeInKb = 2048;
            m_objEventLogger.NoOfBackups = 2;

            m_objEventLogger.fnLog("******************** Starting watcher thread *********************", KEventLogger.INFORMATION, false);

            // The text under the service_url key is taken as the interval in seconds; a missing or
            // empty value keeps 60, and text Convert.ToInt32 rejects, such as "abc" or
            // "9999999999", is swallowed and also keeps 60.
            string strFreq = System.Configuration.ConfigurationManager.AppSettings["service_url"];
            if (!String.IsNullOrEmpty(strFreq))
            {
                try
                {
                    nFrequency = Convert.ToInt32(strFreq);
                }
                catch (Exception)
                {

                }

            }
            // The handler is attached before RunWorkerAsync so that the first run already invokes
            // it.
            threadForWathing.DoWork += new DoWorkEventHandler(threadForWathing_DoWork);
            threadForWathing.RunWorkerAsync();
        }

        /// <summary>
        /// Each pass rereads the configuration and checks both paths. bErrorLogged, nErrType and
        /// nErrTypeIn suppress repeated log lines: a message is written only when its code differs
        /// from the one last stored. For example, the first pass that finds the outgoing port in
        /// use logs and stores 2, and later identical passes skip the line until a restart pass
        /// resets nErrType to -1.
        /// </summary>
        private void threadForWathing_DoWork(object sender, DoWorkEventArgs e)
        {
            // Anything that escapes the per-pass catch ends the loop and the worker without a log
            // entry.
            try
            {
                // Once any message has been logged this stays true, so from then on only the
                // stored code decides whether a message is repeated.
                bool bErrorLogged = false;
                // Code of the last logged outgoing or general message: 1 missing config, 2
                // outgoing port in use, 3 other socket error, 4 exception, 6 outgoing disabled, -1
                // after a restart was flagged.
                int nErrType = 0;
                // Incoming counterpart: 21 in use, 31 other socket error, 41 exception, 5
                // disabled, -1 after a restart was flagged.
                int nErrTypeIn = 0;

                while (!m_bStop)
                {
                    try
                    {
                        SmtpServer objSMTPServer = null;
                        SmtpServer objSMTPServerIn = null;
                        // Both server objects are created fresh on each pass, so settings from one
                        // pass do not carry into the next.
                        objSMTPServerIn = new SmtpServer();
                        objSMTPServer = new SmtpServer();



                        string strConfigFile = Utility.fnGetAppBasePath() + "\\" + Constants.CONFIG_FILE;

                        if (File.Exists(strConfigFile))
                        {
                            // FileShare.ReadWrite lets the file be read while another process
                            // holds it open for writing.
                            FileStream objFS = new FileStream(strConfigFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                            StreamReader objSR = new StreamReader(objFS);
                            // The whole text is kept and handed to fnGetStringValue, which parses
                            // it again for every key it looks up.
                            string strXMLData = objSR.ReadToEnd();
                            objSR.Close();


                            
                            //Check outgoing path
                            bool bChangeOutG = false;
                            bool bChangeIn = false;

                            int nOutgoigEnable = 0;
                            // Only the value 1 enables the check. A missing key gives 0, and
                            // non-numeric text throws from Convert.ToInt32 into the loop-level
                            // catch, which skips the rest of this pass.
                            string strOGEn = fnGetStringValue(strXMLData, Constants.OUTGOING_SETTINGS, Constants.IS_ENABLED);
                            if (!String.IsNullOrEmpty(strOGEn))
                            {
                                nOutgoigEnable = Convert.ToInt32(strOGEn);
                            }

                            if (nOutgoigEnable == 1)
                            {
                                // Falls back to Constants.SMTP_SSL_PORT when the port key is
                                // missing or empty.
                                int nPort = Constants.SMTP_SSL_PORT;
                                string strPort = fnGetStringValue(strXMLData, Constants.OUTGOING_SETTINGS, Constants.OUTGOING_PORT);
                                if (!String.IsNullOrEmpty(strPort))
                                {
                                    nPort = Convert.ToInt32(strPort);
                                }

                                objSMTPServer.Port = nPort;

                                // fnGetStringValue returns an empty string, not null, for an
                                // absent key, so Length needs no null check; an empty IP is
                                // logged, but both probes still run with it.
                                string strOIP = fnGetStringValue(strXMLData, Constants.OUTGOING_SETTINGS, Constants.BINDING_IP);
                                if (strOIP.Length > 0)
                                {
                                    objSMTPServer.LocalBinding = strOIP;
                                }
                                else
                                {
                                    m_objEventLogger.fnLog("Could not get binding IP from configuration", KEventLogger.ERROR, false);
                                }

                                //Handle TLS Mode
                                ServerTlsMode nSTLsMode = ServerTlsMode.None;
                                string strTLS = fnGetStringValue(strXMLData, Constants.OUTGOING_SETTINGS, Constants.ENTERPRISE_SERVER_TLS);
                                // When the text is "None", the switch is skipped and UseTls keeps
                                // the value the new server object starts with; unrecognised text
                                // maps to None.
                                if (!strTLS.Equals("None"))
                                {
                                    switch (strTLS)
                                    {
                                        case "ExplicitAllow":
                                            nSTLsMode = ServerTlsMode.ExplicitAllow;
                                            break;
                                        case "ExplicitRequire":
                                            nSTLsMode = ServerTlsMode.ExplicitRequire;
                                            break;
                                        case "Implicit":
                                            nSTLsMode = ServerTlsMode.Implicit;
                                            break;
                                        default:
                                            nSTLsMode = ServerTlsMode.None;
                                            break;
                                    }

                                    objSMTPServer.UseTls = nSTLsMode;
                                }

                                // Certificate validation is relaxed only when a TLS mode is in
                                // effect.
                                if (objSMTPServer.UseTls != ServerTlsMode.None)
                                {
                                    objSMTPServer.TlsFlags = PelsaLio.InetSuite.Sspi.TlsFlags.IgnoreInvalidCertificate;  // ssl config
                                }

                                try
                                {
                                    // First probe: a client connection to the same IP and port,
                                    // with no credentials, so only the connection is tested. The
                                    // server TLS mode is cast to ClientTlsMode by its underlying
                                    // integer value, so the two enums' members must line up.
                                    bool bMail = fnSendPlainMail(strOIP, nPort, (ClientTlsMode)nSTLsMode, "", "");
                                    // A failed connection means nothing answers on the endpoint,
                                    // so the bind probe below is skipped and the path is marked
                                    // for restart.
                                    if (!bMail)
                                    {
                                        m_objEventLogger.fnLog("GSG is not running, need to restart.", KEventLogger.INFORMATION, false);
                                        bChangeOutG = true;
                                    }

                                    // Second probe: the connection worked, so a server is bound to
                                    // the same endpoint. If the bind succeeds, the endpoint was
                                    // free and the gateway is treated as not bound to this exact
                                    // IP and port, which flags a restart. An address-in-use
                                    // failure lands in the catch and counts as healthy.
                                    if (!bChangeOutG)
                                    {
                                        objSMTPServer.Start();
                                        objSMTPServer.Stop();
                                        objSMTPServer.Dispose();

                                        // Reset so that the next result is logged again even when
                                        // its code matches the one logged before this restart.
                                        nErrType = -1;

                                        m_objEventLogger.fnLog("GSG not bound to right ip and port for outgoing, need to restart.", KEventLogger.INFORMATION, false);

                                        // A two-second pause after releasing the test listener,
                                        // before the restart step further down.
                                        Thread.Sleep(2000);
                                        bChangeOutG = true;
                                    }

                                }
                                catch (SocketError soex)
                                {
                                    // Address in use is the healthy outcome, because the gateway
                                    // already owns this IP and port.
                                    if (soex.ErrorCode == WSAEADDRINUSE)
                                    {
                                        if ((!bErrorLogged) || (nErrType != 2))
                                        {
                                            m_objEventLogger.fnLog("GSG running on right port for outgoing. No need to restart it.", KEventLogger.INFORMATION, false);
                                            bErrorLogged = true;
                                            nErrType = 2;
                                        }                                        
                                    }
                                    else
                                    {                                        
                                        if ((!bErrorLogged) || (nErrType != 3))
                                        {
                                            m_objEventLogger.fnLog("Could not bind to specified address on outgoing because of error  : " + soex.Message, KEventLogger.ERROR, false);
                                            bErrorLogged = true;
                                            nErrType = 3;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if ((!bErrorLogged) || (nErrType != 4))
                                    {
                                        m_objEventLogger.fnLog("Exception while binding, exception : " + ex.Message, KEventLogger.ERROR, false);
                                        bErrorLogged = true;
                                        nErrType = 4;
                                    }
                                }
                            }
                            else
                            {
                                if ((!bErrorLogged) || (nErrType != 6))
                                {
                                    m_objEventLogger.fnLog("Outoing path is not enabled for GSG so not checking.", KEventLogger.INFORMATION, false);
                                    bErrorLogged = true;
                                    nErrType = 6;
                                }
                            }

                            //Check For Incoming  -------------- Port
                            int nInEnable = 0;
                            // Same enable rule as the outgoing path: only the value 1 runs the
                            // check.
                            string strINen = fnGetStringValue(strXMLData, Constants.INCOMING_SETTINGS, Constants.IS_ENABLED);
                            if (!String.IsNullOrEmpty(strINen))
                            {
                                nInEnable = Convert.ToInt32(strINen);
                            }

                            if (nInEnable == 1)
                            {
                                string strIP = fnGetStringValue(strXMLData, Constants.INCOMING_SETTINGS, Constants.BINDING_IP);

                                string strTLS = fnGetStringValue(strXMLData, Constants.INCOMING_SETTINGS, Constants.ENTERPRISE_SERVER_TLS);
                                
                                int nPortIn = Constants.SMTP_SSL_PORT;
                                string strPortIn = fnGetStringValue(strXMLData, Constants.INCOMING_SETTINGS, Constants.INCOMING_PORT);
                                if (!String.IsNullOrEmpty(strPortIn))
                                {
                                    nPortIn = Convert.ToInt32(strPortIn);
                                }

                                // An empty IP from a missing key is assigned as it is, without the
                                // warning the outgoing path logs.
                                objSMTPServerIn.LocalBinding = strIP;
                                objSMTPServerIn.Port = nPortIn;

                                //Handle TLS Mode
                                ServerTlsMode nSTLsModeIn = ServerTlsMode.None;
                                String strTLSIn = fnGetStringValue(strXMLData, Constants.INCOMING_SETTINGS, Constants.ENTERPRISE_SERVER_TLS);
                                // strTLS and strTLSIn are read from the same key, so they hold the
                                // same text; "None" leaves UseTls at the object's starting value,
                                // and unknown text maps to None.
                                if (!strTLS.Equals("None"))
                                {
                                    switch (strTLSIn)
                                    {
                                        case "ExplicitAllow":
                                            nSTLsModeIn = ServerTlsMode.ExplicitAllow;
                                            break;
                                        case "ExplicitRequire":
                                            nSTLsModeIn = ServerTlsMode.ExplicitRequire;
                                            break;
                                        case "Implicit":
                                            nSTLsModeIn = ServerTlsMode.Implicit;
                                            break;
                                        default:
                                            nSTLsModeIn = ServerTlsMode.None;
                                            break;
                                    }
                                    objSMTPServerIn.UseTls = nSTLsModeIn;
                                }

                                if (objSMTPServerIn.UseTls != ServerTlsMode.None)
                                {
                                    objSMTPServerIn.TlsFlags = PelsaLio.InetSuite.Sspi.TlsFlags.IgnoreInvalidCertificate;  // ssl config
                                }

                                // Only the bind probe runs for the incoming path. Success means
                                // the endpoint was free and the gateway needs a restart; address
                                // in use means the gateway holds the port.
                                try
                                {
                                    objSMTPServerIn.Start();
                                    objSMTPServerIn.Stop();
                                    objSMTPServerIn.Dispose();

                                    // Reset for the same reason as nErrType on the outgoing path,
                                    // so the next incoming result is logged afresh.
                                    nErrTypeIn = -1;

                                    m_objEventLogger.fnLog("GSG not bound to right ip and port for incoming, need to restart.", KEventLogger.INFORMATION, false);

                                    Thread.Sleep(2000);
                                    bChangeIn = true;
                                }
                                catch (SocketError soex)
                                {
                                    if (soex.ErrorCode == WSAEADDRINUSE)
                                    {
                                        if ((!bErrorLogged) || (nErrTypeIn != 21))
                                        {
                                            m_objEventLogger.fnLog("GSG running on right port for incomoing. No need to restart it.", KEventLogger.INFORMATION, false);
                                            bErrorLogged = true;
                                            nErrTypeIn = 21;
                                        }
                                    }
                                    else
                                    {
                                        if ((!bErrorLogged) || (nErrTypeIn != 31))
                                        {
                                            m_objEventLogger.fnLog("Could not bind to specified address on incoming because of error  : " + soex.Message, KEventLogger.ERROR, false);
                                            bErrorLogged = true;
                                            nErrTypeIn = 31;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if ((!bErrorLogged) || (nErrTypeIn != 41))
                                    {
                                        m_objEventLogger.fnLog("Exception while binding incoming, exception : " + ex.Message, KEventLogger.ERROR, false);
                                        bErrorLogged = true;
                                        nErrTypeIn = 41;
                                    }
                                }
                            }
                            else
                            {
                                if ((!bErrorLogged) || (nErrTypeIn != 5))
                                {
                                    m_objEventLogger.fnLog("Incoming path is not enabled for GSG so not checking.", KEventLogger.INFORMATION, false);
                                    bErrorLogged = true;
                                    nErrTypeIn = 5;
                                }
                            }

                            //Either path is not ok, need to restart the service.
                            if (bChangeIn || bChangeOutG)
                            {
                                // Runs once per pass even when both paths failed. The gateway is
                                // stopped and then started only if the stop succeeded, and each
                                // step waits up to 5000 ms.
                                m_objEventLogger.fnLog("Restarting GSG.", KEventLogger.INFORMATION, false);
                                m_objEventLogger.fnLog("Stopping first.", KEventLogger.INFORMATION, false);

                                string strErr = "";
                                // If the stop or start fails, the next pass repeats the checks
                                // and, when they still fail, tries the restart again.
                                bool bStop = StopService("QuatefenSecureGateway", 5000, ref strErr);
                                if (bStop)
                                {
                                    m_objEventLogger.fnLog("Starting......", KEventLogger.INFORMATION, false);
                                    bool bStart = StartService("QuatefenSecureGateway", 5000, ref strErr);
                                    if (bStart)
                                    {
                                        m_objEventLogger.fnLog("Starting GSG done !", KEventLogger.INFORMATION, false);
                                    }
                                    else
                                    {
                                        m_objEventLogger.fnLog("Failed to start GSG, err : " + strErr, KEventLogger.ERROR, false);
                                    }
                                }
                                else
                                {
                                    m_objEventLogger.fnLog("Failed to stop GSG, error : " + strErr, KEventLogger.ERROR, false);
                                }
                            }

                        }//Check for config file
                        else
                        {
                            // The missing-file message is logged once, until another code replaces
                            // nErrType.
                            if ((!bErrorLogged) || (nErrType != 1))
                            {
                                m_objEventLogger.fnLog("The configuration file " +
                                    strConfigFile + " does not exist.", KEventLogger.ERROR, false);
                                bErrorLogged = true;
                                nErrType = 1;
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // Catches format errors from the Convert.ToInt32 calls and any other
                        // failure in the pass. It shares code 4 with the outgoing bind catch, so
                        // each one suppresses a repeat of the other.
                        if ((!bErrorLogged) || (nErrType != 4))
                        {
                            m_objEventLogger.fnLog("Exception in loop, excp : " + ex.Message, KEventLogger.ERROR, false);
                            bErrorLogged = true;
                            nErrType = 4;
                        }

                        
                    }
                    // Waits nFrequency seconds, for example 60000 ms with the default, or returns
                    // early when OnStop sets the event, after which the loop condition sees
                    // m_bStop.
                    shutDownEvent.WaitOne(nFrequency * 1000);
                }
            }
            catch (Exception)
            {

                
            }
        }

        protected override void OnStop()
        {
            // The stop flag is set before the event, so the worker that the event wakes from its
            // wait between checks ends the loop instead of running one more check.
            m_bStop = true;
            shutDownEvent.Set();
            // The entry is written without waiting for the worker, which may still be inside a
            // pass.
            m_objEventLogger.fnLog("******************** Stopping watcher service *********************", KEventLogger.INFORMATION, false);
        }

        /// <summary>
        /// Builds a descendant XPath from the keys and returns the inner text of the first match.
        /// For example, "Top" and "Port" give //Top//Port, and a third level is added only when
        /// strSecondLevelKey is non-empty. A missing node and XML that fails to parse both yield an
        /// empty string; parse errors are also written through KEventLogger.LogEventStatic.
        /// </summary>
        public string fnGetStringValue(string strXMLData, string strTopLevelKey, string strFirstLevelKey, string strSecondLevelKey = "")
        {
            string strValue = "";

            try
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.LoadXml(strXMLData);

                string strPath = "//" + strTopLevelKey + "//" + strFirstLevelKey;
                if (strSecondLevelKey != null && strSecondLevelKey.Length > 0)
                {
                    strPath = strPath + "//" + strSecondLevelKey;
                }
                XmlNode path = doc.SelectSingleNode(strPath);
                if (path != null)
                {
                    strValue = path.InnerText;
                }

            }
            catch (Exception ex)
            {
                KEventLogger.LogEventStatic(ex.Message, KEventLogger.ERROR);
            }

            return strValue;
        }

        /// <summary>
        /// Opens and closes one SMTP client connection and reports whether both steps succeeded.
        /// Credentials are set only when they are non-empty, and any exception is logged and turns
        /// the result to false.
        /// </summary>
        private bool fnSendPlainMail(string strServerIP, int nPort, ClientTlsMode nTlsMode, string strUsername, string strPassword)
        {
            bool bMail = true;
            Smtp objSmtp = new Smtp();
            try
            {
                objSmtp.Server = strServerIP;
                objSmtp.Port = nPort;

                objSmtp.UseTls = nTlsMode;
                if (nTlsMode != ClientTlsMode.None)
                {
                    // Certificate problems are ignored whenever a TLS mode is used, matching the
                    // server probes.
                    objSmtp.TlsFlags = PelsaLio.InetSuite.Sspi.TlsFlags.IgnoreInvalidCertificate;
                }
                else
                {
                    objSmtp.TlsFlags = PelsaLio.InetSuite.Sspi.TlsFlags.None;
                }

                if (!String.IsNullOrEmpty(strUsername))
                {
                    objSmtp.UserName = strUsername;
                }

                if (!String.IsNullOrEmpty(strPassword))
                {
                    objSmtp.Password = strPassword;
                }

                objSmtp.Open();
                objSmtp.Close();
                // Cleared after a clean close, so the finally block closes only a connection left
                // open by an exception.
                objSmtp = null;

            }
            catch (Exception ex)
            {
                bMail = false;
                m_objEventLogger.fnLog("Exception in fn send mail in queue manager, error : " +
                    ex.Message, KEventLogger.ERROR, false);
                
            }
            finally
            {
                try
                {
                    if (objSmtp != null)
                    {
                        try
                        {
                            objSmtp.Close();
                        }
                        catch (Exception) { }
                    }
                }
                catch (Exception) { }
            }

            return bMail;
        }

        /// <summary>
        /// Asks the named service to stop and waits up to the timeout for Stopped. A service
        /// already Stopped or StopPending returns true at once without waiting, so a start that
        /// follows may still find it stopping. A wait that times out throws, which lands in the
        /// catch and returns false with the message in strErr.
        /// </summary>
        private bool StopService(string strServiceName, int timeoutMilliseconds, ref string strErr)
        {
            bool bStop = true;
            ServiceController service = new ServiceController(strServiceName);
            try
            {
                if ((service.Status != ServiceControllerStatus.Stopped) &&
                    (service.Status != ServiceControllerStatus.StopPending))
                {
                    TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                }
            }
            catch (Exception ex)
            {
                bStop = false;
                strErr = ex.Message;
                
            }
            finally
            {
                service = null;
            }

            return bStop;
        }

        /// <summary>
        /// Mirror of StopService: starts the service unless it is Running or StartPending, then
        /// waits up to the timeout for Running. Any exception from the status query, the start or a
        /// timed-out wait returns false with its message in strErr.
        /// </summary>
        private bool StartService(string strServiceName, int timeoutMilliseconds, ref string strErr)
        {
            bool bStart = true;
            ServiceController service = new ServiceController(strServiceName);
            try
            {
                if ((service.Status != ServiceControllerStatus.Running) &&
                    (service.Status != ServiceControllerStatus.StartPending))
                {
                    TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                    service.Start();
                    service.WaitForStatus(ServiceControllerStatus.Running, timeout);
                }
            }
            catch (Exception ex)
            {
                bStart = false;
                strErr = ex.Message;
            }
            finally
            {
                service = null;
            }

            return bStart;
        }



        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components is created in InitializeComponent, so it is non-null after construction.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;


        /// <summary>
        /// Sets the in-process ServiceName; the installer registers the service under its own name,
        /// GSGWatcher.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            // 
            // GSGWatcherService
            // 
            this.ServiceName = "Service1";
        }




    }
}
