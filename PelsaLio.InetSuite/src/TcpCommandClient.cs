using System;
using System.ComponentModel;
using System.IO;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// A client of a line protocol whose replies start with a three-digit code; a reply line
	/// "ddd-" is followed by more lines, "ddd " ends the reply.
	/// </summary>
	public abstract class TcpCommandClient : TcpClientTls
	{
		private string authorization;
		private readonly MemoryStream received = new MemoryStream();

		protected TcpCommandClient()
		{
			this.UserName = string.Empty;
			this.Password = string.Empty;
			this.authorization = string.Empty;
			this.CharSet = string.Empty;
			this.Response = new StringCollectionEx();
		}

		protected virtual void SetAuthorization(string auth)
		{
			this.authorization = auth;
			OnChanged(new PropertyChangedEventArgs("Authorization"));
		}

		/// <summary>
		/// Reads the greeting of the server; called before OpenSession.
		/// </summary>
		protected virtual void ReadGreeting()
		{
		}

		protected override void AfterConnect()
		{
			this.received.SetLength(0);
			base.AfterConnect();
			this.ReadGreeting();
		}

		/// <summary>
		/// Sends the command and reads the reply; a reply code that is not one of okCodes raises
		/// TcpCommandError with the reply text and code.
		/// </summary>
		public int SendCommand(string command, params int[] okCodes)
		{
			using (MemoryStream stream = new MemoryStream(Translator.GetBytes(command + "\r\n", this.CharSet)))
			{
				this.WriteData(stream);
			}
			return this.WaitResponse(command, okCodes);
		}

		/// <summary>
		/// Reads one whole reply into Response.
		/// </summary>
		public int WaitResponse(string command, params int[] okCodes)
		{
			this.Response.Clear();
			while (true)
			{
				string line = this.ReadLine();
				this.Response.Add(line);
				if ((line.Length < 4) || (line[3] != '-'))
				{
					break;
				}
			}
			string last = this.Response[this.Response.Count - 1];
			this.ResponseCode = (last.Length >= 3) ? StringUtils.StrToIntDef(last.Substring(0, 3), 0) : 0;
			if ((okCodes.Length > 0) && (Array.IndexOf(okCodes, this.ResponseCode) < 0))
			{
				throw new TcpCommandError(command, last, this.ResponseCode);
			}
			return this.ResponseCode;
		}

		private string ReadLine()
		{
			while (true)
			{
				byte[] data = this.received.ToArray();
				int end = Array.IndexOf(data, (byte)10);
				if (end > -1)
				{
					int length = ((end > 0) && (data[end - 1] == 13)) ? end - 1 : end;
					this.received.SetLength(0);
					this.received.Write(data, end + 1, data.Length - end - 1);
					return Translator.GetString(data, 0, length, this.CharSet);
				}
				this.ReadData(this.received);
			}
		}

		[DefaultValue("")]
		public string UserName { get; set; }

		[DefaultValue("")]
		public string Password { get; set; }

		/// <summary>
		/// An OAuth access token that is sent in place of the password.
		/// </summary>
		[DefaultValue("")]
		public string Authorization
		{
			get { return this.authorization; }
			set { this.SetAuthorization(value); }
		}

		[DefaultValue("")]
		public string CharSet { get; set; }

		[Browsable(false)]
		public StringCollectionEx Response { get; }

		[Browsable(false)]
		public int ResponseCode { get; private set; }
	}
}
