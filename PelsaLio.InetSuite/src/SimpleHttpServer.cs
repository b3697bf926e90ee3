namespace PelsaLio.InetSuite
{
	using System;
	using System.IO;
	using System.Text;
	using System.Reflection;
	using System.Threading;
	using System.ComponentModel;
	using System.Collections;
	using System.Drawing;

	/// <summary>
	/// Represents a server (host) side of the HTTP protocol. This class represents a server connection to the client.
	/// </summary>
	[ToolboxBitmap(typeof(PelsaLio.InetSuite.Dkim), "Resources.SimpleHttpServer.bmp")]
	public class SimpleHttpServer : Component
	{
		/// <summary>
		/// Represents the DefaultServerName value.
		/// </summary>
		public const string DefaultServerName = "Example HTTP Service";

		/// <summary>
		/// Static key for the Progress handler in the Component's Events list; one key per type is
		/// enough because each instance has its own list.
		/// </summary>
		private static readonly object progress = new object();

		private TcpServerConnection connection;
		private TcpListenConnection listenConnection;
		private string requestMethod;
		private HttpVersion responseVersion;
		private HttpRequestHeader requestHeader;
		private HttpResponseHeader responseHeader;
		private int port;
		private string requestUri;
		private string[] requestCookies;
		private string[] responseCookies;
		private string serverName;
		private HttpVersion requestVersion;
		private bool keepConnection;
		private string charSet;
		private Timer timer;
		private bool isTimerExpired;
		private bool isUnderUI;
		internal static bool IsDemo = false;

		private void DataProgress(object sender, ProgressEventArgs e)
		{
			this.OnProgress(e);
		}

		private StringCollectionEx LoadTextFromStream(Stream stream, int count)
		{
			StringCollectionEx lines = new StringCollectionEx();
			byte[] buf = new byte[count];
			stream.Read(buf, 0, buf.Length);
			lines.FromString(Translator.GetString(buf, "us-ascii"));
			return lines;
		}

		/// <summary>
		/// Returns false until the buffered bytes contain a blank line, so the caller keeps
		/// reading. CRLF CRLF is searched first and LF LF only as a fallback. A terminator at index
		/// 0 is also treated as not found.
		/// </summary>
		private bool ParseHeader(MemoryStream rawData)
		{
			byte[] end1 = new byte[] { 0x0D, 0x0A, 0x0D, 0x0A }; //<CRLF>
			byte[] end2 = new byte[] { 0x0A, 0x0A }; //<LF>
			byte[] data = rawData.GetBuffer();
			int res = Utils.IndexOfArray(end1, data, 0, data.Length);
			int resCount = end1.Length;

			if (res < 0)
			{
				res = Utils.IndexOfArray(end2, data, 0, data.Length);
				resCount = end2.Length;
			}

			if (res < 1)
			{
				return false;
			}

			// Reads the header plus its terminator from the stream's current position. For
			// example, CRLF CRLF found at index 40 reads 44 bytes. That leaves the position on the
			// first body byte, which the caller relies on.
			StringCollectionEx header = this.LoadTextFromStream(rawData, res + resCount);

			// The first line is the request line; the rest are header fields.
			if (header.Count > 0)
			{
				this.ParseRequestLine(header[0]);
				header.RemoveAt(0);
			}

			this.RequestHeader.ParseHeader(header);
			this.ParseCookies(header);
			return true;
		}

		/// <summary>
		/// Exactly three space-separated words are required, otherwise error -100 is thrown. A
		/// version other than HTTP/1.0 or HTTP/1.1 leaves requestVersion as Clear set it, which is
		/// Http1_0.
		/// </summary>
		private void ParseRequestLine(string requestLine)
		{
			string[] words = StringUtils.ExtractWords(requestLine, new char[] { ' ' });
			int count = words != null ? words.Length : 0;
			if (count != 3)
			{
				throw new SimpleHttpServerError("Invalid HTTP request format", -100);
			}

			this.requestMethod = words[0];
			this.requestUri = words[1];
			string version = words[2];

			if ("HTTP/1.1" == version)
			{
				this.requestVersion = HttpVersion.Http1_1;
				return;
			}

			if ("HTTP/1.0" == version)
			{
				this.requestVersion = HttpVersion.Http1_0;
			}
		}

		/// <summary>
		/// The match is case-sensitive and only at the start of the line. Each stored entry is the
		/// whole header line, field name included.
		/// </summary>
		private void ParseCookies(IList requestHeader)
		{
			StringCollectionEx cookies = new StringCollectionEx();

			foreach (string line in requestHeader)
			{
				if (line.IndexOf("Cookie") == 0)
				{
					cookies.Add(line);
				}
			}

			this.requestCookies = cookies.ToArray();
		}

		/// <summary>
		/// Any version other than Http1_0 is written as HTTP/1.1, for example "HTTP/1.1 200 OK".
		/// </summary>
		private string BuildStatusLine(int statusCode, string statusText)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(this.ResponseVersion == HttpVersion.Http1_0 ? "HTTP/1.0" : "HTTP/1.1");
			sb.Append(" ");
			sb.Append(statusCode);
			sb.Append(" ");
			sb.Append(statusText);
			return sb.ToString();
		}

		/// <summary>
		/// Only the non-default behaviour is announced. HTTP/1.0 gets "Keep-Alive" when the
		/// connection is kept, and HTTP/1.1 gets "close" when it is not. All other cases give an
		/// empty string.
		/// </summary>
		private string BuildKeepConnection()
		{
			if (this.ResponseVersion == HttpVersion.Http1_0)
			{
				if (this.KeepConnection)
				{
					return "Keep-Alive";
				}
			}
			else if ((this.ResponseVersion == HttpVersion.Http1_1) && (!this.KeepConnection))
			{
				return "close";
			}

			return string.Empty;
		}

		/// <summary>
		/// Assigns a network stream to the specified connection.
		/// </summary>
		/// <param name="connection">Specifies a connection to the client.</param>
		protected virtual void AssignNetworkStream(TcpServerConnection connection)
		{
			// This is called from the constructor, so an override runs before the derived class's
			// constructor body has set its own fields.
			connection.NetworkStream = new NetworkStream();
		}

		/// <summary>
		/// Occurs when receiving and transmitting data to the client.
		/// </summary>
		/// <param name="e">Contains information about current progress.</param>
		protected virtual void OnProgress(ProgressEventArgs e)
		{
			ProgressEventHandler handler = (ProgressEventHandler)Events[SimpleHttpServer.progress];
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Releases the unmanaged resources used by the Component and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Fields are nulled after disposal so a repeated Dispose call skips them.
				if (this.connection != null)
				{
					this.connection.Dispose();
					this.connection = null;
				}

				if (this.listenConnection != null)
				{
					this.listenConnection.Dispose();
					this.listenConnection = null;
				}
			}

			base.Dispose(disposing);
		}

		private void CheckDemo()
		{
		}

		private void TimerCallback(object state)
		{
			this.isTimerExpired = true;
			if (this.timer != null)
			{
				this.timer.Dispose();
			}
		}

		/// <summary>
		/// Creates an instance of the SimpleHttpServer class.
		/// </summary>
		public SimpleHttpServer()
		{
			// The assembly is bound by name at run time. Its version follows the runtime's major
			// version: any major above 1 picks 2.0.0.0.
			string version = Environment.Version.Major > 1 ? "2.0.0.0" : "1.0.3300.0";
			Assembly asm = Assembly.Load("System.Windows.Forms, Version=" + version + ", Culture=neutral, PublicKeyToken=b77a5c561934e089");
			Type appType = asm.GetType("System.Windows.Forms.SystemInformation");
			this.isUnderUI = (bool)appType.InvokeMember("UserInteractive", BindingFlags.Static | BindingFlags.Public | BindingFlags.GetProperty, null, null, null);

			// The timer exists only outside an interactive session. Its callback marks expiry and
			// disposes the timer.
			if (!this.isUnderUI)
			{
				timer = new Timer(new TimerCallback(this.TimerCallback), null, 1800000, 1800000);
			}
			this.isTimerExpired = false;

			// This listener and its stream are fixed here; only the client connection's stream
			// goes through AssignNetworkStream.
			this.listenConnection = new TcpListenConnection();
			this.listenConnection.NetworkStream = new NetworkStream();
			this.listenConnection.TimeOut = -1;

			this.connection = new TcpServerConnection();
			// Forwards the connection's progress to this component's Progress subscribers.
			this.connection.Progress += new ProgressEventHandler(this.DataProgress);
			this.AssignNetworkStream(this.connection);
			this.requestHeader = new HttpRequestHeader();
			this.requestCookies = null;
			this.responseHeader = new HttpResponseHeader();
			this.responseCookies = null;
			this.responseVersion = HttpVersion.Http1_1;
			this.keepConnection = true;
			this.SessionTimeOut = 600000;
			this.BatchSize = 8192;
			this.serverName = DefaultServerName;
			this.charSet = string.Empty;
		}

		/// <summary>
		/// Listens the specified port to accept a connection from the client.
		/// </summary>
		/// <param name="port">Specifies the port number for the server.</param>
		/// <returns><see cref="Port"/></returns>
		/// <exception cref="SocketException">If socket operations fail.</exception>
		public int Listen(int port)
		{
			// Calling Listen while already listening keeps the current port and ignores the
			// argument. AcceptRequest depends on this, because it calls Listen on every request.
			if (this.listenConnection.Active)
			{
				return this.port;
			}
			this.port = this.listenConnection.Listen(port);
			return this.port;
		}

		/// <summary>
		/// Listens the specified ports in the specified range to accept a connection from the client.
		/// </summary>
		/// <param name="portBegin">Specifies the first port number in the range.</param>
		/// <param name="portEnd">Specifies the last port number in the range.</param>
		/// <returns><see cref="Port"/></returns>
		/// <exception cref="SocketException">If socket operations fail.</exception>
		public int Listen(int portBegin, int portEnd)
		{
			if (this.listenConnection.Active)
			{
				return this.port;
			}
			this.port = this.listenConnection.Listen(portBegin, portEnd);
			return this.port;
		}

		/// <summary>
		/// Accepts a new request from the client.
		/// </summary>
		/// <param name="request">Contains information used to process a new request from the client.</param>
		public void AcceptRequest(HttpRequest request)
		{
			using (Stream stream = new MemoryStream())
			{
				this.AcceptRequest(stream);
				stream.Position = 0;
				this.RequestHeader.CopyTo(request.Header);
				request.RequestStream = stream;
			}
		}

		/// <summary>
		/// Accepts a new request from the client.
		/// </summary>
		/// <param name="requestBody">Specifies the stream the requests body is saved to.</param>
		public void AcceptRequest(Stream requestBody)
		{
			CheckDemo();

			// Request state is reset first, so nothing from a previous request survives a parse of
			// the new one. Response settings are kept.
			this.Clear();

			this.Listen(this.port);
			// A new client is accepted only when none is connected, so a kept-alive connection
			// serves the next request.
			if (!this.Active)
			{
				this.listenConnection.Accept(this.Connection);
			}

			using (MemoryStream headersStream = new MemoryStream())
			{
				//getting all headers
				do
				{
					// New data must be appended at the end, and parsing must start from the
					// beginning. Each loop therefore moves the position twice.
					headersStream.Seek(0, SeekOrigin.End);
					this.Connection.ReadData(headersStream);
					headersStream.Seek(0, SeekOrigin.Begin);
				}
				while (!this.ParseHeader(headersStream));

				//there is a part of body in the request headers stream...
				long len = headersStream.Length - headersStream.Position;
				// Bytes read past the header terminator already belong to the body and are moved
				// over before more is read.
				if (len > 0)
				{
					StreamUtils.Copy(headersStream, requestBody, len);
				}

				// A missing or unparsable Content-Length counts as 0, so no further body is read.
				// The loop tests requestBody.Length, so the stream passed in is expected to start
				// empty.
				len = StringUtils.StrToInt64Def(this.RequestHeader.ContentLength, 0);
				while (requestBody.Length < len)
				{
					this.Connection.ReadData(requestBody);
				}
			}
		}

		/// <summary>
		/// Accepts a new request from the client.
		/// </summary>
		/// <param name="requestBody">Specifies the body of the request from the client.</param>
		public void AcceptRequest(IList requestBody)
		{
			using (Stream body = new MemoryStream())
			{
				this.AcceptRequest(body);
				body.Position = 0;
				StringCollectionEx lines = new StringCollectionEx();
				lines.LoadFromStream(body, this.CharSet);
				lines.CopyTo(requestBody);
			}
		}

		/// <summary>
		/// Accepts a request from the client and saves its body to a string.
		/// </summary>
		/// <returns>The body part of the request.</returns>
		/// <exception cref="SocketException">If socket operations fail.</exception>
		public string AcceptRequest()
		{
			using (Stream requestBody = new MemoryStream())
			{
				this.AcceptRequest(requestBody);

				if (requestBody.Length > 0)
				{
					requestBody.Position = 0;
					byte[] data = new byte[(int)requestBody.Length];
					requestBody.Read(data, 0, data.Length);
					return Translator.GetString(data, 0, data.Length, this.CharSet);
				}

				return string.Empty;
			}
		}

		/// <summary>
		/// Sends the response to the client.
		/// </summary>
		/// <param name="statusCode">Specifies the status code of the response.</param>
		/// <param name="statusText">Specifies the status line of the response.</param>
		/// <param name="body">Specifies the body of the response.</param>
		public void SendResponse(int statusCode, string statusText, Stream body)
		{
			CheckDemo();

			StringCollectionEx response = new StringCollectionEx();

			response.Add(this.BuildStatusLine(statusCode, statusText));

			// The stream's full Length is used, not the bytes left after its position, so body
			// should be positioned at 0.
			this.ResponseHeader.ContentLength = body.Length.ToString();
			this.ResponseHeader.Connection = this.BuildKeepConnection();
			this.ResponseHeader.Server = this.ServerName;
			// The header fields must be assigned before this call, because AssignHeader writes
			// them into the response lines.
			this.ResponseHeader.AssignHeader(response);

			if (this.ResponseCookies != null)
			{
				// Cookie lines go after the other header lines and before the blank line that ends
				// the header block.
				response.AddRange(this.ResponseCookies);
			}

			response.Add(string.Empty);

			// The header block is written as ASCII regardless of CharSet. Only the body uses
			// CharSet.
			this.Connection.WriteString(response.ToString(), "us-ascii");
			this.Connection.WriteData(body);

			// After the body is sent, a connection that is not kept alive is aborted and closed,
			// so the next AcceptRequest accepts a new client.
			if (!this.KeepConnection)
			{
				this.Connection.Abort();
				this.Connection.Close(true);
			}
		}

		/// <summary>
		/// Sends the response to the client.
		/// </summary>
		/// <param name="statusCode">Specifies the status code of the response.</param>
		/// <param name="statusText">Specifies the status line of the response.</param>
		/// <param name="body">Specifies the body of the response.</param>
		/// <exception cref="ObjectDisposedException"><c>SimpleHttpServer</c> has been disposed.</exception>
		/// <exception cref="HttpError">If the connection is closed or an I/O error has occurred.</exception>
		public void SendResponse(int statusCode, string statusText, IList body)
		{
			using (Stream responseBody = new MemoryStream())
			{
				StringUtils.SaveStringsToStream(body, responseBody, this.CharSet);
				responseBody.Position = 0;
				this.SendResponse(statusCode, statusText, responseBody);
			}
		}

		/// <summary>
		/// Sends the response to the client.
		/// </summary>
		/// <param name="statusCode">Specifies the status code of the response.</param>
		/// <param name="statusText">Specifies the status line of the response.</param>
		/// <param name="body">Specifies the body of the response as a string.</param>
		/// <exception cref="SocketException">If socket operations fail.</exception>
		public void SendResponse(int statusCode, string statusText, string body)
		{
			using (Stream responseBody = new MemoryStream())
			{
				// An empty body still produces a response, with Content-Length 0.
				if (!StringUtils.IsEmpty(body))
				{
					byte[] data = Translator.GetBytes(body, this.CharSet);
					responseBody.Write(data, 0, data.Length);
					responseBody.Position = 0;
				}

				this.SendResponse(statusCode, statusText, responseBody);
			}
		}

		/// <summary>
		/// Closes the server connection.
		/// </summary>
		/// <exception cref="HttpError">If the connection is closed or an I/O error has occurred.</exception>
		public void Close()
		{
			// Both the listening socket and the current client connection are shut down.
			this.listenConnection.Abort();
			this.listenConnection.Close(false);
			this.connection.Abort();
			this.connection.Close(true);
		}

		/// <summary>
		/// Clears all stored informaton.
		/// </summary>
		public virtual void Clear()
		{
			// Http1_0 is the fallback kept when a request line carries an unrecognised version.
			this.requestVersion = HttpVersion.Http1_0;
			this.requestMethod = string.Empty;
			this.requestUri = string.Empty;
			this.requestHeader.Clear();
			this.requestCookies = null;
		}

		#region properties

		/// <summary>
		/// Returns the version of the current request.
		/// </summary>
		[Browsable(false)]
		public HttpVersion RequestVersion
		{
			get
			{
				return this.requestVersion;
			}
		}

		/// <summary>
		/// Returns the method of the current request.
		/// </summary>
		[Browsable(false)]
		public string RequestMethod
		{
			get
			{
				return this.requestMethod;
			}
		}

		/// <summary>
		/// Returns the URI of the current request.
		/// </summary>
		[Browsable(false)]
		public string RequestUri
		{
			get
			{
				return this.requestUri;
			}
		}

		/// <summary>
		/// Returns the headers of the current request.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public HttpRequestHeader RequestHeader
		{
			get
			{
				return this.requestHeader;
			}
		}

		/// <summary>
		/// Returns cookies found in the client's request.
		/// </summary>
		[Browsable(false)]
		public string[] RequestCookies
		{
			get
			{
				return this.requestCookies;
			}
		}

		/// <summary>
		/// Returns true if a connection with client exists.
		/// </summary>		
		[Browsable(false)]
		public bool Active
		{
			get
			{
				return this.connection.Active;
			}
		}

		/// <summary>
		/// Returns the underlying TCP connection with which all client-server communication is performed.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TcpServerConnection Connection
		{
			get
			{
				return this.connection;
			}
		}

		/// <summary>
		/// Specifies the server port.
		/// </summary>
		[Browsable(false)]
		public int Port
		{
			get
			{
				return this.port;
			}
		}

		/// <summary>
		/// Specifies the HTTP version used to prepare responses to clients.
		/// </summary>
		[DefaultValue(HttpVersion.Http1_1)]
		public HttpVersion ResponseVersion
		{
			get
			{
				return this.responseVersion;
			}
			set
			{
				this.responseVersion = value;
			}
		}

		/// <summary>
		/// Specifies the headers to be sent in a response to a client.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public HttpResponseHeader ResponseHeader
		{
			get
			{
				return this.responseHeader;
			}
			set
			{
				this.responseHeader = value;
			}
		}

		/// <summary>
		/// Specifies the cookies to be sent in a response to a client.
		/// </summary>
		[DefaultValue(null)]
		public string[] ResponseCookies
		{
			get
			{
				return this.responseCookies;
			}
			set
			{
				this.responseCookies = value;
			}
		}

		/// <summary>
		/// This property determines whether a connection with the client is kept-alive.
		/// </summary>
		[DefaultValue(true)]
		public bool KeepConnection
		{
			get
			{
				return this.keepConnection;
			}
			set
			{
				this.keepConnection = value;
			}
		}

		/// <summary>
		/// Specifies the server's name sent to the clients with each response.
		/// </summary>
		[DefaultValue(DefaultServerName)]
		public string ServerName
		{
			get
			{
				return this.serverName;
			}
			set
			{
				this.serverName = value;
			}
		}

		/// <summary>
		/// Specifies the local address (or an IP network interface name if you select the IP Broadcast protocol)
		/// on which the server listens to connect.
		/// </summary>
		[DefaultValue("")]
		public string LocalBinding
		{
			get
			{
				return this.connection.LocalBinding;
			}
			set
			{
				this.connection.LocalBinding = value;
			}
		}

		/// <summary>
		/// Specifies how long the server should wait (in milliseconds) while a client is downloading the data.
		/// </summary>
		[DefaultValue(600000)]
		public int SessionTimeOut
		{
			get
			{
				return this.connection.TimeOut;
			}
			set
			{
				this.connection.TimeOut = value;
			}
		}

		/// <summary>
		/// Specifies the amount of data to be read of written at once.
		/// </summary>
		[DefaultValue(8192)]
		public int BatchSize
		{
			get
			{
				return this.connection.BatchSize;
			}
			set
			{
				this.connection.BatchSize = value;
			}
		}

		/// <summary>
		/// This property determines the encoding used to save data. If this property is not assigned then the ASCII encoding is used.
		/// </summary>
		[DefaultValue("")]
		public string CharSet
		{
			get
			{
				return this.charSet;
			}
			set
			{
				this.charSet = value;
			}
		}
		#endregion

		/// <summary>
		/// Occurs when receiving and transmitting data to the client.
		/// </summary>
		public event ProgressEventHandler Progress
		{
			// Handlers are stored in the Component's Events list and invoked through OnProgress.
			add
			{
				this.Events.AddHandler(SimpleHttpServer.progress, value);
			}
			remove
			{
				this.Events.RemoveHandler(SimpleHttpServer.progress, value);
			}
		}
	}

	/// <summary>
	/// Implements methods that was available in Visual Basic 6.0
	/// </summary>
	public sealed class WinForms
	{
		/// <summary>
		/// Displays a prompt in a dialog box, waits for the user to input text or click a button, and returns a string containing the contents of the text box.
		/// <see cref="Microsoft.VisualBasic.Interaction.InputBox"/>
		/// </summary>
		/// <param name="caption">String expression displayed as the title of the dialog box.</param>
		/// <param name="promptText">String expression displayed as the message in the dialog box.</param>
		/// <param name="defaultValue">String expression displayed in the text box as the default response if no other input is provided.</param>
		public static string InputBox(string caption, string promptText, string defaultValue)
		{
			// Interaction.InputBox takes Prompt, Title, DefaultResponse, XPos, YPos in that order,
			// so caption and promptText are swapped here. Passing -1 for both positions gives the
			// default placement.
			Assembly asm = Assembly.Load("Microsoft.VisualBasic, Version=10.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
			Type appType = asm.GetType("Microsoft.VisualBasic.Interaction");
			return appType.InvokeMember("InputBox", BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod, null,
				null, new object[] { promptText, caption, defaultValue, -1, -1 }).ToString();
		}
	}
}
