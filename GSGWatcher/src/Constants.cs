namespace GSGWatcher
{
    /// <summary>
    /// The gateway's settings file and the XML element names the watcher reads from it.
    /// </summary>
    public static class Constants
    {
        public const string CONFIG_FILE = "GSGSettings.xml";

        public const string OUTGOING_SETTINGS = "OutgoingSettings";
        public const string INCOMING_SETTINGS = "IncomingSettings";
        public const string IS_ENABLED = "IsEnabled";
        public const string BINDING_IP = "BindingIP";
        public const string OUTGOING_PORT = "OutgoingPort";
        public const string INCOMING_PORT = "IncomingPort";
        public const string ENTERPRISE_SERVER_TLS = "EnterpriseServerTLS";

        public const int SMTP_SSL_PORT = 465;
    }
}
