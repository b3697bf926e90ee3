namespace PelsaLio.InetSuite.Ssh {
    /// <summary>
    /// Specifies a state of an SSH channel.
    /// </summary>
    public enum ChannelState
    {
        /// <summary>
        /// The channel is closed.
        /// </summary>
        Close,

        /// <summary>
        /// The channel is opened.
        /// </summary>
        Open,

        /// <summary>
        /// The channel is processing a request message.
        /// </summary>
        Request,

        /// <summary>
        /// The channel is ready to send/receive data.
        /// </summary>
        Data,

        /// <summary>
        /// The remote side indicates it will not send more data for the channel. This implies that no request for
        /// this channel will be accepted.
        /// </summary>
        Eof
    }

    /// <summary>
    /// Specifies a result of an authentication process.
    /// </summary>
    public enum ClientAuthResult
    {
        /// <summary>
        /// The client authentication is in progress.
        /// </summary>
        Work,

        /// <summary>
        /// The client authentication is successfully completed.
        /// </summary>
        Success,

        /// <summary>
        /// The client authentication has failed.
        /// </summary>
        Fail
    }

    /// <summary>
    /// Specifies a type of a compression algorithm.
    /// </summary>
    public enum CompressionType
    {
        /// <summary>
        /// The inflating direction.
        /// </summary>
        Inflater,

        /// <summary>
        /// The deflating direction.
        /// </summary>
        Deflater
    }

    /// <summary>
    /// Specifies a state of a global request.
    /// </summary>
    public enum GlobalRequestState
    {
        /// <summary>
        /// No response message came yet.
        /// </summary>
        None,

        /// <summary>
        /// The request is successfully processed.
        /// </summary>
        Success,

        /// <summary>
        /// The request is rejected.
        /// </summary>
        Failure
    }

    /// <summary>
    /// Specifies the server authentication interface.
    /// </summary>
    public interface IServerIdentity
    {
        /// <summary>
        /// Looks up the account record for the name supplied by the client.
        /// </summary>
        SshUserAccountItem GetUserAccount(string userName);

        /// <summary>
        /// Receives the result of the check so far and decides whether the user is finally let in.
        /// </summary>
        bool CanAuthorize(object context, string userName, bool isAuthorized);

        string GetBanner();

        string GetBannerLanguage();

        /// <summary>
        /// Checked before GetBanner and GetBannerLanguage are used.
        /// </summary>
        bool CanSendBanner();

        /// <summary>
        /// Returns the host key in raw bytes.
        /// </summary>
        byte[] GetPrivateKey();
    }

    /// <summary>
    /// Represents a result of a server authentication.
    /// </summary>
    public enum ServerAuthResult
    {
        /// <summary>
        /// Indicates the authentication process is in progress.
        /// </summary>
        Read,

        /// <summary>
        /// Indicates the server is going to send data to the client.
        /// </summary>
        Write,

        /// <summary>
        /// The authentication is successful.
        /// </summary>
        Success,

        /// <summary>
        /// The authentication has failed.
        /// </summary>
        Fail
    }

    /// <summary>
    /// Specifies the state of the SSH session.
    /// </summary>
    public enum SessionState
    {
        /// <summary>
        /// The version exchange is not performed yet.
        /// </summary>
        VersionExchange,

        /// <summary>
        /// The key exchange is in progress.
        /// </summary>
        KeyExchangeInit,

        /// <summary>
        /// The guessing of the key exchange method.
        /// </summary>
        KeyGuess,

        /// <summary>
        /// The key exchange algorithm is in processing.
        /// </summary>
        KeyExchange,

        /// <summary>
        /// The new keys are sent and ready to be used
        /// </summary>
        NewKeys,

        /// <summary>
        /// The client authentication is initiated.
        /// </summary>
        AuthenticateInit,

        /// <summary>
        /// The client authentication is in progress.
        /// </summary>
        Authenticate,

        /// <summary>
        /// The session is established.
        /// </summary>
        Channel,

        /// <summary>
        /// The session is disconnected.
        /// </summary>
        Disconnect
    }
}
