/*
 * Implements a TCP server component and a subclass that can switch connections to TLS. TcpServer
 * holds a ServerThread while active and reports start, stop, errors, accepts, reads, writes and
 * closes through events kept in its component event list. New connections come from the
 * CreateConnection event, or a default type if no handler supplies one. Each UserConnection queues
 * outgoing bytes in a MemoryStream and sends them in socket batches by chaining BeginWrite and
 * EndWrite. Incoming bytes land in a receive buffer that NetworkStreamRead copies out, and a lock
 * on the connection guards this state against socket callbacks. TcpServerTls gives a connection a
 * TlsNetworkStream either when its stream is assigned (implicit mode) or on the next read after
 * StartTls.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel.Design;
using PelsaLio.InetSuite.Sspi;
namespace PelsaLio.InetSuite {
#region UserConnection

/// <summary>
/// Server-side connection that buffers socket I/O for the owning ServerThread, whose ReadCallback
/// and WriteCallback receive the completions of its BeginRead and BeginWrite.
/// </summary>
public class UserConnection : Connection {

    /// <summary>
    /// Set by WriteDataAndClose and reported through GetNeedClose.
    /// </summary>
    internal bool needClose;
    internal bool needCloseSession;
    /// <summary>
    /// Receive buffer, replaced by each BeginRead and filled by EndRead; readBytes holds how many
    /// of its bytes are valid and not yet handed out.
    /// </summary>
    byte[] readBuffer;
    int readBytes;
    /// <summary>
    /// Outgoing queue: bytes before Position have been sent, bytes from Position to Length still
    /// wait. Null after Dispose, which makes NetworkStreamWrite and EndWrite return at once.
    /// </summary>
    Stream writeData;
    /// <summary>
    /// True from BeginSend until the matching EndWrite, so an append during a send does not start a
    /// second one.
    /// </summary>
    bool sending;
    internal ServerThread owner;

    /// <summary>
    /// Closes and drops the outgoing queue under the lock, so a write callback that is still
    /// running sees null rather than a closed stream.
    /// </summary>
    protected override void Dispose(bool disposing) {
        if (disposing) {
            lock (this) {
                if (this.writeData != null) {
                    this.writeData.Close();
                    this.writeData = null;
                }
            }
        }
        base.Dispose(disposing);
    }

    protected override bool GetNeedClose() {
        return this.needClose || base.GetNeedClose();
    }

    protected internal override bool NetworkStreamConnect(EndPoint endPoint) {
        return false;
    }

    protected internal override void NetworkStreamAccept() {
    }

    /// <summary>
    /// Hands out whatever the last EndRead received, then clears readBytes so the same bytes are
    /// never copied twice. When nothing is pending it writes nothing and still returns true.
    /// </summary>
    protected internal override bool NetworkStreamRead(Stream data) {
        lock (this) {
            if (this.readBytes > 0) {
                data.Write(this.readBuffer, 0, this.readBytes);
                this.NetworkStream.UpdateProgress(this.readBytes);
                this.DoSleep(this.readBytes);
                this.readBytes = 0;
            }
        }
        return true;
    }

    protected internal override bool NetworkStreamWrite(Stream data, long size) {
        lock (this) {
            if (this.writeData == null) {
                return true;
            }
            // This must be checked before the new data is appended. Otherwise the append itself
            // would make a send look like it was already in progress. A send still under way
            // counts too: its EndWrite sends what is appended now.
            bool writeInProgress = this.sending || (this.writeData.Length - this.writeData.Position) > 0;
            // Appends at the end of the queue and then restores Position, so bytes already queued
            // but not yet sent stay first in line.
            if ((data != null) && (data.Length - data.Position > 0)) {
                // A negative size means copy everything that remains, and a size larger than what
                // remains is reduced to it. For example, with 100 bytes left in data, a size of -1
                // or of 500 both become 100.
                if (size < 0 || data.Length - data.Position < size) {
                    size = data.Length - data.Position;
                }
                long currentPos = this.writeData.Position;
                this.writeData.Seek(0, SeekOrigin.End);
                StreamUtils.Copy(data, this.writeData, size);
                this.writeData.Position = currentPos;
            }
            // Only the first write into an idle queue starts a send. Later writes are picked up by
            // the EndWrite chain.
            if (!writeInProgress) {
                this.InitProgress(0, 0);
                this.BeginWrite(new AsyncCallback(this.owner.WriteCallback));
            }
        }
        return true;
    }

    protected internal override bool NetworkStreamReadFrom(Stream data, ref EndPoint peerEP) {
        return false;
    }

    protected internal override bool NetworkStreamWriteTo(Stream data, EndPoint peerEP) {
        return false;
    }

    public UserConnection() {
        this.needClose = false;
        this.needCloseSession = false;
        this.writeData = new MemoryStream();
        this.UpdateTimeTicks();
    }

    public void UpdateTimeTicks() {
        this.TimeTicks = Environment.TickCount;
    }

    /// <summary>
    /// Marks activity, then passes the stream to NetworkStream.Read, whose result is returned
    /// unchanged.
    /// </summary>
    public override bool ReadData(Stream data) {
        this.UpdateTimeTicks();
        long oldPos = data.Position;
        bool result = this.NetworkStream.Read(data);
        return result;
    }

    /// <summary>
    /// On an inactive connection this returns true without sending or updating the activity time.
    /// </summary>
    public override bool WriteData(Stream data) {
        if (!this.Active) {
            return true;
        }
        this.UpdateTimeTicks();
        return this.NetworkStream.Write(data);
    }

    /// <summary>
    /// The close flag is set before writing, so it is already in place when the queued data
    /// finishes sending; the lock keeps a send that ends meanwhile from seeing the flag alone.
    /// </summary>
    public void WriteDataAndClose(Stream data) {
        this.UpdateTimeTicks();
        lock (this) {
            this.needClose = true;
            this.NetworkStream.Write(data);
        }
    }

    /// <summary>
    /// Same pattern as WriteDataAndClose, but it sets the flag that asks for the session to end.
    /// </summary>
    public void WriteDataAndCloseSession(Stream data) {
        this.UpdateTimeTicks();
        lock (this) {
            this.needCloseSession = true;
            this.NetworkStream.Write(data);
        }
    }

    /// <summary>
    /// The connection becomes active after NetworkStream.Accept and before NetworkStream.AcceptEnd.
    /// </summary>
    public void Accept() {
        this.NetworkStream.Accept();
        this.SetActive(true);
        this.NetworkStream.AcceptEnd();
    }

    public void AcceptDone() {
        this.NetworkStream.StreamReady();
    }

    public void OpenSession() {
        this.NetworkStream.InitServerSession();
    }

    /// <summary>
    /// Takes a snapshot of the socket under the lock and starts the receive outside it. If the
    /// socket is already gone, no receive is started and the callback never runs. The buffer size
    /// follows the stream's read batch size.
    /// </summary>
    public void BeginRead(AsyncCallback readCallback) {
        Socket currentSocket = null;
        lock (this) {
            this.InitProgress(0, 0);
            if (this.Socket != null) {
                this.readBuffer = new byte[this.NetworkStream.GetReadBatchSize()];
                this.readBytes = 0;
                currentSocket = this.Socket;
            }
        }
        if (currentSocket != null) {
            currentSocket.BeginReceive(this.readBuffer, 0, this.readBuffer.Length, SocketFlags.None, readCallback, this);
        }
    }

    /// <summary>
    /// Returns false when the peer sent zero bytes or the socket is gone, and true when bytes are
    /// waiting for NetworkStreamRead.
    /// </summary>
    public bool EndRead(IAsyncResult ar) {
        lock (this) {
            this.readBytes = 0;
            if (this.Socket != null) {
                this.readBytes = this.Socket.EndReceive(ar);
            }
        }
        return this.readBytes > 0;
    }

    /// <summary>
    /// Sends at most one batch: the stream's write batch size, capped by the bytes still queued.
    /// For example, with a batch of 8192 and 3000 bytes queued, it reads 3000 bytes, advances
    /// Position by 3000 and sends them. Returns false when the batch size is zero or less, when
    /// nothing is queued, or when there is no socket.
    /// </summary>
    public bool BeginWrite(AsyncCallback writeCallback) {
        lock (this) {
            int toWrite = this.NetworkStream.GetWriteBatchSize();
            if (toWrite <= 0) {
                return false;
            }
            if (toWrite > (this.writeData.Length - this.writeData.Position)) {
                toWrite = (int)(this.writeData.Length - this.writeData.Position);
            }
            if (toWrite > 0 && this.Socket != null) {
                byte[] buffer = new byte[toWrite];
                this.writeData.Read(buffer, 0, toWrite);
                WriteState state = new WriteState();
                state.Connection = this;
                // ToWrite travels with the send so EndWrite can rewind over bytes the socket did
                // not accept.
                state.ToWrite = toWrite;
                this.sending = true;
                this.Socket.BeginSend(buffer, 0, toWrite, SocketFlags.None, new AsyncCallback(writeCallback), state);
                return true;
            } else {
                return false;
            }
        }
    }

    /// <summary>
    /// Returns true when the chain is finished. That means the queue has been sent, the queue was
    /// disposed, or no further batch could start. It returns false when NeedStop ends it early or
    /// when another batch was started.
    /// </summary>
    public bool EndWrite(IAsyncResult ar) {
        lock (this) {
            int toWrite = ((WriteState)ar.AsyncState).ToWrite;
            int written = 0;
            this.sending = false;
            if (this.Socket != null) {
                written = this.Socket.EndSend(ar);
                this.DoSleep(written);
            }
            if (this.writeData == null) {
                return true;
            }
            // A partial send moves Position back over the unsent tail. For example, with toWrite
            // 8192 and written 5000, Position moves back 3192 bytes, so those bytes lead the next
            // batch.
            if (written < toWrite) {
                this.writeData.Seek(this.writeData.Position - toWrite + written, SeekOrigin.Begin);
            }
            this.NetworkStream.UpdateProgress(written);
            // On a stop request the whole queue, including any unsent bytes, is discarded.
            if (NeedStop()) {
                this.writeData.SetLength(0);
                return false;
            }
            // Once no further batch can start, the queue is emptied so the MemoryStream does not
            // keep growing with bytes already sent.
            bool result = !this.BeginWrite(new AsyncCallback(this.owner.WriteCallback));
            if (result) {
                this.writeData.SetLength(0);
            }
            return result;
        }
    }

    /// <summary>
    /// Last activity time in Environment.TickCount milliseconds, set on construction and on each
    /// read or write.
    /// </summary>
    public int TimeTicks {get; private set;}
    /// <summary>
    /// Application data attached to the connection and not read by this code.
    /// </summary>
    public object Data {get; set;}

    internal class WriteState {
        public UserConnection Connection;
        public int ToWrite;
    }
}
#endregion

#region TcpServer

[ToolboxBitmap(typeof(TcpServer), "Resources.TcpServer.bmp")]
public class TcpServer : Component {

    /// <summary>
    /// Smallest positive SessionTimeOut value, in milliseconds, that the setter accepts.
    /// </summary>
    public const int MinSessionTimeout = 5000;

    /// <summary>
    /// These keys index the component's Events list, one key for each public event.
    /// </summary>
    static readonly object started = new Object();
    static readonly object stopped = new Object();
    static readonly object serverError = new Object();
    static readonly object createConnection = new Object();
    static readonly object connectionAccepted = new Object();
    static readonly object connectionClosed = new Object();
    static readonly object connectionRead = new Object();
    static readonly object connectionWrite = new Object();
    static readonly object starting = new Object();

    ServerThread serverThread;
    int sessionTimeOut;
    int batchSize;

    Timer timer;
    bool isTimerExpired;

    /// <summary>
    /// If the receive cannot be started because of a SocketException, the connection is closed
    /// first and the exception is then rethrown to the caller.
    /// </summary>
    protected void BeginRead(UserConnection connection) {
        try {
            connection.BeginRead(this.serverThread.ReadCallback);
        } catch (SocketException) {
            this.serverThread.CloseConnection(connection);
            throw;
        }
    }

    /// <summary>
    /// Returns true when the read added bytes to data, or when data is null.
    /// </summary>
    protected bool ReadData(UserConnection connection, Stream data) {
        long oldSize = data == null ? 0 : data.Length;
        connection.ReadData(data);
        return data == null || oldSize < data.Length;
    }

    /// <summary>
    /// The finally block starts the next receive even when a ConnectionRead handler throws, so the
    /// connection keeps reading.
    /// </summary>
    protected internal virtual void ReadConnection(UserConnection connection) {
        using (MemoryStream data = new MemoryStream()) {
            try {
                if (this.ReadData(connection, data)) {
                    // force to read from the begin on the Read event
                    data.Position = 0;
                    this.OnConnectionRead(new ConnectionDataEventArgs(connection, data));
                }
            } finally {
                this.BeginRead(connection);
            }
        }
    }

    /// <summary>
    /// Disposing stops the server and raises Stopped if it was running.
    /// </summary>
    protected override void Dispose(bool disposing) {
        if (disposing) {
            this.Stop();
        }
        base.Dispose(disposing);
    }

    protected virtual void OnStarting(EventArgs e) {
        EventHandler handler = (EventHandler)Events[starting];
        if (handler != null) {
            handler(this, e);
        }
    }

    protected virtual void OnStarted(EventArgs e) {
        EventHandler handler = (EventHandler)Events[started];
        if (handler != null) {
            handler(this, e);
        }
    }

    protected virtual void OnStopped(EventArgs e) {
        EventHandler handler = (EventHandler)Events[stopped];
        if (handler != null) {
            handler(this, e);
        }
    }

    protected internal virtual void OnServerError(ServerErrorEventArgs e) {
        ServerErrorEventHandler handler = (ServerErrorEventHandler)Events[serverError];
        if (handler != null) {
            handler(this, e);
        }
    }

    protected internal virtual void OnCreateConnection(CreateConnectionEventArgs e) {
        CreateConnectionEventHandler handler = (CreateConnectionEventHandler)Events[createConnection];
        if (handler != null) {
            handler(this, e);
        }
    }

    protected internal virtual void OnConnectionAccepted(ConnectionAcceptedEventArgs e) {
        this.CheckDemo();
        ConnectionAcceptedEventHandler handler = (ConnectionAcceptedEventHandler)Events[connectionAccepted];
        if (handler != null) {
            handler(this, e);
        }
    }

    protected internal virtual void OnConnectionClosed(ConnectionEventArgs e) {
        ConnectionEventHandler handler = (ConnectionEventHandler)Events[connectionClosed];
        if (handler != null) {
            handler(this, e);
        }
    }

    protected internal virtual void OnConnectionRead(ConnectionDataEventArgs e) {
        ConnectionDataEventHandler handler = (ConnectionDataEventHandler)Events[connectionRead];
        if (handler != null) {
            handler(this, e);
        }
    }

    protected internal virtual void OnConnectionWrite(ConnectionEventArgs e) {
        ConnectionEventHandler handler = (ConnectionEventHandler)Events[connectionWrite];
        if (handler != null) {
            handler(this, e);
        }
    }

    /// <summary>
    /// A CreateConnection handler may supply its own connection, and otherwise the virtual
    /// CreateDefaultConnection is used. Subclasses depend on this, as TcpServerTls needs
    /// UserConnectionTls instances.
    /// </summary>
    protected internal virtual UserConnection CreateNewConnection() {
        CreateConnectionEventArgs e = new CreateConnectionEventArgs();
        this.OnCreateConnection(e);
        if (e.Connection == null) {
            e.Connection = this.CreateDefaultConnection();
        }
        return e.Connection;
    }

    /// <summary>
    /// Plain connections get a new NetworkStream, and TcpServerTls overrides this for implicit TLS.
    /// </summary>
    protected internal virtual void AssignNetworkStream(UserConnection connection) {
        connection.NetworkStream = new NetworkStream();
    }

    protected virtual UserConnection CreateDefaultConnection() {
        return new UserConnection();
    }

    protected virtual void SetBatchSize(int value) {
        this.batchSize = value;
    }

    void CheckDemo() {
    }

    /// <summary>
    /// Sets isTimerExpired and disposes the timer after the first tick.
    /// </summary>
    void TimerCallback(object state) {
        this.isTimerExpired = true;
        if (timer != null) {
            timer.Dispose();
        }
    }

    /// <summary>
    /// Reads SystemInformation.UserInteractive through reflection. Only when the process is not
    /// interactive does it create a timer whose first tick comes after 1000*60*30 ms, which is 30
    /// minutes.
    /// </summary>
    public TcpServer() : base() {
        string version = Environment.Version.Major > 1? "2.0.0.0" : "1.0.3300.0";
        Assembly a = Assembly.Load("System.Windows.Forms, Version=" + version + ", Culture=neutral, PublicKeyToken=b77a5c561934e089");
        Type t = a.GetType("System.Windows.Forms.SystemInformation");
        bool userInteractive = (bool)t.InvokeMember("UserInteractive", BindingFlags.Public | BindingFlags.Static | BindingFlags.GetProperty, null, null, null);
        if (!userInteractive) {
            this.timer = new Timer(new TimerCallback(this.TimerCallback), null, 1000 * 60 * 30, 1000 * 60 * 30);
        }
        this.isTimerExpired = false;
        this.serverThread = null;
        this.batchSize = 8192;
        this.BitsPerSec = 0;
        this.UseIpV6 = false;
        this.MaxConnectionQueue = 100;
        // Default session timeout is 10*60*1000 ms, which is 600000 and matches the DefaultValue
        // attribute.
        this.sessionTimeOut = 10 * 60 * 1000;
        this.LocalBinding = "";
        this.ServerName = "";
        this.Port = 0;
    }

    /// <summary>
    /// Throws TcpServerError -301 when the server is not started.
    /// </summary>
    public void CloseConnection(UserConnection connection) {
        if (!this.Active) {
            throw new TcpServerError("The server is not started", -301);
        }
        this.serverThread.CloseConnection(connection);
    }

    /// <summary>
    /// Throws TcpServerError -300 if the server is already running. Starting fires before the
    /// thread exists.
    /// </summary>
    public void Start() {
        this.CheckDemo();
        if (this.Active) {
            throw new TcpServerError("The server is already started", -300);
        }
        this.OnStarting(EventArgs.Empty);
        // Active only checks that the server thread exists, so a thread that fails to start is
        // dropped again and the server stays inactive. Started fires after the thread has started.
        this.serverThread = new ServerThread(this);
        try {
            this.serverThread.Start();
        } catch {
            this.serverThread.Dispose();
            this.serverThread = null;
            throw;
        }
        this.OnStarted(EventArgs.Empty);
    }

    /// <summary>
    /// Does nothing when the server is not running, so Stopped fires only once for each successful
    /// Start.
    /// </summary>
    public void Stop() {
        if (this.serverThread != null) {
            this.serverThread.Stop();
            this.serverThread.Dispose();
            this.serverThread = null;
            this.OnStopped(EventArgs.Empty);
        }
    }

    /// <summary>
    /// The list belongs to the server thread. Reading it while the server is stopped throws
    /// TcpServerError -301.
    /// </summary>
    [Browsable(false)]
    public List<UserConnection> Connections {
        get {
            if (!this.Active) {
                throw new TcpServerError("The server is not started", -301);
            }
            return this.serverThread.Connections;
        }
    }

    [Browsable(false)]
    public bool Active {
        get {
            return (this.serverThread != null);
        }
    }

    [DefaultValue("")]
    public string ServerName {get; set;}
    [DefaultValue(0)]
    public int Port {get; set;}
    [DefaultValue(8192)]
    public int BatchSize {
        get {return this.batchSize;}
        set {this.SetBatchSize(value);}
    }
    [DefaultValue(100)]
    public int MaxConnectionQueue {get; set;}
    [DefaultValue(false)]
    public bool UseIpV6 {get; set;}

    [DefaultValue("")]
    public string LocalBinding {get; set;}
    [DefaultValue(600000)]
    public int SessionTimeOut {
        get {return this.sessionTimeOut;}
        set {
            if (value >= MinSessionTimeout || value < 1) {
                this.sessionTimeOut = value;
            }
        }
    }
    [DefaultValue(null)]
    public ServerGuard Guard {get; set;}

    [DefaultValue(0)]
    public int BitsPerSec {get; set;}


    public event EventHandler Starting {
        add {this.Events.AddHandler(starting, value);}
        remove {this.Events.RemoveHandler(starting, value);}
    }

    public event EventHandler Started {
        add {this.Events.AddHandler(started, value);}
        remove {this.Events.RemoveHandler(started, value);}
    }

    public event EventHandler Stopped {
        add {this.Events.AddHandler(stopped, value);}
        remove {this.Events.RemoveHandler(stopped, value);}
    }

    public event ServerErrorEventHandler ServerError {
        add {this.Events.AddHandler(serverError, value);}
        remove {this.Events.RemoveHandler(serverError, value);}
    }

    public event CreateConnectionEventHandler CreateConnection {
        add {this.Events.AddHandler(createConnection, value);}
        remove {this.Events.RemoveHandler(createConnection, value);}
    }

    public event ConnectionAcceptedEventHandler ConnectionAccepted {
        add {this.Events.AddHandler(connectionAccepted, value);}
        remove {this.Events.RemoveHandler(connectionAccepted, value);}
    }

    public event ConnectionEventHandler ConnectionClosed {
        add {this.Events.AddHandler(connectionClosed, value);}
        remove {this.Events.RemoveHandler(connectionClosed, value);}
    }

    public event ConnectionDataEventHandler ConnectionRead {
        add {this.Events.AddHandler(connectionRead, value);}
        remove {this.Events.RemoveHandler(connectionRead, value);}
    }

    public event ConnectionEventHandler ConnectionWrite {
        add {this.Events.AddHandler(connectionWrite, value);}
        remove {this.Events.RemoveHandler(connectionWrite, value);}
    }
}
#endregion

#region TcpServerTls

/// <summary>
/// Data for the VerifyClient event. Verified is the only writable field, and a handler sets it to
/// accept or reject the client certificate.
/// </summary>
public class VerifyClientEventArgs : ConnectionEventArgs {
    public VerifyClientEventArgs(UserConnectionTls connection, Certificate certificate, string statusText, int statusCode, bool verified):
        base(connection) {
        this.Certificate = certificate;
        this.StatusText = statusText;
        this.StatusCode = statusCode;
        this.Verified = verified;
    }

    public Certificate Certificate {get; private set;}
    public string StatusText {get; private set;}
    public int StatusCode {get; private set;}
    public bool Verified {get; set;}
}

public class UserConnectionTls : UserConnection {

    /// <summary>
    /// Set by TcpServerTls.StartTls and cleared when the switch to TLS happens on the next read.
    /// </summary>
    internal bool needStartTls;

    /// <summary>
    /// True once the connection's stream is a TlsNetworkStream, either from implicit mode or after
    /// a StartTls switch.
    /// </summary>
    public bool IsTls {
        get {return (this.NetworkStream is TlsNetworkStream);}
    }
}

/// <summary>
/// Connections must be UserConnectionTls: ReadConnection and AssignNetworkStream cast to it. A
/// CreateConnection handler that returns a plain UserConnection therefore causes an
/// InvalidCastException.
/// </summary>
public abstract class TcpServerTls : TcpServer {

    static readonly object getCertificate = new Object();
    static readonly object verifyClient = new Object();

    /// <summary>
    /// Copies the server's TLS settings onto a new stream and forwards its certificate requests to
    /// OnGetCertificate. Client certificates are off here, and AssignTlsStream applies the server
    /// setting afterwards.
    /// </summary>
    protected TlsNetworkStream GetTlsStream() {
        TlsNetworkStream tls = new TlsNetworkStream();
        tls.TlsFlags = this.TlsFlags;
        tls.SendRootCertificate = this.SendRootCertificate;
        tls.UseStrongCryptoAlgorithms = this.UseStrongCryptoAlgorithms;
        tls.SecurityPackage = this.SecurityPackage;
        tls.RequireClientCertificate = false;
        tls.GetCertificate += new GetCertificateEventHandler(this.DoGetCertificate);
        return tls;
    }

    void DoGetCertificate(object sender, GetCertificateEventArgs e) {
        this.OnGetCertificate(e);
    }

    /// <summary>
    /// A pending StartTls is applied before the read. The stream swap and session start then take
    /// place before this read and the next receive.
    /// </summary>
    protected internal override void ReadConnection(UserConnection connection) {
        this.InternalStartTls((UserConnectionTls)connection);
        base.ReadConnection(connection);
    }

    protected internal override void AssignNetworkStream(UserConnection connection) {
        if (this.UseTls == ServerTlsMode.Implicit) {
            this.AssignTlsStream((UserConnectionTls)connection);
        } else {
            base.AssignNetworkStream(connection);
        }
    }

    /// <summary>
    /// Wraps the stream's verify event into VerifyClientEventArgs with the connection, then copies
    /// the handler's Verified decision back to the stream.
    /// </summary>
    void DoVerifyClient(object sender, VerifyPeerEventArgs e) {
        VerifyClientEventArgs args = new VerifyClientEventArgs((UserConnectionTls)((NetworkStream)sender).Connection, e.Certificate, e.StatusText, e.StatusCode, e.Verified);
        this.OnVerifyClient(args);
        e.Verified = args.Verified;
    }

    /// <summary>
    /// Clears the flag first so each StartTls request is applied once, then swaps the stream and
    /// starts a server-side TLS session on it.
    /// </summary>
    protected void InternalStartTls(UserConnectionTls connection) {
        if (connection.needStartTls) {
            connection.needStartTls = false;
            this.AssignTlsStream(connection);
            connection.OpenSession();
        }
    }

    protected virtual void OnGetCertificate(GetCertificateEventArgs e) {
        GetCertificateEventHandler handler = (GetCertificateEventHandler)Events[getCertificate];
        if (handler != null) {
            handler(this, e);
        }
    }

    protected virtual void OnVerifyClient(VerifyClientEventArgs e) {
        VerifyClientEventHandler handler = (VerifyClientEventHandler)Events[verifyClient];
        if (handler != null) {
            handler(this, e);
        }
    }

    protected override UserConnection CreateDefaultConnection() {
        return new UserConnectionTls();
    }

    /// <summary>
    /// Default TlsFlags enable TLS, TLS 1.1 and TLS 1.2, and TLS stays off until UseTls is set.
    /// </summary>
    protected TcpServerTls() : base() {
        this.UseTls = ServerTlsMode.None;
        this.TlsFlags = TlsFlags.UseTLS | TlsFlags.UseTLS11 | TlsFlags.UseTLS12;
        this.SendRootCertificate = false;
        this.UseStrongCryptoAlgorithms = false;
        this.RequireClientCertificate = false;
        this.SecurityPackage = "";
    }

    /// <summary>
    /// Replaces whatever stream the connection had. The stream is assigned to the connection before
    /// RequireClientCertificate is set and the VerifyPeer handler is attached.
    /// </summary>
    public void AssignTlsStream(UserConnectionTls connection) {
        TlsNetworkStream tls = this.GetTlsStream();
        connection.NetworkStream = tls;
        tls.RequireClientCertificate = this.RequireClientCertificate;
        tls.VerifyPeer += new VerifyPeerEventHandler(this.DoVerifyClient);
    }

    /// <summary>
    /// Only marks the connection, and the switch happens inside the next ReadConnection.
    /// </summary>
    public void StartTls(UserConnectionTls connection) {
        connection.needStartTls = true;
    }

    [DefaultValue(ServerTlsMode.None)]
    public ServerTlsMode UseTls {get; set;}
    [DefaultValue(TlsFlags.UseTLS | TlsFlags.UseTLS11 | TlsFlags.UseTLS12)]
    public TlsFlags TlsFlags {get; set;}
    [DefaultValue(false)]
    public bool SendRootCertificate {get; set;}
    [DefaultValue(false)]
    public bool UseStrongCryptoAlgorithms {get; set;}
    [DefaultValue("")]
    public string SecurityPackage {get; set;}
    [DefaultValue(false)]
    public bool RequireClientCertificate {get; set;}

    public event GetCertificateEventHandler GetCertificate {
        add {this.Events.AddHandler(getCertificate, value);}
        remove {this.Events.RemoveHandler(getCertificate, value);}
    }

    public event VerifyClientEventHandler VerifyClient {
        add {this.Events.AddHandler(verifyClient, value);}
        remove {this.Events.RemoveHandler(verifyClient, value);}
    }
}

/// <summary>
/// Passed by a TLS stream's VerifyPeer event. A handler may change Verified, and DoVerifyClient
/// copies it from here through VerifyClientEventArgs.
/// </summary>
public class VerifyPeerEventArgs : EventArgs {
    public VerifyPeerEventArgs(Certificate certificate, string statusText, int statusCode, bool verified) {
        this.Certificate = certificate;
        this.StatusText = statusText;
        this.StatusCode = statusCode;
        this.Verified = verified;
    }

    public Certificate Certificate {get; private set;}
    public string StatusText {get; private set;}
    public int StatusCode {get; private set;}
    public bool Verified {get; set;}
}
#endregion
}
