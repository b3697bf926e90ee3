// STAND-IN: the mail gateway service ("GSG", service name QuatefenSecureGateway) that the
// watcher guards. It reads the watcher's settings file beside it and listens with the library's
// own SmtpServer on the enabled outgoing and incoming address and port.
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using System.Xml;
using PelsaLio.InetSuite;

namespace QuatefenSecureGateway
{
    /// <summary>
    /// Each enabled section gets its own SmtpServer; both are stopped and cleared together in
    /// OnStop.
    /// </summary>
    public class GatewayService : ServiceBase
    {
        private readonly List<SmtpServer> m_lstServers = new List<SmtpServer>();

        public GatewayService()
        {
            ServiceName = "QuatefenSecureGateway";
        }

        protected override void OnStart(string[] args)
        {
            string strDir = Path.GetDirectoryName(typeof(GatewayService).Assembly.Location);
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(strDir, "GSGSettings.xml"));
            fnListen(doc, "OutgoingSettings", "OutgoingPort");
            fnListen(doc, "IncomingSettings", "IncomingPort");
        }

        private void fnListen(XmlDocument doc, string strSection, string strPortKey)
        {
            // A section without IsEnabled, or with any value but "1", starts no listener.
            XmlNode objEnabled = doc.SelectSingleNode("//" + strSection + "//IsEnabled");
            if (objEnabled == null || objEnabled.InnerText.Trim() != "1")
            {
                return;
            }
            XmlNode objIP = doc.SelectSingleNode("//" + strSection + "//BindingIP");
            XmlNode objPort = doc.SelectSingleNode("//" + strSection + "//" + strPortKey);
            SmtpServer objServer = new SmtpServer();
            objServer.LocalBinding = objIP == null ? "" : objIP.InnerText.Trim();
            // A missing port key falls back to 465; a value that is not a number makes Convert
            // throw and stops OnStart.
            objServer.Port = objPort == null ? 465 : Convert.ToInt32(objPort.InnerText.Trim());
            objServer.UseAuth = false;
            objServer.Start();
            m_lstServers.Add(objServer);
        }

        protected override void OnStop()
        {
            foreach (SmtpServer objServer in m_lstServers)
            {
                objServer.Stop();
            }
            m_lstServers.Clear();
        }

        static void Main()
        {
            ServiceBase.Run(new ServiceBase[] { new GatewayService() });
        }
    }
}
